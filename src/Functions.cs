/*
 * The driver behind the command line: Program.Main hands it the term and the flag values.
 * processInput parses the term (InputLoader), places the residues at their template positions
 * (PosDefault), joins and rotates them free of clashes (PosProcessor) and writes the files.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace CarbApp
{
    public static class Functions
    {
        /// <summary>
        /// Builds the structure for inputText and writes filename.pdb (and, unless noPSF, the PSF
        /// files). cutoff is the number of units for a repeating term (one that starts with '-').
        /// With findAll every collision-free structure is written, one after another, into the
        /// same PDB file. Returns false when no structure could be built.
        /// </summary>
        public static bool processInput(string inputText, int cutoff, string filename, bool noPSF, string diheFileName,
                                        bool cycleDihedrals, bool psfgenFileOutput, bool findAll)
        {
            InputLoader loader = new InputLoader();
            loader.processInput(inputText, cutoff);
            Node[] nodes = loader.getNodes();
            if (GlobalVar.DEBUG) loader.printNodes();

            PosDefault positions = new PosDefault(nodes);
            positions.setDefaultNodePositions();

            PosProcessor processor = new PosProcessor(nodes, inputText, cycleDihedrals);
            processor.joinResidues(nodes, diheFileName);

            if (!findAll)
            {
                if (!processor.findValidStructure(nodes)) return false;
                // Atoms were numbered before the linkage atoms were deleted; number them again.
                positions.updateAllIds();
                processor.writePDBandPsf(nodes, filename, noPSF, psfgenFileOutput);
                return true;
            }

            List<Node[]> structures = processor.findAllValidStructures(new List<Node[]> { nodes });
            if (structures.Count < 1) return false;
            Console.WriteLine("... " + structures.Count + " valid structures found");
            for (int i = 0; i < structures.Count; i++)
            {
                new PosDefault(structures[i]).updateAllIds();
                processor.writePDBandPsf(structures[i], filename, noPSF, psfgenFileOutput, i > 0);
            }
            return true;
        }

        /// Reads the term from a text file: its first line that is not empty.
        public static string getInputFromFile(string path)
        {
            foreach (string line in File.ReadAllLines(path))
            {
                if (line.Trim().Length > 0) return line.Trim();
            }
            return string.Empty;
        }

        public static void displayHelp()
        {
            Console.WriteLine("Usage: CarbBuilder -i TERM [options]");
            Console.WriteLine("  -i TERM       build the structure of TERM, e.g. bDGlcp(1->4)bDGlcp");
            Console.WriteLine("  -f FILE       read the term from the first line of FILE");
            Console.WriteLine("  -o NAME       write NAME.pdb (default: output)");
            Console.WriteLine("  -r N          number of units for a repeating term such as ->4)bDGlcp(1-> (default: 5)");
            Console.WriteLine("  -d FILE       look up phi/psi angles in FILE first (lines 'child pos pos parent,2,phi psi,...' up to END)");
            Console.WriteLine("  -c            cycle through the angle options for repeated identical linkages");
            Console.WriteLine("  -all          write every collision-free structure, one after another, into NAME.pdb");
            Console.WriteLine("  -PSF          also write NAME.psf and NAME_prePSFgen.pdb");
            Console.WriteLine("  -noPSF        write no PSF (default)");
            Console.WriteLine("  -psfgenFile   with -PSF, also write the psfgen script NAME_psfgen.tcl");
            Console.WriteLine("  -debug        print debugging output");
            Console.WriteLine("  -h, -help     print this help");
            Console.WriteLine("Term: residues joined by (child position->parent position), the reducing end last;");
            Console.WriteLine("  a branch stands in square brackets before its parent: aDManp(1->3)[aDManp(1->6)]bDManp");
            Console.WriteLine("  substituents follow the name with their position: bDGlcp2NAc, aDGalp6P, bDGlcp3OMe");
            Console.WriteLine("Residue names:");
            StreamReader mapping = new StreamReader(AppDomain.CurrentDomain.BaseDirectory + "structureFile" + Path.DirectorySeparatorChar + "mapping.txt");
            string names = "  ";
            while (!mapping.EndOfStream)
            {
                names += mapping.ReadLine().Split(' ')[0] + " ";
            }
            mapping.Close();
            Console.WriteLine(names);
            Console.WriteLine("Substituent codes: PEtN P NAc NAm N OMe Ac A");
        }
    }
}
