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
        /// atom of a residue placed before it, else the index of the first such residue. The atoms
        /// that form the linkage to its parent (the six names of Connecting.getLinkageAtomNames)
        /// are left out of the test against that parent.
        /// </summary>
        public static int checkCollision(Node[] nodes, int nodeIndex)
        {
            int parentIndex = nodes[nodeIndex].getParentIndex();
            int parentLinkage = nodes[nodeIndex].getParentLink();
            int childLinkage = nodes[parentIndex].getChildLinkWithIndex(nodeIndex);
            string[] linkAtoms = Connecting.getLinkageAtomNames(nodes[nodeIndex], parentLinkage, nodes[parentIndex], childLinkage);

            Entry[] current = nodes[nodeIndex].getEntries();
            for (int j = 0; j < nodeIndex; j++)
            {
                Entry[] other = nodes[j].getEntries();
                foreach (Entry a in current)
                {
                    string nameA = a.getAtomName();
                    if (nameA == null || Entry.getElement(nameA).Equals("H")) continue;
                    if (j == parentIndex && Array.IndexOf(linkAtoms, nameA, 0, 3) != -1) continue;
                    double[] posA = a.getXYZpos();
                    foreach (Entry b in other)
                    {
                        string nameB = b.getAtomName();
                        if (nameB == null || Entry.getElement(nameB).Equals("H")) continue;
                        if (j == parentIndex && Array.IndexOf(linkAtoms, nameB, 3, 3) != -1) continue;
                        double[] posB = b.getXYZpos();
                        double dx = posA[0] - posB[0], dy = posA[1] - posB[1], dz = posA[2] - posB[2];
                        if (Math.Sqrt(dx * dx + dy * dy + dz * dz) < CLASHdistance)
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
