/*
 * Places each residue except node 0 onto its parent, searches dihedral angle choices until no
 * atoms clash, and writes the result. joinResidues must run first: it strips the linking hydrogens
 * and gives each node its candidate angle string, looked up in a user dihedral file, then
 * dihedrals.txt, then dihedral_defaults.txt. findValidStructure runs a depth-first backtracking
 * search over the nodes in index order, while findAllValidStructures extends every collision-free
 * option level by level. Both rely on link, which applies the next angle set through rotateNode,
 * retries with psi shifts, and reports false when placement throws
 * UnresolvedAtomicCollisionException. After a search the remaining linkage atoms are removed and
 * writePDBandPsf writes the PDB and optional PSF files; the static random and alternate-file
 * settings apply to every instance.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

//  ... This class' job is to operate the functions of joining the residues
//       in a molecule individually starting from a base residue
//       it  operates the Connecting.cs methods
//

namespace CarbApp
{
    /// <summary>
    /// anglesDiff and rotateDegree are scratch arrays overwritten on each rotateNode call, not
    /// per-node state; the per-node angle options and counters live in the Node objects.
    /// </summary>
    internal class PosProcessor
    {
        /// <summary>
        /// Application base directory, under which the structureFile folder with the angle tables
        /// is read.
        /// </summary>
        private string path;
        /// <summary>
        /// The raw term, written into the REMARK line of every PDB file and passed to the PSF
        /// writer.
        /// </summary>
        private string textInput;

        // object array to store the optimal angles we found
        private double[] anglesDiff;
        // initialize default rotate degree
        private string rotateDegreeStr;
        // array from rotate degree string
        private double[] rotateDegree;

        /// <summary>
        /// Starts with one null slot; a length of 1 tells getDefaultRotateDegree the defaults table
        /// is not loaded yet, and every constructor replaces it with the first four lines of
        /// dihedral_defaults.txt. Being static, the table is shared by all instances.
        /// </summary>
        private static string[] defaultRotateDegreeStr = new string[1];
        /// <summary>
        /// Path of a user dihedral file searched before dihedrals.txt; the empty string means there
        /// is none.
        /// </summary>
        private static string altDiheFile = "";
        /// <summary>
        /// When true, rotateNode draws random angle sets instead of stepping through them in order;
        /// being static, it affects every instance.
        /// </summary>
        private static bool randomD = false;
        /// <summary>
        /// When true, repeated identical linkages get a rising repeat number in joinResidues, which
        /// is passed on to each node with its angle string.
        /// </summary>
        private bool cycleD;
       

        /// <summary>
        /// path must be set before getDefaultRotateDegreeArray, which builds its file name from it.
        /// In rotateDegree and anglesDiff, indices 0 to 3 are used for phi, psi, omega and epsilon.
        /// </summary>
        public PosProcessor(Node[] nodes, string input, bool cycleDihedrals = false)
        {
            textInput = input;
            anglesDiff = new double[5];
            rotateDegree = new double[5];
            path = AppDomain.CurrentDomain.BaseDirectory;
            getDefaultRotateDegreeArray();
            cycleD = cycleDihedrals;
        }


        /// <summary>
        /// Switches every instance, present and later, to random angle selection in rotateNode.
        /// </summary>
        public static void setRandom()
        {
            randomD = true;
        }

        public static bool getRandom()
        {
            return randomD;
        }


        /// <summary>
        /// An empty string disables the user file; a path that cannot be found is reported in
        /// getAnglesFromFile, and dihedrals.txt is used instead.
        /// </summary>
        public static void setDiheF(string AltDiheF)
        {
            altDiheFile = AltDiheF;
        }

        //
        // joins residues with parent
        public void joinResidues(Node[] nodes)
        {
            // Visits each node from index 1 on, since node 0 has no parent link. Without moving
            // anything, it removes the hydrogens at both ends of each linkage and hands the node
            // its candidate angle string; positions are set later by link.
            Console.WriteLine("==================================================");
            // Caches the angle string per linkage key, so identical linkages search the files only
            // once.
            Dictionary<string, string> angleDictionary = new Dictionary<string, string>();
            // Counts how many earlier nodes shared a key; it stays 0 unless cycleD is set, and
            // then the first repeat of a linkage gets 1, the second 2.
            Dictionary<string, int> residueCountDictionary = new Dictionary<string, int>();

            if (GlobalVar.DEBUG) Console.WriteLine("...[PosProcessor.joinResidues] starting with first residue  = " + nodes[0].getName());
            for (int i = 1; i < nodes.Length; i++)
            {
                // parentLinkage is the child's own position and childLinkage the parent's; link
                // prints them as child(parentLinkage->childLinkage)parent.
                int parentLinkage = nodes[i].getParentLink();
                int parentIndex = nodes[i].getParentIndex();
                string currentName = nodes[i].getName();
                string parentName = nodes[parentIndex].getName();
                if (GlobalVar.DEBUG) Console.WriteLine("...[PosProcessor.joinResidues] current linkage = " + currentName);
                if (GlobalVar.DEBUG) Console.WriteLine("...[PosProcessor.joinResidues] parent linkage = " + parentName);

                // Looks up which position of the parent carries child i; -1 means the parent does
                // not list i as a child, which is treated as bad input.
                int childLinkage = nodes[parentIndex].getChildLinkWithIndex(i);

                if (childLinkage == -1)
                    throw new InputFormatException("Error when trying to retrieve the child linkage atom for " + currentName);

                //  delete parent linkage atoms
                if (parentLinkage == 79 && nodes[i].getName().IndexOf("P") >= 4)
                {
                    // A child linked at position 79 whose name has its first 'P' at index 4 or
                    // later loses the atom named "H" there instead of "HO". The parent loses "HO"
                    // at its linking position in both branches.
                    if (GlobalVar.DEBUG) Console.WriteLine("...[PosProcessor.joinResidues] deleting hydrogen linkage atoms - PHOSPHATE identified");
                    nodes[i].deleteAtom(parentLinkage, "H");
                    nodes[parentIndex].deleteAtom(childLinkage, "HO");
                }
                else
                {
                    if (GlobalVar.DEBUG) Console.WriteLine("...[PosProcessor.joinResidues] deleting hydrogen linkage atoms");
                    nodes[i].deleteAtom(parentLinkage, "HO");
                    nodes[parentIndex].deleteAtom(childLinkage, "HO");
                }
                // Example: child bDGlcp linked 1->4 to bDGlcp gives the key "bDGlcp 1 4 bDGlcp".
                string key = currentName + " " + parentLinkage + " " + childLinkage + " " + parentName;
                if (angleDictionary.ContainsKey(key))
                {
                    if (cycleD)
                    {
                        // Incremented only on a repeat, so the first occurrence of a linkage keeps
                        // 0.
                        residueCountDictionary[key] += 1;
                        if (GlobalVar.DEBUG)
                            Console.WriteLine("...[PosProcessor.joinResidues] Cyclic dihedrals " + residueCountDictionary[key]);
                    }
                    rotateDegreeStr = angleDictionary[key];
                }
                else
                {
                    // First time this key is seen: search the user file, then dihedrals.txt, then
                    // the defaults (see getAnglesFromFile).
                    rotateDegreeStr = getAnglesFromFile(currentName, parentLinkage, parentName, childLinkage);
                    angleDictionary.Add(key, rotateDegreeStr);
                    residueCountDictionary[key] = 0;
                }

                // n is the number of comma-separated fields after the first; "2,-60 120,60 90"
                // gives 2. It is passed to the node along with the string and the repeat count.
                int n = rotateDegreeStr.Split(',').Length - 1;
                // set to object
                nodes[i].setRotationDegreeStr(rotateDegreeStr, n, residueCountDictionary[key]);

                if (GlobalVar.DEBUG) Console.WriteLine("...[PosProcessor.joinResidues] Rotation angle retrieved = " + rotateDegreeStr);

                if (GlobalVar.DEBUG) Console.WriteLine("...[PosProcessor.joinResidues] Now adding residue " + currentName);
            }
        }
        //
        public bool findValidStructure(Node[] nodes)
        {
            // Depth-first search starting at node 1; false means every combination of angle
            // options still clashed, after backtracking all the way up.
            if (!recursiveLinking(nodes, 1))
            {
                Console.WriteLine("Dihedral options exhausted.");
                return false;
            }

            // Runs only on success, so a failed search leaves the linkage atoms in place.
            deleteExtraLinkageAtoms(nodes);
            return true;
        }



        /// <summary>
        /// Expects a list holding the single starting molecule; each returned array is one complete
        /// collision-free combination of options.
        /// </summary>
        public List<Node[]> findAllValidStructures(List<Node[]> molecules)
        {
            List<Node[]> found = recursiveLinkingExhaustive(molecules, 1);
            if (found.Count < 1)
            {
                Console.WriteLine("All Dihedral options exhausted.");
                return found;
            }

            foreach (Node[] nodes in found)
            {
                if (GlobalVar.DEBUG)
                    Console.WriteLine("\n<<<[PosProcessor.findAllValidStructures] deleting linkage atoms ");
                // Each structure has its final angles printed and its remaining linkage atom
                // removed.
                deleteExtraLinkageAtoms(nodes);

            }

            return found;
        }


        //
        //  perform linking between two node objects
        //
        private bool link(Node[] nodes, int nodeIndex)
        {
            int parentIndex = nodes[nodeIndex].getParentIndex();
            int parentLinkage = nodes[nodeIndex].getParentLink();
            // Same lookups as in joinResidues, which has already rejected a childLinkage of -1.
            int childLinkage = nodes[parentIndex].getChildLinkWithIndex(nodeIndex);
            int collideAtom = 0;
            int collideIndex = 1;

            Console.WriteLine("...Linking residues (#" + nodeIndex + ")  " + nodes[nodeIndex].getName() + "(" + parentLinkage + "->" + childLinkage + ")" + nodes[parentIndex].getName() + " (#" + parentIndex + ")");
            try
            {
                // Each call takes the node's next angle set, so repeated link calls on the same
                // node walk through its options one by one; both searches get their next
                // alternative this way.
                rotateNode(nodes, nodeIndex, parentLinkage, parentIndex, childLinkage);
                if (GlobalVar.jiggle)
                {
                    Console.WriteLine("...    jiggling phi and psi about " + GlobalVar.jiggle_value + " degrees...");
                    jiggleNode(nodes, nodeIndex, parentLinkage, parentIndex, childLinkage, 10);
                }
                // checkCollision returns -1 when the newly placed node clashes with nothing; any
                // other value is a colliding atom.
                collideAtom = Collision.checkCollision(nodes, nodeIndex);
                while (collideAtom != -1)
                {
                    Console.WriteLine("...    attempting +-15 degree shifts in psi  to avoid collisions...");
                    // j_spec takes only 15 and then -15; the next value, -45, ends the loop.
                    for (int j_spec = 15; j_spec > -16; j_spec -= 30)
                    {
                        Console.WriteLine("...    " + j_spec + " ...");
                        // With GlobalVar.jiggle on, jiggleNode ignores j_spec and applies random
                        // phi and psi shifts instead.
                        jiggleNode(nodes, nodeIndex, parentLinkage, parentIndex, childLinkage, j_spec);
                        collideAtom = Collision.checkCollision(nodes, nodeIndex);
                        if (collideAtom == -1)
                        {
                            Console.WriteLine("...    successful");
                            // Returns with the shifted pose kept; the next link call on this node
                            // still starts from the following angle set.
                            return true;
                        };
                    }
                    Console.WriteLine("...    not successful");
                    collideIndex++;

                    Console.WriteLine("...    attempting alternate angles...");
                    if (GlobalVar.DEBUG)
                        Console.WriteLine("\n<<<[PosProcessor.Link] collide index = " + collideAtom);
                    if (GlobalVar.DEBUG)
                        Console.WriteLine("\n...[PosProcessor.Link] Collision detected... moving to alternate " + collideIndex);
                    // Neither shift helped, so rotateNode starts over from the next angle set,
                    // replacing the shifted pose. The loop repeats until a set fits or a call
                    // throws.
                    rotateNode(nodes, nodeIndex, parentLinkage, parentIndex, childLinkage);
                    collideAtom = Collision.checkCollision(nodes, nodeIndex);
                }

                Console.WriteLine("...    successful");
            }
            catch (UnresolvedAtomicCollisionException)
            {
                // When placement throws UnresolvedAtomicCollisionException, the node's counter and
                // guesses are reset so it starts from its first option next time. Returning false
                // tells the caller to backtrack.
                nodes[nodeIndex].resetRotationCounter();
                nodes[nodeIndex].resetRotationGuesses();
                return false;
            }

            if (GlobalVar.DEBUG)
                Console.WriteLine("\n [PosProcessor.Link] finished with linkage ... " + nodeIndex + "(" + nodes[nodeIndex].getName() + ")");
            return true;
        }


        /// <summary>
        /// Backtracking search: it places node nodeNumber with each of its options in turn and
        /// recurses to the next index, returning true once an index past the last node is reached.
        /// With three nodes, if node 2 runs out of options under node 1's option A, node 1 moves to
        /// option B and node 2 is tried again from its first option.
        /// </summary>
        private bool recursiveLinking(Node[] nodes, int nodeNumber)
        {
            if (nodeNumber < 1)
            {
                return false;
            }
            else if (nodeNumber >= nodes.Length)
            {
                return true;
            }
            else
            {
                if (GlobalVar.DEBUG)
                    Console.WriteLine("\n [PosProcessor.Link] Connecting node " + nodeNumber + " number (" + nodes[nodeNumber].getName() + ")");
                // Resetting at entry makes a node revisited after backtracking restart from its
                // first angle option.
                nodes[nodeNumber].resetRotationCounter();
                nodes[nodeNumber].resetRotationGuesses();
                while (link(nodes, nodeNumber))
                {
                    if (recursiveLinking(nodes, nodeNumber + 1))
                    {
                        return true;
                    }
                }
                Console.WriteLine("\n Build not successful with current dihedral choices, trying again one residue up at level " + (nodeNumber - 1) + "(" + nodes[nodeNumber - 1].getName() + ")");
            }
            return false;
        }


        /// <summary>
        /// Breadth-wise variant: at each level, every molecule in the list is extended with every
        /// option link accepts for node nodeNumber, and the collected list goes to the next level.
        /// If two options fit node 1 and, for each, three fit node 2, six structures come out at
        /// the end.
        /// </summary>
        private List<Node[]> recursiveLinkingExhaustive(List<Node[]> molecules, int nodeNumber)
        {
            List<Node[]> addedNodes = new List<Node[]>();
            if (nodeNumber < 1)
            {
                return addedNodes;
            }
            else if (nodeNumber >= molecules[0].Length)
            {
                return molecules;
            }
            else
            {
                if (GlobalVar.DEBUG)
                    Console.WriteLine("\n [PosProcessor.recursiveLinkingExhaustive] AT node " + nodeNumber);

                foreach (Node[] nodes in molecules)
                {
                    // Reset per molecule, since each is a separate branch and link advances the
                    // counter of the node object it is given.
                    nodes[nodeNumber].resetRotationCounter();
                    nodes[nodeNumber].resetRotationGuesses();
                    while (link(nodes, nodeNumber))
                    {


                        // Clone copies only the array, so the snapshot holds the Node references
                        // present at this moment; later link calls reassign slots of nodes, not of
                        // the snapshot.
                        addedNodes.Add((Node[])nodes.Clone());
                        if (GlobalVar.DEBUG)
                            Console.WriteLine("\n [PosProcessor.recursiveLinkingExhaustive] adding to valid list ");

                    }
                }

                return recursiveLinkingExhaustive(addedNodes, nodeNumber + 1);

            }
        }

        //
        //  run each rotation
        //
        private void rotateNode(Node[] nodes, int nodeIndex, int parentLinkage, int parentIndex, int childLinkage, bool resetDihedralCounter = false)
        {
            // Applies one angle set to a linkage. Omega (index 2) and epsilon (index 3) are used
            // only when they are not -1000, and their rotations replace the parent node, not the
            // child. The child is then bonded to the parent and rotated to the target psi, then to
            // the target phi; each step measures the current angle with a get...Diff call and
            // passes it, with the target, to the matching rotate call.
            if (GlobalVar.DEBUG)
                Console.WriteLine(">>>[PosProcessor.rotateNode]  node= " + nodes[nodeIndex].getName() + " parent= " + nodes[parentIndex].getName());

            //
            //  check if we're doing random progression of values or the cyclic process:
            //
            if (randomD == false)
                rotateDegree = nodes[nodeIndex].getNextRotationDegree(resetDihedralCounter);
            else
                rotateDegree = nodes[nodeIndex].getRandomRotationDegree();

            if (rotateDegree[2] != -1000)
            {
                // omega linkage angle
                Console.WriteLine("...   Trying omega  angles = " + rotateDegree[2], CultureInfo.InvariantCulture);
                anglesDiff[2] = Connecting.getOmegaDiff(nodes[nodeIndex], parentLinkage, nodes[parentIndex], childLinkage);
                // The returned node replaces the parent in the array, so the later steps and the
                // collision check see the rotated parent.
                nodes[parentIndex] = Connecting.rotateToOmegaAxis(nodes[nodeIndex], parentLinkage, nodes[parentIndex], childLinkage, anglesDiff[2], rotateDegree[2]);
                if (GlobalVar.DEBUG) Console.WriteLine(">>>[PosProcessor.rotateNode] omega diff = " + anglesDiff[2]);
            }

            if (rotateDegree[3] != -1000)
            {   // epsilon linkage angle
                Console.WriteLine("...   Trying epsilon angles = " + rotateDegree[3], CultureInfo.InvariantCulture);
                anglesDiff[3] = Connecting.getEpsilonDiff(nodes[nodeIndex], parentLinkage, nodes[parentIndex], childLinkage);
                nodes[parentIndex] = Connecting.rotateToEpsilonAxis(nodes[nodeIndex], parentLinkage, nodes[parentIndex], childLinkage, anglesDiff[3], rotateDegree[3]);
                if (GlobalVar.DEBUG) Console.WriteLine(">>>[PosProcessor.rotateNode] epsilon diff = " + anglesDiff[3]);
            }

            // temp psi coordinates get into phi rotation
            nodes[nodeIndex] = Connecting.bondNodes(nodes[nodeIndex], parentLinkage, nodes[parentIndex], childLinkage);

            if (GlobalVar.DEBUG)
                Console.WriteLine(">>>[PosProcessor.rotateNode]  node= " + nodes[nodeIndex].getName() + " parent= " + nodes[parentIndex].getName());

            if (GlobalVar.DEBUG)
                Console.WriteLine("nodeIndex = " + nodeIndex + " with parent = " + parentIndex + " in " + rotateDegree[0] + ", " + rotateDegree[1] + " " + rotateDegree[2]);

            if (GlobalVar.DEBUG)
                Console.WriteLine("\n<<<[PosProcessor.rotateNode] dihedral angles = '" + rotateDegree[0] + "','" + rotateDegree[1]);

            Console.WriteLine("...   Trying dihedral angles = " + rotateDegree[0] + "," + rotateDegree[1], CultureInfo.InvariantCulture);
            // Psi is set before phi; phi is then measured on the child as already rotated for psi.
            anglesDiff[1] = Connecting.getPsiDiff(nodes[nodeIndex], parentLinkage, nodes[parentIndex], childLinkage);

            if (GlobalVar.DEBUG) Console.WriteLine(">>>[PosProcessor.rotateNode] psi diff = " + anglesDiff[1]);
            nodes[nodeIndex] = Connecting.rotateToPsiAxis(nodes[nodeIndex], parentLinkage,
                                                            nodes[parentIndex], childLinkage, anglesDiff[1],
                                                                                  rotateDegree[1]);


            anglesDiff[0] = Connecting.getPhiDiff(nodes[nodeIndex], parentLinkage, nodes[parentIndex], childLinkage);
            nodes[nodeIndex] = Connecting.rotateToPhiAxis(nodes[nodeIndex], parentLinkage, nodes[parentIndex],
                                                            childLinkage, anglesDiff[0], rotateDegree[0]);
        }


        /// <summary>
        /// With GlobalVar.jiggle set, shifts phi and then psi by separate random whole-number
        /// amounts drawn from a normal distribution whose standard deviation is jiggle_value.
        /// Otherwise it shifts only psi, by j_spec (default 10).
        /// </summary>
        private void jiggleNode(Node[] nodes, int nodeIndex, int parentLinkage, int parentIndex, int childLinkage, int j_spec = 10)
        {
            // chances are the psi angles need jiggling

            if (GlobalVar.DEBUG)
                Console.WriteLine(">>>[PosProcessor.jiggleNode]  node= " + nodes[nodeIndex].getName() + " parent= " + nodes[parentIndex].getName() + " jiggle val=" + GlobalVar.jiggle_value);
            if (GlobalVar.jiggle)
            {
                // Get random jiggle value from a bell curve
                var rand = new Random();
                // Box–Muller transform: subtracting from 1 keeps u1 in (0,1], so Math.Log(u1)
                // never sees 0, and the result is a standard normal value.
                double u1 = 1.0 - rand.NextDouble(); //uniform(0,1] random doubles
                double u2 = 1.0 - rand.NextDouble();
                double randStdNormal = Math.Sqrt(-2.0 * Math.Log(u1)) *
                       Math.Sin(2.0 * Math.PI * u2);

                // Convert.ToInt32 rounds to the nearest integer; jiggle_value 10 and a draw of
                // 0.84 give a shift of 8.
                int j = Convert.ToInt32(0 + GlobalVar.jiggle_value * randStdNormal);
                if (GlobalVar.DEBUG)
                    Console.WriteLine(">>>[PosProcessor.jiggleNode]  jiggling by = " + j);

                nodes[nodeIndex] = Connecting.jigglePhi(nodes[nodeIndex], parentLinkage, nodes[parentIndex], childLinkage, j);

                // A fresh pair of draws gives psi a shift independent of the phi shift.
                u1 = 1.0 - rand.NextDouble(); //uniform(0,1] random doubles
                u2 = 1.0 - rand.NextDouble();
                randStdNormal = Math.Sqrt(-2.0 * Math.Log(u1)) *
                       Math.Sin(2.0 * Math.PI * u2);

                j = Convert.ToInt32(0 + GlobalVar.jiggle_value * randStdNormal);
                nodes[nodeIndex] = Connecting.jigglePsi(nodes[nodeIndex], parentLinkage, nodes[parentIndex], childLinkage, j);
            }
            else
            {
                // try shifting psi
                nodes[nodeIndex] = Connecting.jigglePsi(nodes[nodeIndex], parentLinkage, nodes[parentIndex], childLinkage, j_spec);
            }


        }


        /// <summary>
        /// Scans the parent's child list from the end and returns the last entry that is not -1 and
        /// is below childIndex, or parentIndex when there is none. Children {2, 5, -1} with
        /// childIndex 5 give 2.
        /// </summary>
        private int getPreviousChild(Node[] nodes, int parentIndex, int childIndex)
        {
            int[] previousChildren = nodes[parentIndex].getChildren();
            for (int i = previousChildren.Length - 1; i >= 0; i--)
            {
                if (previousChildren[i] != -1 & previousChildren[i] < childIndex)
                {
                    return previousChildren[i];
                }
            }
            return parentIndex;
        }


        // ... works similar to getPreviousChild...

        private int containsChildren(Node[] nodes, int index)
        {
            // Counts the entries of the child list that are not -1; {3, -1, 7} gives 2. The result
            // is a count, not a flag.
            int childrenCount = 0;
            int[] children = nodes[index].getChildren();
            for (int i = children.Length - 1; i >= 0; i--)
            {
                if (children[i] != -1)
                {
                    childrenCount++;
                }
            }
            return childrenCount;
        }
        //
        // read rotate angles from file
        //
        public static string getAnglesFromFile(string currentName, int parentLinkage, string parentName, int childLinkage)
        {
            // Builds a lookup key from the two names and positions and returns the text after
            // "key," on the first matching line. It tries, in order: the user file, dihedrals.txt
            // with the full names, dihedrals.txt with core residue names, and the same with the
            // parent's core name passed through flipC1Residue. When all of these miss, it returns
            // a defaults string.
            string angleStr = "";

            // Glycans on these three amino acids are looked up under the child name "All", so one
            // entry per parent and position serves whatever sugar is attached.
            if (parentName.Equals("Asn") || parentName.Equals("Ser") || parentName.Equals("Thr"))
            {
                currentName = "All";
            }

            string tempOne = parentLinkage.ToString();
            string tempTwo = childLinkage.ToString();

            // Positions 77 and 79 appear in the key as "M" and "O"; a childLinkage of 77 keeps its
            // number.
            if (parentLinkage == 77)
                tempOne = "M";
            if (childLinkage == 79)
                tempTwo = "O";
            if (parentLinkage == 79)
                tempOne = "O";

            string key =
                currentName + " " +
                      tempOne + " " + tempTwo + " " + parentName;

            // Child A linked 4->1 to parent B would give "A 4 1 B"; since 4 > 1, the key becomes
            // "B 1 4 A". Linkages with parentLinkage 77 or 79 are never swapped.
            if (parentLinkage != 79 && parentLinkage != 77 && parentLinkage > childLinkage)
                // these are moved as we will add in the children backwards
                key = parentName + " " + tempTwo + " " +
                          tempOne + " " + currentName;
            
            string str = "";
            string path = AppDomain.CurrentDomain.BaseDirectory;
            bool found = false;
            StreamReader f0;  // dihedrals.txt
            StreamReader f01 = null;  // optional user supplied file
            

            // chech whether use has supplied dihedral file first
            if (!altDiheFile.Equals(""))
            {
                if (GlobalVar.DEBUG)
                    Console.WriteLine("\n...[PosProcessor] about to search aternative dihedral file " + altDiheFile);
                try
                {
                    f01 = new StreamReader(altDiheFile);
                    Console.WriteLine("\n... Searching file " + altDiheFile+ " for  '" + key + "'");
                    // Stops at a match, at a line reading "END", or at the end of the file; the
                    // END line is read before the check, so no line after it is examined.
                    while (found == false && !(str == "END") && f01.EndOfStream == false)
                    {
                        str = f01.ReadLine();
                        // Matches only at the start of a line and only when a comma follows the
                        // key, so the key "A 1 4 B" does not match a line for "A 1 4 BB".
                        if (str.IndexOf(key + ",") == 0)
                        {
                            found = true;
                        }
                    }
                    f01.Close();
                }
                catch (FileNotFoundException e)
                {
                    // Only a missing file is caught; found stays false, so dihedrals.txt is
                    // searched next.
                    Console.WriteLine("\n!!! Could not open user-specified dihedral file: " + altDiheFile + e.Message);
                    
                    Console.WriteLine("!!! Angles in file 'dihedrals.txt' will be used.");
                }
            }


            if (found == false)
            {
                f0 = new StreamReader(path + @"structureFile" + Path.DirectorySeparatorChar + @"dihedrals.txt");
                Console.Write("\n... Searching file 'dihedrals.txt' for  '" + key + "'");
                str = "";
                while (found == false & !(str == "END") & (f0.EndOfStream == false))
                {
                    str = f0.ReadLine();
                    if (str.IndexOf(key + ",") == 0)
                    {
                        found = true;
                    }
                }


                if (found == false)
                {
                    // Second try uses the core names from PosDefault.coreResidue on both sides
                    // with the same position tokens; this key always puts the child first, even
                    // where the full-name key was swapped.
                    key = PosDefault.coreResidue(currentName) + " " + tempOne + " " +
                          tempTwo + " " + PosDefault.coreResidue(parentName);
                    Console.WriteLine("... NOT found! ");
                    Console.Write("... so now searching  file 'dihedrals.txt' for  basic linkage '" + key + "'");
                    // Rewinds for the next search: StreamReader keeps read-ahead data, so
                    // DiscardBufferedData is needed after the Seek, or reading would continue from
                    // the old buffer.
                    f0.BaseStream.Seek(0, SeekOrigin.Begin);
                    f0.DiscardBufferedData();
                    str = "";
                    while (found == false & !(str == "END") & (f0.EndOfStream == false))
                    {
                        str = f0.ReadLine();
                        if (str.IndexOf(key + ",") == 0)
                        {
                            found = true;
                        }
                    }

                    if (found == false)
                    {
                        Console.WriteLine("... NOT found! ");
                        // now do the other flip residues
                        string flipKey = PosDefault.coreResidue(currentName) + " " + tempOne + " " +
                              tempTwo + " " + PosDefault.flipC1Residue(PosDefault.coreResidue(parentName));
                        // Skipped when flipping changes nothing, as that key was just searched.
                        if (flipKey != key)
                        {
                            key = flipKey;
                            Console.Write("\n... so now searching  file 'dihedrals.txt' for alternative basic linkage '" + key + "'");
                            f0.BaseStream.Seek(0, SeekOrigin.Begin);
                            f0.DiscardBufferedData();
                            str = "";
                            while (found == false & !(str == "END") & (f0.EndOfStream == false))
                            {
                                str = f0.ReadLine();
                                if (str.IndexOf(key + ",") == 0)
                                {
                                    found = true;
                                }
                            }
                        }

                    }
                }
                f0.Close();
            }
            if (found == true)
            {
                // key holds whichever key matched, so this drops the key and its comma: a line
                // "bDGlcp 1 4 bDGlcp,2,..." yields "2,...".
                angleStr = str.Substring(key.Length + 1);
                Console.WriteLine("... Dihedral Match: " + str);
                // set to node object
                if (GlobalVar.DEBUG)
                    Console.WriteLine("\n...[PosProcessor.GetAnglesFromFile]: angleStr= " + angleStr);

                return angleStr;
            
            }
            else

                Console.WriteLine("... NOT found! ");


            // Reached only when no file had a matching line.
            Console.Write("... NOTE: as no dihedral match found in file 'dihedrals.txt' - defaults will be used: ");
            // if no angles are retrieved, retrieve by default
            angleStr = getDefaultRotateDegree(currentName, 2);
            Console.WriteLine(angleStr+"\n");
            return angleStr;
        }

        //  sets nextRotateDegreeStr to dihedral_defaults.txt values based
        //  on the first two characters of the current name, in case the specified angles cannot be found
        private static string getDefaultRotateDegree(string currentName, int numberOfAngles)
        {
            var angleStr = "";
            string path = AppDomain.CurrentDomain.BaseDirectory;
            if (defaultRotateDegreeStr.Length == 1)
            {
                string path0 = "";

                string str = "empty";
                int i = 0;
                StreamReader f0 = new StreamReader(path + @"structureFile" + Path.DirectorySeparatorChar + @"dihedral_defaults.txt");
                while (!f0.EndOfStream && i < 5)
                {
                    str = f0.ReadLine();
                    if (str.IndexOf("others", System.StringComparison.InvariantCulture) != -1)
                    {
                        path0 = str;
                    }
                    i++;
                }
                f0.Close();
                angleStr = "2" + path0.Substring(path0.IndexOf(","));
            }
            else
            {
                for (int i = 0; i < defaultRotateDegreeStr.Length; i++)
                {
                    // currentName "bDGlcp" searches for "bD" and "All" for "Al"; currentName needs
                    // at least two characters for Substring.
                    if (defaultRotateDegreeStr[i].IndexOf(currentName.Substring(0, 2), System.StringComparison.InvariantCulture) != -1)
                    {
                        angleStr = "2" + defaultRotateDegreeStr[i].Substring(2);
                        if (GlobalVar.DEBUG)
                            Console.WriteLine("\n...[PosProcessor.GetDefaultRotateDegree]: angleStr= " + angleStr);
                        return angleStr;
                    }
                }
                angleStr = "2" + defaultRotateDegreeStr[0].Substring(2);
            }
            return angleStr;
        }
        // abstract out of joinResidues since it doesn't change for each iteration
        private void getDefaultRotateDegreeArray()
        {
            // Loads the first four lines of dihedral_defaults.txt into the shared static table,
            // replacing whatever an earlier instance loaded; if the file is shorter, the remaining
            // slots stay null.
            defaultRotateDegreeStr = new string[4];
            string str = "empty";
            int i = 0;
            StreamReader f0 = new StreamReader(path + @"structureFile" + Path.DirectorySeparatorChar + @"dihedral_defaults.txt");
            while (!f0.EndOfStream && i < 4)
            {
                str = f0.ReadLine();
                defaultRotateDegreeStr[i] = str;
                i++;
            }
            f0.Close();
        }

        //
        // everything has been joined so write the out put files
        //
        public void writeToFile(Node[] nodes, string filename, bool append = false)
        {
            // With append, this structure's REMARK lines, atoms and END are added after what the
            // file already holds, which is how the find-all mode stacks several structures in one
            // file; otherwise the file is overwritten.
            StreamWriter w1;
            if (append)
            {
                Console.WriteLine("... \tAdding coordinates to  pbd file: " + filename + ".pdb");
                w1 = new StreamWriter(filename + ".pdb", true);
            }
            else
            {
                Console.WriteLine("... \tWriting pbd file: " + filename + ".pdb");
                w1 = new StreamWriter(filename + ".pdb");
            }
            if (GlobalVar.DEBUG) Console.WriteLine("...\t[PosProcessor.writeToFile] Writing pbd file: " + filename + ".pdb");
            // The REMARK lines carry the term and the local time of writing.
            w1.WriteLine("REMARK Structure built by CarbBuilder: " + textInput);
            w1.WriteLine("REMARK " + DateTime.Now);
            for (int i = 0; i < nodes.Length; i++)
            {
                Entry[] ets = nodes[i].getEntries();
                for (int j = 0; j < ets.Length; j++)
                {
                    // Each entry is refreshed with updateXYZ before its line is taken, and atoms
                    // are written node by node in array order.
                    ets[j].updateXYZ();
                    w1.WriteLine(ets[j].getLine());
                }
            }
            w1.WriteLine("END");
            w1.Close();
        }

        //
        //   delete the extra OH or H etc. from each residue when
        //   each set of residues is joined
        public void deleteExtraLinkageAtoms(Node[] nodes)
        {
            // For each node except node 0, prints the final angles and then deletes from the child
            // the atom named third by getLinkageAtomNames, passing 0 as the position. Printing
            // comes first, so the angles are measured on the structure as it was linked.
            int nodeIndex, parentLinkage, parentIndex, childLinkage;
            for (int i = 1; i < nodes.Length; i++)
            {
                nodeIndex = i;
                parentLinkage = nodes[nodeIndex].getParentLink();
                parentIndex = nodes[nodeIndex].getParentIndex();
                childLinkage = nodes[parentIndex].getChildLinkWithIndex(nodeIndex);

                printAnglesDiff(nodes, nodeIndex, parentLinkage, parentIndex, childLinkage);

                string[] linkageAtomsNames = Connecting.getLinkageAtomNames(nodes[nodeIndex], parentLinkage, nodes[parentIndex], childLinkage);

                nodes[nodeIndex].deleteAtom(0, linkageAtomsNames[2]);
            }
        }

        /// <summary>
        /// Always writes filename.pdb, appending when asked. Unless noPSF is set, it also writes
        /// filename_prePSFgen.pdb (always overwritten) and hands the nodes, the term and
        /// psfgenFileOutput to GeneratePsf.
        /// </summary>
        public void writePDBandPsf(Node[] nodes, string filename, bool noPSF, bool psfgenFileOutput = false, bool append = false)
        {
            Console.WriteLine("FINAL structure" + filename);
            writeToFile(nodes, filename, append);
            if (noPSF == false)
            {
                //write prepsf file also
                writeToFile(nodes, filename + "_prePSFgen");
                GeneratePsf psf = new GeneratePsf(nodes);
                psf.writePsf(filename, textInput, psfgenFileOutput);
            }
        }

        // print angles to the command line for selected nodes
        public void printAnglesDiff(Node[] nodes, int nodeIndex, int parentLinkage, int parentIndex, int childLinkage)
        {
            // Measures phi, psi and omega; omega is printed only when getOmegaDiff did not return
            // -10000. Node numbers in the output are 1-based, and the angles are rounded by
            // Convert.ToInt32.
            double[] rawAngles = new double[3];
            rawAngles[0] = Connecting.getPhiDiff(nodes[nodeIndex], parentLinkage, nodes[parentIndex], childLinkage);
            rawAngles[1] = Connecting.getPsiDiff(nodes[nodeIndex], parentLinkage, nodes[parentIndex], childLinkage);
            rawAngles[2] = Connecting.getOmegaDiff(nodes[nodeIndex], parentLinkage, nodes[parentIndex], childLinkage);
            // Only phi and psi are converted to degrees here; omega is converted below, once it is
            // known to be present.
            for (int i = 0; i < 2; i++)
            {
                rawAngles[i] = Rotation.getDeg(rawAngles[i]);
            }

            if (rawAngles[2] != -10000)
            {
                rawAngles[2] = Rotation.getDeg(rawAngles[2]);
                // Example: residue 2 linked 1->4 to residue 1 prints as "#2 name (1->4) #1 name:
                // phi, psi, omega".
                Console.WriteLine("FINAL linkage  (3-bond linkage): #{6} {0} ({8}->{5}) #{7} {1}: {2}, {3}, {4}", nodes[nodeIndex].getName() , nodes[parentIndex].getName() , Convert.ToInt32(rawAngles[0]) , Convert.ToInt32(rawAngles[1]) , Convert.ToInt32(rawAngles[2]) , childLinkage , Convert.ToInt32(nodeIndex+1) , Convert.ToInt32(parentIndex+1), parentLinkage );
            }
            else
            {
                Console.WriteLine("FINAL linkage: #{5} {0} ({7}->{4}) #{6} {1}: {2}, {3}", nodes[nodeIndex].getName(), nodes[parentIndex].getName(), Convert.ToInt32(rawAngles[0]), Convert.ToInt32(rawAngles[1]), childLinkage, Convert.ToInt32(nodeIndex+1), Convert.ToInt32(parentIndex+1), parentLinkage);
            }
        }
    }
}
