/*
 * Writes the topology of a built structure: filename.psf (PSF EXT layout: atoms, bonds, angles,
 * dihedrals) and, on request, filename_psfgen.tcl, a script for the psfgen program that rebuilds
 * the same structure from a CHARMM carbohydrate topology and filename_prePSFgen.pdb.
 * Atom type and charge come from the residue templates (with the charges of deleted atoms moved
 * onto their neighbours by Node.deleteAtom), mass from the element. Bonds inside a
 * residue are found by distance; the glycosidic bond of each residue to its parent is the bond
 * between its linking carbon and the parent's linking oxygen (Connecting.getLinkageAtomNames).
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace CarbApp
{
    class GeneratePsf
    {
        /// Two heavy atoms of one residue closer than this, in Angstrom, are bonded.
        public const double BONDdistance = 1.75;

        private Node[] nodes;
        private List<Entry> atoms = new List<Entry>();
        private List<int> atomNode = new List<int>();
        private List<List<int>> neighbours = new List<List<int>>();
        private List<int[]> bonds = new List<int[]>();

        public GeneratePsf(Node[] builtNodes)
        {
            nodes = builtNodes;
            for (int i = 0; i < nodes.Length; i++)
            {
                foreach (Entry e in nodes[i].getEntries())
                {
                    if (e.getAtomName() == null) continue;
                    atoms.Add(e);
                    atomNode.Add(i);
                    neighbours.Add(new List<int>());
                }
            }
            for (int a = 0; a < atoms.Count; a++)
            {
                for (int b = a + 1; b < atoms.Count && atomNode[b] == atomNode[a]; b++)
                {
                    bool hydrogen = Entry.getElement(atoms[a].getAtomName()) == "H" || Entry.getElement(atoms[b].getAtomName()) == "H";
                    if (atoms[a].distanceTo(atoms[b]) < (hydrogen ? 1.25 : BONDdistance)) addBond(a, b);
                }
            }
            for (int i = 1; i < nodes.Length; i++)
            {
                int parent = nodes[i].getParentIndex();
                string[] link = Connecting.getLinkageAtomNames(nodes[i], nodes[i].getParentLink(), nodes[parent], nodes[parent].getChildLinkWithIndex(i));
                addBond(findAtom(i, link[1]), findAtom(parent, link[3]));
            }
        }

        private int findAtom(int node, string name)
        {
            for (int a = 0; a < atoms.Count; a++)
            {
                if (atomNode[a] == node && atoms[a].getAtomName() == name) return a;
            }
            throw new NoSuchAtomException("Linkage atom " + name + " not found in residue " + (node + 1) + " for the PSF.");
        }

        private void addBond(int a, int b)
        {
            bonds.Add(new int[] { a, b });
            neighbours[a].Add(b);
            neighbours[b].Add(a);
        }

        /// <summary>
        /// Writes filename.psf, and filename_psfgen.tcl when psfgenFileOutput is true.
        /// </summary>
        public void writePsf(string filename, string textInput, bool psfgenFileOutput)
        {
            List<int[]> angles = new List<int[]>();
            List<int[]> dihedrals = new List<int[]>();
            for (int b = 0; b < atoms.Count; b++)
            {
                for (int i = 0; i < neighbours[b].Count; i++)
                    for (int j = i + 1; j < neighbours[b].Count; j++)
                        angles.Add(new int[] { neighbours[b][i], b, neighbours[b][j] });
            }
            foreach (int[] bond in bonds)
            {
                foreach (int a in neighbours[bond[0]])
                {
                    if (a == bond[1]) continue;
                    foreach (int d in neighbours[bond[1]])
                    {
                        if (d != bond[0] && d != a) dihedrals.Add(new int[] { a, bond[0], bond[1], d });
                    }
                }
            }

            Console.WriteLine("... \tWriting psf file: " + filename + ".psf");
            StreamWriter psf = new StreamWriter(filename + ".psf");
            psf.WriteLine("PSF EXT");
            psf.WriteLine();
            psf.WriteLine("{0,10} !NTITLE", 2);
            psf.WriteLine(" REMARKS Structure built by CarbBuilder: " + textInput);
            psf.WriteLine(" REMARKS " + DateTime.Now);
            psf.WriteLine();
            psf.WriteLine("{0,10} !NATOM", atoms.Count);
            for (int a = 0; a < atoms.Count; a++)
            {
                Entry e = atoms[a];
                psf.WriteLine(String.Format(CultureInfo.InvariantCulture, "{0,10} {1,-8} {2,-8} {3,-8} {4,-8} {5,-6} {6,14:F6}{7,14:F4}{8,12}",
                    a + 1, "CARB", e.getResNo(), e.getNodeAbbrev(), e.getAtomName(), e.getAtomType(), e.getCharge(), getMass(e.getAtomName()), 0));
            }
            writeSection(psf, bonds, 2, 4, "!NBOND: bonds");
            writeSection(psf, angles, 3, 3, "!NTHETA: angles");
            writeSection(psf, dihedrals, 4, 2, "!NPHI: dihedrals");
            writeSection(psf, new List<int[]>(), 4, 2, "!NIMPHI: impropers");
            writeSection(psf, new List<int[]>(), 2, 4, "!NDON: donors");
            writeSection(psf, new List<int[]>(), 2, 4, "!NACC: acceptors");
            psf.WriteLine("{0,10} !NNB", 0);
            psf.WriteLine();
            psf.Close();

            if (psfgenFileOutput) writePsfgenScript(filename);
        }

        private static void writeSection(StreamWriter psf, List<int[]> items, int size, int perLine, string title)
        {
            psf.WriteLine();
            psf.WriteLine("{0,10} {1}", items.Count, title);
            string line = string.Empty;
            for (int i = 0; i < items.Count; i++)
            {
                for (int k = 0; k < size; k++) line += String.Format("{0,10}", items[i][k] + 1);
                if ((i + 1) % perLine == 0 || i == items.Count - 1)
                {
                    psf.WriteLine(line);
                    line = string.Empty;
                }
            }
        }

        private static double getMass(string atomName)
        {
            switch (Entry.getElement(atomName))
            {
                case "H": return 1.008;
                case "C": return 12.011;
                case "N": return 14.007;
                case "O": return 15.9994;
                case "P": return 30.974;
                default: return 32.06;
            }
        }

        /// Script for psfgen: topology, segment CARB with its residues in order, one patch per
        /// glycosidic linkage, the coordinates of filename_prePSFgen.pdb and the files to write.
        private void writePsfgenScript(string filename)
        {
            string name = Path.GetFileName(filename);
            Console.WriteLine("... \tWriting psfgen script: " + filename + "_psfgen.tcl");
            StreamWriter script = new StreamWriter(filename + "_psfgen.tcl");
            script.WriteLine("package require psfgen");
            script.WriteLine("topology top_all36_carb.rtf");
            script.WriteLine("segment CARB {");
            script.WriteLine("  first none");
            script.WriteLine("  last none");
            for (int i = 0; i < nodes.Length; i++)
            {
                script.WriteLine("  residue " + (i + 1) + " " + nodes[i].getNodeAbbrev());
            }
            script.WriteLine("}");
            for (int i = 1; i < nodes.Length; i++)
            {
                int parent = nodes[i].getParentIndex();
                // CHARMM names a glycosidic patch by the two positions and the anomers of both residues.
                string patch = nodes[i].getParentLink() + string.Empty + nodes[parent].getChildLinkWithIndex(i)
                               + nodes[i].getName().Substring(0, 1) + nodes[parent].getName().Substring(0, 1);
                script.WriteLine("patch " + patch + " CARB:" + (parent + 1) + " CARB:" + (i + 1));
            }
            script.WriteLine("regenerate angles dihedrals");
            script.WriteLine("coordpdb " + name + "_prePSFgen.pdb CARB");
            script.WriteLine("guesscoord");
            script.WriteLine("writepsf " + name + "_psfgen.psf");
            script.WriteLine("writepdb " + name + "_psfgen.pdb");
            script.Close();
        }
    }
}
