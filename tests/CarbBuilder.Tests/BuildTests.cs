/*
 * Runs the program end to end through Program.Main, with the console captured, and checks the
 * files it writes. Each test works in its own temporary directory. It reads PDB ATOM/HETATM lines
 * by their fixed columns and reads the !NATOM and !NBOND sections of PSF files. The checks cover
 * atom counts and numbering, glycosidic bond lengths, clashes, total charges, cross-residue bonds,
 * the psfgen script, and the options. The last test calls InputLoader, PosDefault, PosProcessor
 * and Collision directly to check clash detection before and after the residues are joined.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace CarbApp.Tests
{
    // One class, so that the tests, which share Console and GlobalVar, run one after another.
    public class BuildTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own directory; the
        /// constructor creates it and Dispose removes it with everything in it.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "carbtest" + Guid.NewGuid().ToString("N"));

        public BuildTests() { Directory.CreateDirectory(dir); }

        public void Dispose()
        {
            // -debug sets a static flag that would otherwise stay on for the tests that follow.
            GlobalVar.DEBUG = false;
            Directory.Delete(dir, true);
        }

        private string Out(string name) { return Path.Combine(dir, name); }

        // Runs Program.Main as the command line does and returns what it printed.
        private static string Run(params string[] args)
        {
            // The console is restored in finally, even when Main throws; Main is private and
            // static, hence the NonPublic lookup.
            TextWriter console = Console.Out;
            StringWriter captured = new StringWriter();
            Console.SetOut(captured);
            try
            {
                typeof(Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { args });
            }
            finally { Console.SetOut(console); }
            return captured.ToString();
        }

        private class Atom { public int Id, Res; public string Name, ResName, Segment, Element; public double[] Xyz; }

        // HETATM/ATOM lines of a PDB file, read by their fixed columns.
        private static List<Atom> Atoms(string pdb)
        {
            // The column offsets match Entry.updateXYZ: id at columns 7-11, name 13-16 (Trim drops
            // the leading blank of short names), residue name 18-21, residue number 23-26,
            // coordinates in three 8-wide fields from column 31, segment 73-76, element 77-78.
            return File.ReadAllLines(pdb).Where(l => l.StartsWith("HETATM") || l.StartsWith("ATOM")).Select(l => new Atom
            {
                Id = int.Parse(l.Substring(6, 5)),
                Name = l.Substring(12, 4).Trim(),
                ResName = l.Substring(17, 4).Trim(),
                Res = int.Parse(l.Substring(22, 4)),
                Xyz = new[] { 30, 38, 46 }.Select(c => double.Parse(l.Substring(c, 8), CultureInfo.InvariantCulture)).ToArray(),
                Segment = l.Substring(72, 4),
                Element = l.Substring(76, 2).Trim()
            }).ToList();
        }

        // Sum of the charges (seventh field) of the !NATOM rows of a PSF file.
        private static double PsfCharge(string psf)
        {
            string[] lines = File.ReadAllLines(psf);
            int natom = Array.FindIndex(lines, l => l.Contains("!NATOM"));
            // The number before '!' on the header line, for example 66, gives how many rows
            // follow; after splitting on blanks, field 6 of each row is the charge (id, CARB,
            // residue, abbreviation, name, type, charge).
            return lines.Skip(natom + 1).Take(int.Parse(lines[natom].Split('!')[0]))
                .Sum(l => double.Parse(l.Split(' ', StringSplitOptions.RemoveEmptyEntries)[6], CultureInfo.InvariantCulture));
        }

        private static double Distance(Atom a, Atom b)
        {
            return Math.Sqrt(Enumerable.Range(0, 3).Sum(k => (a.Xyz[k] - b.Xyz[k]) * (a.Xyz[k] - b.Xyz[k])));
        }

        // Shortest distance between atom name1 of one residue and atom name2 of another.
        private static double LinkDistance(List<Atom> atoms, string name1, string name2)
        {
            // Min throws on an empty sequence, so a missing atom name fails the test; for C1 and
            // O4 the shortest cross-residue pair is the glycosidic bond, which the tests expect to
            // be 1.38 to 1.48 Angstrom.
            return (from a in atoms where a.Name == name1
                    from b in atoms where b.Name == name2 && b.Res != a.Res
                    select Distance(a, b)).Min();
        }

        private static void AssertNoClash(List<Atom> atoms)
        {
            // Heavy atoms are those whose name does not start with H; comparing only with higher
            // residue numbers checks each pair once, and 1.0 Angstrom catches only atoms lying
            // nearly on top of one another.
            List<Atom> heavy = atoms.Where(a => !a.Name.StartsWith("H")).ToList();
            foreach (Atom a in heavy)
                foreach (Atom b in heavy.Where(b => b.Res > a.Res))
                    if (Distance(a, b) < 1.0) Assert.Fail(a.Name + a.Res + " lies on " + b.Name + b.Res);
        }

        [Fact]
        public void Disaccharide_IsWrittenAsNumberedPdbWithGlycosidicBond()
        {
            string output = Run("-i", "bDGlcp(1->4)bDGlcp", "-o", Out("di"));

            Assert.Contains("PDB file Built: " + Out("di") + ".pdb", output);
            List<Atom> atoms = Atoms(Out("di.pdb"));
            Assert.Equal(45, atoms.Count);
            Assert.Equal(Enumerable.Range(1, 45), atoms.Select(a => a.Id));
            Assert.Equal(new[] { 1, 2 }, atoms.Select(a => a.Res).Distinct().OrderBy(r => r));
            Assert.All(atoms, a => Assert.Equal("BGLC", a.ResName));
            // PDB columns: residue number 23-26, x/y/z 31-54, segment id 73-76, element 77-78.
            Assert.All(atoms, a => Assert.Equal(("CARB", a.Name.Substring(0, 1)), (a.Segment, a.Element)));
            // Coordinates are written with three decimals, so exact equality holds for values that
            // have at most three.
            Assert.Equal(new[] { 1.460, 0.000, -0.250 }, atoms[0].Xyz);
            Assert.InRange(LinkDistance(atoms, "C1", "O4"), 1.38, 1.48);
            // The hydroxyl O1 of the linked residue is removed, the ring O5 stays.
            Assert.Equal(1, atoms.Count(a => a.Name == "O1"));
            Assert.Equal(2, atoms.Count(a => a.Name == "O5"));
            AssertNoClash(atoms);
            // PSF output is off unless -PSF is given.
            Assert.False(File.Exists(Out("di.psf")));
        }

        [Fact]
        public void BranchedTrisaccharide_WithPsf_WritesTopologyAndScript()
        {
            Run("-i", "aDManp(1->3)[aDManp(1->6)]bDManp", "-o", Out("br"), "-PSF", "-psfgenFile");

            List<Atom> atoms = Atoms(Out("br.pdb"));
            Assert.Equal(66, atoms.Count);
            Assert.InRange(LinkDistance(atoms, "C1", "O3"), 1.38, 1.48);
            Assert.InRange(LinkDistance(atoms, "C1", "O6"), 1.38, 1.48);
            AssertNoClash(atoms);
            // The coordinate file named in the psfgen script holds the same 66 atoms, all in
            // segment CARB.
            Assert.Equal(66, Atoms(Out("br_prePSFgen.pdb")).Count(a => a.Segment == "CARB"));

            // The charges of the atoms that the linkages delete stay in the residues.
            Assert.Equal(0.0, PsfCharge(Out("br.psf")), 6);
            string[] psf = File.ReadAllLines(Out("br.psf"));
            int natom = Array.FindIndex(psf, l => l.Contains("!NATOM"));
            Assert.Equal(66, int.Parse(psf[natom].Split('!')[0]));
            // Maps each PSF atom number to its residue number (field 2) so that bonds can be
            // classed as inside or between residues.
            Dictionary<int, int> residueOf = psf.Skip(natom + 1).Take(66)
                .Select(l => l.Split(' ', StringSplitOptions.RemoveEmptyEntries))
                .ToDictionary(f => int.Parse(f[0]), f => int.Parse(f[2]));
            int nbond = Array.FindIndex(psf, l => l.Contains("!NBOND"));
            // The bond rows end at the blank line that writeSection writes before the next header;
            // the numbers are then read as pairs.
            int[] numbers = psf.Skip(nbond + 1).TakeWhile(l => l.Trim().Length > 0)
                .SelectMany(l => l.Split(' ', StringSplitOptions.RemoveEmptyEntries)).Select(int.Parse).ToArray();
            List<(int, int)> bonds = Enumerable.Range(0, numbers.Length / 2)
                .Select(k => (Math.Min(numbers[2 * k], numbers[2 * k + 1]), Math.Max(numbers[2 * k], numbers[2 * k + 1]))).ToList();
            // The bond count must match the header, no bond may appear twice (pairs are ordered
            // min-max first), and there must be exactly two cross-residue bonds, one per linkage.
            Assert.Equal(int.Parse(psf[nbond].Split('!')[0]), bonds.Count);
            Assert.Equal(bonds.Count, bonds.Distinct().Count());
            Assert.Equal(2, bonds.Count(b => residueOf[b.Item1] != residueOf[b.Item2]));

            string script = File.ReadAllText(Out("br_psfgen.tcl"));
            // Residue 1 is the root bDManp, written under its abbreviation BMAN.
            Assert.Contains("residue 1 BMAN", script);
            Assert.Equal(2, script.Split('\n').Count(l => l.StartsWith("patch ")));
            Assert.Contains("br_prePSFgen.pdb", script);
        }

        [Fact]
        public void PsfWithoutPsfgenFlag_WritesNoScript()
        {
            Run("-i", "aDManp6P(1->6)aDManp", "-o", Out("m"), "-PSF");

            Assert.InRange(LinkDistance(Atoms(Out("m.pdb")), "C1", "O6"), 1.38, 1.48);
            // A phosphate monoester carries its whole charge of -2.
            Assert.Equal(-2.0, PsfCharge(Out("m.psf")), 6);
            Assert.False(File.Exists(Out("m_psfgen.tcl")));
        }

        [Fact]
        public void Substituents_AreBuiltOntoTheirResidues()
        {
            Run("-i", "bDGlcp6P(1->4)aDGalp3OMe", "-o", Out("sub"));

            List<Atom> atoms = Atoms(Out("sub.pdb"));
            // Exactly one phosphorus atom; the C6 it should hang on is taken from the same
            // residue.
            Atom p = Assert.Single(atoms, a => a.Name.StartsWith("P"));
            Atom c6 = atoms.Single(a => a.Name == "C6" && a.Res == p.Res);
            // The phosphate is bound to C6 through one ester oxygen.
            Assert.Single(atoms, o => o.Name.StartsWith("O") && o.Res == p.Res && Distance(o, p) < 1.7 && Distance(o, c6) < 1.5);
            // CM must lie in the other residue, the one carrying 3OMe.
            Assert.Contains(atoms, a => a.Name == "CM" && a.Res != p.Res);
            Assert.InRange(LinkDistance(atoms, "C1", "O4"), 1.38, 1.48);
            AssertNoClash(atoms);

            // The amine's H and the phosphate's O's at position 2 stay off the ring's C2 and O3.
            Run("-i", "bDGlcp2N", "-o", Out("n"));
            List<Atom> amine = Atoms(Out("n.pdb"));
            // Each HN hydrogen must be more than 1.9 Angstrom from C2, that is, not placed on the
            // ring carbon.
            Assert.All(amine.Where(a => a.Name.StartsWith("HN")), h => Assert.True(Distance(h, amine.Single(a => a.Name == "C2")) > 1.9));
            Run("-i", "bDGlcp2P", "-o", Out("p"));
            List<Atom> phosphate = Atoms(Out("p.pdb"));
            Assert.All(phosphate.Where(a => a.Name.StartsWith("OP")), o => Assert.True(Distance(o, phosphate.Single(a => a.Name == "O3")) > 2.5));
        }

        [Fact]
        public void RepeatTerm_IsBuiltTheNumberOfTimesGivenByR()
        {
            // Four repeat units give four distinct residue numbers.
            Run("-i", "->4)bDGlcp(1->", "-r", "4", "-o", Out("rep"));

            Assert.Equal(4, Atoms(Out("rep.pdb")).Select(a => a.Res).Distinct().Count());
        }

        [Fact]
        public void CycleDihedrals_GiveRepeatedLinkagesTheNextAngleOptions()
        {
            // The angles printed for each placed residue, in order.
            Func<string, string[]> angles = output => output.Split('\n')
                .Where(l => l.Contains("with dihedral angles =")).Select(l => l.Split('=')[1].Trim()).ToArray();

            string[] cycled = angles(Run("-i", "->4)bDGlcp(1->", "-r", "4", "-c", "-o", Out("cyc")));
            string[] plain = angles(Run("-i", "->4)bDGlcp(1->", "-r", "4", "-o", Out("cyc")));

            // The rows of bDGlcp 1 4 bDGlcp in dihedrals.txt, in order; without -c the first each time.
            Assert.Equal(new[] { "40.001,0.001", "50.001,-19.999", "30.001,20.001" }, cycled);
            Assert.Equal(new[] { "40.001,0.001", "40.001,0.001", "40.001,0.001" }, plain);
        }

        [Fact]
        public void All_WritesSeveralStructuresIntoOneFile()
        {
            Run("-i", "bDGlcp(1->4)bDGlcp(1->4)bDGlcp", "-all", "-PSF", "-o", Out("all"));

            string[] lines = File.ReadAllLines(Out("all.pdb"));
            Assert.True(lines.Count(l => l == "END") > 1);
            Assert.Equal(0, Atoms(Out("all.pdb")).Count % 66);
            // The structures share residues; each keeps its own charges when linkage atoms go.
            Assert.Equal(0.0, PsfCharge(Out("all.psf")), 6);
        }

        [Fact]
        public void InputFile_GivesTheTermFromItsFirstNonEmptyLine()
        {
            File.WriteAllText(Out("term.txt"), "\n  aDGlcp(1->4)bDGlcp  \nignored\n");

            Run("-f", Out("term.txt"), "-o", Out("fromfile"));

            Assert.Equal(new[] { "AGLC", "BGLC" }, Atoms(Out("fromfile.pdb")).Select(a => a.ResName).Distinct().OrderBy(n => n));
        }

        [Fact]
        public void DihedralFile_AnglesAreUsedFirst_AndAClashEndsTheBuild()
        {
            // The linkage gets a single angle pair, which this test expects to clash; the build
            // then fails and writes no PDB.
            File.WriteAllText(Out("dihe.txt"), "bDGlcp 1 4 bDGlcp,2,-70 120\nEND\n");

            string output = Run("-i", "bDGlcp(1->4)bDGlcp", "-d", Out("dihe.txt"), "-o", Out("clash"));

            Assert.Contains("Build unsuccessful", output);
            Assert.False(File.Exists(Out("clash.pdb")));

            // A link from the child's 3 to the parent's 1 is looked up parent first, under the
            // residues' core names too: bDGlcp 1 3 bDGlcp, not the defaults (40 0).
            Assert.Contains("dihedral angles = 40.001,10.001", Run("-i", "bDGlcp(3->1)bDGlcp6P", "-o", Out("swap")));
        }

        [Fact]
        public void HelpAndDebug_PrintUsageResiduesAndTrace()
        {
            string help = Run("-h");
            // The help text must name every option and some residue and substituent names.
            foreach (string word in new[] { "-i", "-f", "-o", "-r", "-d", "-c", "-all", "-PSF", "-noPSF", "-psfgenFile", "-debug", "bDGlcp", "aLFucp", "NAc" })
                Assert.Contains(word, help);
            Assert.Contains("No input specified", help);

            string trace = Run("-debug", "-i", "bDGlcp(1->4)bDGlcp", "-o", Out("dbg"));
            // -debug turns on trace lines tagged with the method that prints them.
            Assert.Contains("[InputLoader.ProcessInput]", trace);
        }

        [Fact]
        public void BadTerms_EndInTheMatchingMessage()
        {
            // An unknown residue, a linkage position 9, and a missing ')' each end with their own
            // message and write no file.
            Assert.Contains("not yet supported", Run("-i", "bDGlcp(1->4)bXGlcp", "-o", Out("bad")));
            Assert.Contains("invalid linkage specification", Run("-i", "bDGlcp(1->9)bDGlcp", "-o", Out("bad")));
            Assert.Contains("Input Format error", Run("-i", "bDGlcp(1-4bDGlcp", "-o", Out("bad")));
            Assert.False(File.Exists(Out("bad.pdb")));
        }

        // Parses term and places its residues at their template positions, as processInput does.
        private static Node[] Placed(string term)
        {
            InputLoader loader = new InputLoader();
            // Parses the term as processInput would, with 5 as the count passed with it.
            loader.processInput(term, 5);
            Node[] nodes = loader.getNodes();
            new PosDefault(nodes).setDefaultNodePositions();
            return nodes;
        }

        [Fact]
        public void Collision_FindsResiduesOnTopOfEachOther_AndAResidueOnItsParentsRing()
        {
            Node[] nodes = Placed("bDGlcp(1->4)bDGlcp");
            // Both residues still stand at the template's position.
            Assert.Equal(0, Collision.checkCollision(nodes, 1));

            PosProcessor processor = new PosProcessor(nodes, "bDGlcp(1->4)bDGlcp", false);
            // After joining and a search for a valid set of angles, the second residue must clash
            // with nothing.
            processor.joinResidues(nodes, string.Empty);
            Assert.True(processor.findValidStructure(nodes));
            Assert.Equal(-1, Collision.checkCollision(nodes, 1));

            // With these psi-near-0 options (and the psi shifts tried after each) the linked C1
            // lands on the parent's O5 (1->6) or O6 (1->4 onto Gal): no placement may pass.
            string options = ",2,-40 -20,-30 10,-60 -40,-40 30\n";
            File.WriteAllText(Out("ring.txt"), "aDManp 1 6 aDGlcp" + options + "aDGlcp 1 4 bDGalp" + options + "END\n");
            foreach (string term in new[] { "aDManp(1->6)aDGlcp", "aDGlcp(1->4)bDGalp" })
            {
                nodes = Placed(term);
                processor = new PosProcessor(nodes, term, false);
                processor.joinResidues(nodes, Out("ring.txt"));
                // The term is passed as the assertion message, so a failure shows which linkage
                // was placed.
                Assert.False(processor.findValidStructure(nodes), term);
            }
        }
    }
}
