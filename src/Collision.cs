/*
 * Clash test used by PosProcessor.link after each placement of a residue: the atoms of the newly
 * placed residue are compared with those of the residues placed before it (lower indexes).
 */
using System;

namespace CarbApp
{
    static class Collision
    {
        /// Two heavy (non-hydrogen) atoms of different residues closer than this, in Angstrom, clash.
        public const double CLASHdistance = 2.5;

        /// <summary>
        /// Returns -1 when no heavy atom of residue nodeIndex is closer than CLASHdistance to a heavy
        /// atom of a residue placed before it, else the index of the first such residue. Against its
        /// parent, only the pairs that the linkage itself brings close are left out (names from
        /// Connecting.getLinkageAtomNames): the child's linking O (it sits on the parent's and is
        /// deleted), the child's linking C against the parent's linking O and C, and the parent's
        /// linking O against the child's atoms bonded to that C.
        /// </summary>
        public static int checkCollision(Node[] nodes, int nodeIndex)
        {
            int parentIndex = nodes[nodeIndex].getParentIndex();
            int parentLinkage = nodes[nodeIndex].getParentLink();
            int childLinkage = nodes[parentIndex].getChildLinkWithIndex(nodeIndex);
            string[] linkAtoms = Connecting.getLinkageAtomNames(nodes[nodeIndex], parentLinkage, nodes[parentIndex], childLinkage);

            Entry[] current = nodes[nodeIndex].getEntries();
            Entry linkC = Array.Find(current, e => e.getAtomName() == linkAtoms[1]);
            for (int j = 0; j < nodeIndex; j++)
            {
                Entry[] other = nodes[j].getEntries();
                foreach (Entry a in current)
                {
                    string nameA = a.getAtomName();
                    if (nameA == null || Entry.getElement(nameA).Equals("H")) continue;
                    if (j == parentIndex && nameA == linkAtoms[2]) continue;
                    // The linking C itself or an atom bonded to it.
                    bool atLinkC = a.distanceTo(linkC) < GeneratePsf.BONDdistance;
                    foreach (Entry b in other)
                    {
                        string nameB = b.getAtomName();
                        if (nameB == null || Entry.getElement(nameB).Equals("H")) continue;
                        if (j == parentIndex && nameB == linkAtoms[3] && atLinkC) continue;
                        if (j == parentIndex && nameA == linkAtoms[1] && nameB == linkAtoms[4]) continue;
                        if (a.distanceTo(b) < CLASHdistance)
                        {
                            if (GlobalVar.DEBUG) Console.WriteLine("\n...[Collision.checkCollision] " + nameA + " of residue " + nodeIndex + " clashes with " + nameB + " of residue " + j);
                            return j;
                        }
                    }
                }
            }
            return -1;
        }
    }
}
