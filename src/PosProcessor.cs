/*
 * Places each residue of a molecule in space by bonding it to its parent, turning it to phi and
 * psi dihedral angles from lookup tables, and testing for atom collisions, moving on to other
 * angle options while collisions remain. joinResidues must run first: it deletes the H/HO atoms at
 * each linkage and gives every non-root node its dihedral options string, read from an optional
 * user table, then dihedrals.txt, then the defaults. findValidStructure then builds one structure
 * by depth-first backtracking, while findAllValidStructures keeps every collision-free placement
 * level by level. Both then remove one leftover linkage atom per bond, and writeToFile and
 * writePDBandPsf write the coordinates and optional topology.
 */
using System;
using System.Globalization;
using System.IO;
using System.Collections.Generic;

namespace CarbApp
{

    class PosProcessor
    {        
        /// <summary>
        /// Shared by all instances and by the static lookup methods. The one-element array means
        /// the defaults file has not been cached yet, and the constructor replaces it with a
        /// four-slot array of lines from dihedral_defaults.txt; getDefaultRotateDegree tests Length
        /// == 1 to tell the two states apart.
        /// </summary>
        static string[] defaultRotateDegreeStr = new string[1];
       
        string path;
        string textInput;
        /// <summary>
        /// Scratch space reused on every rotateNode call: index 1 takes the measured psi offset,
        /// then index 0 the phi offset; index 2 is never assigned in this class.
        /// </summary>
        double[] anglesDiff;
        /// <summary>
        /// Options string for the linkage most recently handled by joinResidues; overwritten on
        /// each loop pass.
        /// </summary>
        string rotateDegreeStr;
        /// <summary>
        /// Angles for the current placement, replaced on each rotateNode call with the array from
        /// getNextRotationDegree; [0] is applied as phi and [1] as psi.
        /// </summary>
        double[] rotateDegree;

        /// <summary>
        /// Boolean controlling whether we cycle around dihedrals if a structure can't be built at the first dihedral value
        /// </summary>
        bool cycleD;

        public PosProcessor(Node[] nodes, string input, bool cycleDihedrals = false)
        {
           textInput = input;
           anglesDiff = new double[3];
           rotateDegree = new double[3];
           // path must be set before getDefaultRotateDegreeArray, which opens
           // structureFile/dihedral_defaults.txt under it. Constructing any PosProcessor also
           // refreshes the static defaults cache used by the static lookup methods; textInput is
           // kept for the REMARK line of each PDB and is passed to the PSF writer.
           path = AppDomain.CurrentDomain.BaseDirectory;
           getDefaultRotateDegreeArray();
           cycleD = cycleDihedrals;
        }

        #region Public Methods

       

        /// <summary>
        /// Performs the joins of the residue, chosing the first value in  the dihedral specification
        /// </summary>
        /// <param name="nodes">The Node array - each node is a residue in the structure</param>
        public void joinResidues(Node[] nodes, string altDiheFile = "")
        {
          // Must run before findValidStructure or findAllValidStructures, since this is what hands
          // each node its dihedral options string. The option cache below lives only for this
          // call, so cycling counts restart from zero on every call.
          Console.WriteLine("==================================================");
            
       
            //store the dihedral options for each linkage, with a counter per linkage
            Dictionary<string, string> dihedralOptions = new Dictionary<string, string>();
            // Counts how often each identical linkage key has been met. With cycleD set, the first
            // occurrence gets 0, the second 1 and the third 2, and that count is passed to
            // setRotationDegreeStr; without cycleD it stays 0.
            Dictionary<string, int> numberOfDihedralOptions = new Dictionary<string, int>();


            if (GlobalVar.DEBUG) Console.WriteLine("...[PosProcessor.joinResidues] starting with first residue  = " + nodes[0].getName());

            // Starts at 1 because node 0 is the root and has no parent linkage.
            for (int i = 1; i < nodes.Length; i++)
            {

                int parentLink = nodes[i].getParentLink();
                int parentIndex = nodes[i].getParentIndex();
                string name = nodes[i].getName();

                string parentName = nodes[parentIndex].getName();

                if (GlobalVar.DEBUG) Console.WriteLine("...[PosProcessor.joinResidues] current linkage = " + name );
                if (GlobalVar.DEBUG) Console.WriteLine("...[PosProcessor.joinResidues] parent linkage = " + parentName);


                // The parent's atom number for this bond, looked up by the child's index; -1 means
                // the parent does not list this node as a child, and the input is rejected.
                int childLink = nodes[parentIndex].getChildLinkWithIndex(i);

                if (childLink == -1)
                {
                    throw new InputFormatException("Error when trying to retrieve the child linkage atom for " + name);
                }
                else
                {
                    
                    //find out if this is an O-P linkage (i.e. doesn't have an H linkage atom)
                    if (parentLink == 79  && nodes[i].getName().IndexOf("P") > 4)
                    {
                        //only delete the H in the O linkage for O-P linkages 
                        if (GlobalVar.DEBUG) Console.WriteLine("...[PosProcessor.joinResidues] deleting hydrogen linkage atoms - PHOSPHATE identified");
                        // IndexOf returns -1 when there is no P, and a P at positions 0 to 4 also
                        // fails the > 4 test, so only names with a P from the sixth character on
                        // take this branch, where the child loses its H rather than its HO.
                        nodes[i].deleteAtom(parentLink, "H");
                        nodes[parentIndex].deleteAtom(childLink, "HO");
                    }
                    else
                    {
                        if (GlobalVar.DEBUG) Console.WriteLine("...[PosProcessor.joinResidues] deleting hydrogen linkage atoms");
                        // For every other linkage, both sides lose the atom named HO at their
                        // linkage position.
                        nodes[i].deleteAtom(parentLink, "HO");
                        nodes[parentIndex].deleteAtom(childLink, "HO");
                    }

                    // The key combines child name, both link atoms and parent name, so two
                    // linkages share cached options only when all four match.
                    string pairName = name + " " + parentLink + " " + childLink + " " + parentName;

                    //check if we already have the dihedral options for this linkage
                    if (dihedralOptions.ContainsKey(pairName))
                    {
                       //we do have dihedrals for this linkage - if we are cylcing  then iterate the counter
                        if (cycleD) 
                        {
                            numberOfDihedralOptions[pairName] +=  1;
                            if (GlobalVar.DEBUG) Console.WriteLine("...[PosProcessor.joinResidues] Cyclic dihedrals " + numberOfDihedralOptions[pairName]);
                        }
                        // A repeated linkage reuses the options string without reading the tables
                        // again.
                        rotateDegreeStr = dihedralOptions[pairName];

                    }
                    else
                    {
                        //we don't have linkages for this  residue - get from our file
                        rotateDegreeStr = getAnglesFromFile(name, parentLink, parentName, childLink, altDiheFile);
                        // Cached so later identical linkages skip the file search.
                        dihedralOptions.Add(pairName, rotateDegreeStr);
                        numberOfDihedralOptions[pairName] = 0;  //reset counter  for a new residue linkage
                    }
                  
                    //how many options are there?  Number of commas in this string + 1
                    int diheOptions =  rotateDegreeStr.Split(',').Length - 1;

                    // diheOptions is the comma count, one less than the number of fields: an
                    // options string a,b,c splits into three pieces and gives 2.
                    nodes[i].setRotationDegreeStr(rotateDegreeStr, diheOptions, numberOfDihedralOptions[pairName]);

                    if (GlobalVar.DEBUG) Console.WriteLine("...[PosProcessor.joinResidues] Rotation angle retrieved = " + rotateDegreeStr);

                }

                if (GlobalVar.DEBUG) Console.WriteLine("...[PosProcessor.joinResidues] Now adding residue " + nodes[i].getName());

            }

        }

        /// <summary>
        /// Produces a valid structure taking the first possible dihedral value for each residue
        /// </summary>
        /// <param name="nodes">the array of residues that make up the structure</param>
        /// <returns>true if a valid structure is built, false if not</returns>
        public bool findValidStructure(Node[] nodes)
        {
            // Depth-first backtracking from node 1; on success the nodes array holds the placed
            // residues.
            bool relink = recursiveLinking(nodes, 1);
           
            if (!relink)
            {
                Console.WriteLine("Dihedral options exhausted.");
                return false;

            }

            // Removed only after building, so the collision checks during linking ran while this
            // atom was still present.
            deleteExtraLinkageAtoms(nodes);
            
            return true;
        }

        /// <summary>
        /// Produces all valid structures, trying every dihedral value for each residue
        /// </summary>
        /// <param name="molecules">the list of residue arrays to start from</param>
        /// <returns>list of all valid structures found (empty if none)</returns>
        public List<Node[]> findAllValidStructures(List<Node[]> molecules)
        {
            // Grows every molecule in the list by one residue per level, keeping each
            // collision-free placement; a molecule that cannot place a residue drops out at that
            // level, so the result holds only complete structures.
            List<Node[]> validStructures = recursiveLinkingExhaustive(molecules, 1);

            if (validStructures.Count < 1)
            {
                Console.WriteLine("All Dihedral options exhausted.");
                return validStructures;
            }

            foreach (Node[] molecule in validStructures)
            {
                if (GlobalVar.DEBUG) Console.WriteLine("\n<<<[PosProcessor.findAllValidStructures] deleting linkage atoms ");
                // Each complete structure gets the same post-build deletion as in
                // findValidStructure.
                deleteExtraLinkageAtoms(molecule);
            }

            return validStructures;
        }



        #endregion

        #region Private Methods

        /// <summary>
        /// Find a valid structure taking a residue linkage to be valid only when there are no collisions
        /// and recursing through the molecule to find  valid structure  
        /// </summary>
        /// <param name="nodes">the array of residues that make up the structure</param>
        /// <param name="nodeIndex">Index of the next residue to be connected</param>
        /// <returns>false if there are no valid structures at present dihedral specs, true if valid structure is found</returns>
        private bool link(Node[] nodes, int nodeIndex)
        {
            int parentIndex = nodes[nodeIndex].getParentIndex();
            int parentLinkage = nodes[nodeIndex].getParentLink();
            int childLinkage = nodes[parentIndex].getChildLinkWithIndex(nodeIndex);
            // -1 from Collision.checkCollision means no clash; any other value is reported as the
            // collide index.
            int collide = 0;
            // Counts attempts for the debug message only.
            int alternate = 1;

            Console.WriteLine("...Linking residue " + nodes[nodeIndex].getName() +" (number: "+nodeIndex+") with residue " + nodes[parentIndex].getName() +" (number: "+parentIndex+")");

            // link returns false only through the catch below, when
            // UnresolvedAtomicCollisionException escapes from a call inside this try; every other
            // exit returns true with the residue placed. recursiveLinking relies on this, calling
            // link again to rotate to the next value from getNextRotationDegree.
            try
            {

                // rotate into position with collision check
                rotateNode(nodes, nodeIndex, parentLinkage, parentIndex, childLinkage);
                collide = Collision.checkCollision(nodes, nodeIndex);


                // this loop will try to fix non-accepted atomic distances by trying alternative dihedral angles
                while (collide != -1)
                {
                        
                    //jiggle to check whether this solves the clash 
                    Console.WriteLine("... attempting +-10 degree shifts in psi  to avoid collisions...");

                    // The body runs twice. jiggleNode turns psi from where it stands, so the passes
                    // turn by 10 and then by -20, trying psi 10 above and 10 below its placed value;
                    // each re-checks, returning true as soon as a pass clears the clash.
                    for (int jiggle = 10; jiggle > -25; jiggle-=30)
                    {
                       jiggleNode(nodes, nodeIndex, parentLinkage, parentIndex, childLinkage, jiggle);
                       collide = Collision.checkCollision(nodes, nodeIndex);

                       if (collide == -1) { Console.WriteLine("... successful");  return true; }
                    }
                    
                    //if we get here, above didn't resolve it
                    Console.WriteLine("... not successful");

                    // move to alternate angles
                    alternate += 1;
                    Console.WriteLine("... attempting alternate angles...");

                     if (GlobalVar.DEBUG) Console.WriteLine("\n<<<[PosProcessor.Link] collide index = " + collide);
                     if (GlobalVar.DEBUG) Console.WriteLine("\n...[PosProcessor.Link] Collision detected... moving to alternate " + alternate);
                    
                     //rotate to the next dihedral angles
                    rotateNode(nodes, nodeIndex, parentLinkage, parentIndex, childLinkage);
                    // The new placement from rotateNode above, built with the next angle values,
                    // is tested; the loop ends only by clearing the clash or through the
                    // exception.
                    collide = Collision.checkCollision(nodes, nodeIndex);
                    
                }
            }
            catch (UnresolvedAtomicCollisionException)
            {
                // Resetting here lets a later attempt at this residue, after an ancestor has
                // moved, start again from its first option.
                nodes[nodeIndex].resetRotationCounter();
                return false;
            }
            if (GlobalVar.DEBUG) Console.WriteLine("\n [PosProcessor.Link] finished with linkage ... " + nodeIndex + "(" + nodes[nodeIndex].getName()+")");

            return true;
        }

        /// <summary>
        /// Recurses through modeled residues to ensure an atomic collision free structure is built 
        /// up to the current  residue, and that all residues are modeled
        /// </summary>
        /// <param name="nodes">array of residues which make up the molecule</param>
        /// <param name="nodeNumber">current residue to which next linkage should be added</param>
        /// <returns>true if a valid structure is built, false if not</returns>
        private bool recursiveLinking(Node[] nodes, int nodeNumber)
        {
            bool linked = false;

            // this shouldn't happen, but just as a sanity check
            if (nodeNumber < 1) return false;

            
            //if we have modeled all the residues, return
            if (nodeNumber >= nodes.Length) return true;

            //otherwise we are going to attempt to connect the  next residue  (nodeNumber)
            if (GlobalVar.DEBUG) Console.WriteLine("\n [PosProcessor.Link] Connecting node " + nodeNumber +" number (" +nodes[nodeNumber].getName()+")");

            // try to rotate and connect node, until no valid structures
            while (link(nodes, nodeNumber))
            {
                // recurse to the next node
                linked = recursiveLinking(nodes, nodeNumber + 1);

                // A deeper failure falls through to the next link call, which moves this residue
                // to another option. With three residues after the root, node 3's options are
                // tried for each placement of node 2, and node 2's for each placement of node 1.
                if (linked) return true; 
               
            }
                    
            // Returning false makes the caller's loop call link again for node nodeNumber - 1; at
            // nodeNumber 1 it ends findValidStructure with false. Recursion depth equals the
            // number of residues.
            Console.WriteLine("\n Build not successful with current dihedral choices, trying again one residue up at level " + (nodeNumber - 1 )+ "("+nodes[nodeNumber-1].getName()+")");
            
            return false;
        }

        /// <summary>
        /// Recurses through the residues, keeping every collision free structure found at each residue
        /// </summary>
        /// <param name="molecules">list of partially built molecules</param>
        /// <param name="nodeNumber">current residue to which next linkage should be added</param>
        /// <returns>list of all valid structures</returns>
        private List<Node[]> recursiveLinkingExhaustive(List<Node[]> molecules, int nodeNumber)
        {
            // Collects the molecules that placed residue nodeNumber; this list becomes the input
            // to the next level.
            List<Node[]> validStructures = new List<Node[]>();

            // sanity check, and nothing left to build on
            if (nodeNumber < 1 || molecules.Count < 1) return validStructures;

            //if we have modeled all the residues, return
            if (nodeNumber >= molecules[0].Length) return molecules;

            if (GlobalVar.DEBUG) Console.WriteLine("\n [PosProcessor.recursiveLinkingExhaustive] AT node " + nodeNumber);

            foreach (Node[] molecule in molecules)
            {
                // Restarts this residue's options for each molecule in the list.
                molecule[nodeNumber].resetRotationCounter();

                // Each true from link is one more collision-free placement, and the loop ends when
                // link returns false. For example, two molecules with three accepted placements
                // each give six arrays at the next level.
                while (link(molecule, nodeNumber))
                {
                    // Array.Clone is shallow: the stored array holds the Node references the
                    // working array holds at this moment, and later link calls assign new values
                    // into the working array's slot, not the clone's.
                    validStructures.Add((Node[])molecule.Clone());
                    if (GlobalVar.DEBUG) Console.WriteLine("\n [PosProcessor.recursiveLinkingExhaustive] adding to valid list ");
                }
            }

            // The list can grow by the number of accepted placements per residue at each step;
            // recursion stops once nodeNumber reaches the array length or the list is empty.
            return recursiveLinkingExhaustive(validStructures, nodeNumber + 1);
        }

       


      

        /// <summary> Rotates node residue to next rotation in local dex
        /// </summary>
        /// <param name="nodes"><array of residues that make up the molecule/param>
        /// <param name="nodeIndex"> index of reside which is to be rotated</param>
        /// <param name="parentLinkage">atom number of atom in parent node with which this node is to be connected></param>
        /// <param name="parentIndex">index of parent node to which node is to be connected</param>
        /// <param name="childLinkage">atom number in parent node of atom with which this node will be connected</param>
        private void rotateNode(Node[] nodes, int nodeIndex, int parentLinkage, int parentIndex, int childLinkage, bool resetDihedralCounter = false)
        {
            if (GlobalVar.DEBUG) Console.WriteLine(">>>[PosProcessor.rotateNode]  node= " + nodes[nodeIndex].getName() + " parent= " + nodes[parentIndex].getName());

            // Fetches the angle set for this placement from the node; repeated link calls rely on
            // this call to supply a different set each time.
            rotateDegree = nodes[nodeIndex].getNextRotationDegree(resetDihedralCounter);
            // Bonds the residue onto the parent's link atom before any rotation, so the angle
            // offsets below are measured on the bonded pose.
            nodes[nodeIndex] = Connecting.bondNodes(nodes[nodeIndex], parentLinkage, nodes[parentIndex], childLinkage);
            Console.WriteLine("... Connecting node " + nodes[nodeIndex].getName() +" with parent "+ nodes[parentIndex].getName() + " with dihedral angles = " + rotateDegree[0] +"," + rotateDegree[1], CultureInfo.InvariantCulture);
            

            //debug
            if (GlobalVar.DEBUG)
            {
                Console.WriteLine(">>>[PosProcessor.rotateNode]  node= " + nodes[nodeIndex].getName() + " parent= " + nodes[parentIndex].getName());
                Console.WriteLine("nodeIndex = " + nodeIndex + " with parent = " + parentIndex + " in " + rotateDegree[0] + ", " + rotateDegree[1] + " " + rotateDegree[2]);
                Console.WriteLine("\n<<<[PosProcessor.rotateNode] dihedral angles = '" + rotateDegree[0] + "','" + rotateDegree[1]);
            }


            // rotate along psi
            anglesDiff[1] = Connecting.getPsiDiff(nodes[nodeIndex], parentLinkage, nodes[parentIndex], childLinkage);
            // Psi is set before phi: the phi offset is measured on the psi-rotated coordinates, so
            // swapping the order would measure phi on a different pose.
            nodes[nodeIndex] = Connecting.rotateToPsiAxis(nodes[nodeIndex], parentLinkage, nodes[parentIndex], childLinkage, anglesDiff[1], rotateDegree[1]);

            // rotate along phi
            anglesDiff[0]  = Connecting.getPhiDiff(nodes[nodeIndex], parentLinkage, nodes[parentIndex], childLinkage);
            // Each rotate call receives the measured offset together with the wanted angle from
            // rotateDegree.
            nodes[nodeIndex] = Connecting.rotateToPhiAxis(nodes[nodeIndex], parentLinkage, nodes[parentIndex], childLinkage, anglesDiff[0], rotateDegree[0]);

           
        }

      
        /// <summary>
        /// Shifts only psi, by jiggleVal, through Connecting.jigglePsi, leaving phi as placed; link
        /// calls it between collision checks.
        /// </summary>
        private void jiggleNode(Node[] nodes, int nodeIndex, int parentLinkage, int parentIndex, int childLinkage, int jiggleVal)
        {
            if (GlobalVar.DEBUG) Console.WriteLine(">>>[PosProcessor.jiggleNode]  node= " + nodes[nodeIndex].getName() + " parent= " + nodes[parentIndex].getName());
            
            nodes[nodeIndex] = Connecting.jigglePsi(nodes[nodeIndex], parentLinkage, nodes[parentIndex], childLinkage, jiggleVal);

        }

        

      
        /// <summary> find previous child of parent node given child index
        /// </summary>
        /// <param name="nodes"><array of residues that make up the molecule/param>
        /// <param name="parentIndex">index of parent node to which node is to be connected</param>
        /// <param name="childIndex">index of child node corresponding to the parent node</param>
        private int getPreviousChild(Node[] nodes, int parentIndex, int childIndex)
        {
            int[] parentChildren = nodes[parentIndex].getChildren();

            // Scans from the end, skipping empty slots (-1), and returns the last listed child
            // with a smaller index. For children 2, 5, -1 and childIndex 5 it returns 2; when no
            // child has a smaller index it returns parentIndex.
            for (int i = parentChildren.Length - 1; i >= 0; i--)
            {
                if (parentChildren[i] != -1 && parentChildren[i] < childIndex)
                {
                    return parentChildren[i];
                }
            }
            return parentIndex;
        }
     
      

        /// <summary>
        /// Records the number of children a parent node has
        /// </summary>
        /// <param name="nodes"><array of residues that make up the molecule/param>
        /// <param name="index">Index of node to be counted for number of children</param>
        /// <returns>Number of children that the parent node has</returns>
        private int containsChildren(Node[] nodes, int index)
        {
            int count = 0;
            int[] children = nodes[index].getChildren();

            // Counts slots not equal to -1: children 3, -1, 7 give 2.
            for (int i = children.Length - 1; i >= 0; i--)
            {
                if (children[i] != -1)
                {
                    count++;
                }
            }
            return count;
        }
        #endregion

        #region Static Methods
        /// <summary> Searches the dihedrals.txt file for value of dihedral angels (phi, psi and omega)
        /// </summary>
        /// <param name="currentName">abbreviation of  current residue (first part of dihedral spec)</param>
        /// <param name="parentLinkage">atom number of atom in current residue with which parent residue atom will be connected></param>
        /// <param name="parentName">abbreviation of  parent residue (last part of dihedral spec)</param>
        /// <param name="childLinkage">atom number in parent residue of atom with which current residue atom will be connected</param>
        /// <param name="altDiheFile">name of non-default dihedral angle file (-d command line option</param>
        /// <returns>String specifying dihedral angles, comma delimited; if the angles are not in the file return defaults  </returns>
        public static string getAnglesFromFile(string currentName, int parentLinkage, string parentName, int childLinkage, string altDiheFile  = "")
        {
            string angleStr = string.Empty;
           
            //special case:  for residues with OH linkages other than bothe Asn-Glc (also Xyl and  sialic acid)
            //(like Man a1-6Ser/Thr or Asn (N glycosylation))
            //there are only 2 dihedral options for side ring "All" so use these
            if (parentName.Equals("Asn") || parentName.Equals("Ser") || parentName.Equals("Thr"))
            {
                // Residues bonded to Asn, Ser or Thr are looked up under the name All, whatever
                // their own name; the default fallback at the end also receives All.
                currentName = "All";
            }
        

            // Link atoms become text; 77 is written as M and 79 as O, so a table key uses those
            // letters in place of the numbers.
            string parentLink = parentLinkage + string.Empty;
            string childLink = childLinkage + string.Empty;
            if (parentLinkage == 77) parentLink = "M";
            if (childLinkage == 79) childLink = "O";
            
            //if this is an O- or P- linkage 
            if (parentLinkage == 79) parentLink = "O";

            // Key format is child, link, link and parent, separated by single spaces; a matching
            // table line begins with this key followed directly by a comma.
            //order atoms as in dihedral ordering if this isn't an O or P link
            // For numeric links the lower atom number comes first: child A, parent B,
            // parentLinkage 6 and childLinkage 1 give B 1 6 A rather than A 6 1 B. Every search
            // below keeps this order.
            bool parentFirst = parentLinkage != 79 && parentLinkage != 77 && parentLinkage > childLinkage;
            string key(string child, string parent) => parentFirst
                ? parent + " " + childLink + " " + parentLink + " " + child
                : child + " " + parentLink + " " + childLink + " " + parent;
            string pair = key(currentName, parentName);
          
           
            string lineFromFile = string.Empty;

            string path = AppDomain.CurrentDomain.BaseDirectory;

            bool matchFound = false;
            StreamReader reader;
            //If no dihedral angle file for this system is given, use diheadral.txt in directory
            if (!altDiheFile.Equals(string.Empty))
            {
                // The user file is searched first, and a match there skips dihedrals.txt entirely.
                // Only FileNotFoundException is caught, so other read errors end the call.
                try
                {
                    reader = new StreamReader(altDiheFile);
                    Console.WriteLine("\n... Searching file " + altDiheFile + " for  '" + pair + "'");
                    // Reading stops at a match, after a line reading END, or at end of file;
                    // lineFromFile keeps the matching line for the extraction below.
                    while (!matchFound && !lineFromFile.Equals("END") && !reader.EndOfStream)
                    {
                        lineFromFile = reader.ReadLine();
                        // IndexOf == 0 means the line begins with the key plus a comma, so A 1 4 B
                        // does not match a line for A 1 4 BX.
                        if (lineFromFile.IndexOf(pair + ",") == 0)
                        {
                            matchFound = true;
                        }
                    }
                    reader.Close();
                }
                catch (FileNotFoundException e)
                {
                    Console.WriteLine("\n!!! Could not open user-specified diehdral file: " + altDiheFile + e.Message);
                    Console.WriteLine("!!! Angles in file 'dihedrals.txt' will be used.");
                }
            }
            
            if (!matchFound)
            {
                // The built-in table lives in structureFile under the application folder. It is
                // opened without a catch, so a missing file throws out of this method.
                reader = new StreamReader(path + "structureFile" + Path.DirectorySeparatorChar + "dihedrals.txt");

                Console.Write("\n... Searching file 'dihedrals.txt' for  '"+pair+"'");
                
                // Cleared so that an END line left over from the user file does not stop this loop
                // before it reads anything.
                lineFromFile = string.Empty;
                while (!matchFound && !lineFromFile.Equals("END") && !reader.EndOfStream)
                {
                    lineFromFile = reader.ReadLine();
                    if (lineFromFile.IndexOf(pair + ",") == 0)
                    {
                        matchFound = true;
                    }
                }
                if (!matchFound) //also try the basic linkage of the core residues
                {
                    // Second try: both names are reduced by PosDefault.coreResidue, keeping the
                    // same link text and order. pair is reassigned so that the Substring below
                    // cuts the right key length.
                    pair = key(PosDefault.coreResidue(currentName), PosDefault.coreResidue(parentName));
                    Console.WriteLine("... NOT found! ");
                    Console.Write("... so now searching  file 'dihedrals.txt' for  basic linkage '" + pair + "'");
                    
                    //reset the stream
                    reader.BaseStream.Seek(0, System.IO.SeekOrigin.Begin);
                    // Seek alone does not clear what the StreamReader has already buffered;
                    // DiscardBufferedData makes the next ReadLine start from the top of the file.
                    reader.DiscardBufferedData();
                    
                    lineFromFile = string.Empty;
                    while (!matchFound && !lineFromFile.Equals("END") && !reader.EndOfStream)
                    {
                        lineFromFile = reader.ReadLine();
                        if (lineFromFile.IndexOf(pair + ",") == 0)
                        {
                            matchFound = true;
                        }
                    }

                    if (!matchFound) //also try the basic linkage with the parent flipped at C1
                    {
                        Console.WriteLine("... NOT found! ");
                        // Third try flips only the parent's core name at C1; it is skipped when
                        // flipping yields the same key, since that key was just searched.
                        string altPair = key(PosDefault.coreResidue(currentName), PosDefault.flipC1Residue(PosDefault.coreResidue(parentName)));

                        if (altPair != pair)
                        {
                            pair = altPair;
                            Console.Write("\n... so now searching  file 'dihedrals.txt' for alternative basic linkage '" + pair + "'");

                            //reset the stream
                            reader.BaseStream.Seek(0, System.IO.SeekOrigin.Begin);
                            reader.DiscardBufferedData();

                            lineFromFile = string.Empty;
                            while (!matchFound && !lineFromFile.Equals("END") && !reader.EndOfStream)
                            {
                                lineFromFile = reader.ReadLine();
                                if (lineFromFile.IndexOf(pair + ",") == 0)
                                {
                                    matchFound = true;
                                }
                            }
                        }
                    }
                }
                
                // One reader serves all three searches and is closed once here.
                reader.Close();
            }

            if (matchFound)
            {
                // Drops the key and its comma: for the line A 1 4 B,x,y with pair A 1 4 B (length
                // 7), the result is x,y.
                angleStr = lineFromFile.Substring(pair.Length + 1);
                Console.WriteLine("... Dihedral Match: " + lineFromFile);
                if (GlobalVar.DEBUG) Console.WriteLine("\n...[PosProcessor.GetAnglesFromFile]: angleStr= " + angleStr);
                return angleStr; 
            }
            else //we don't find the dihedral combination in our files - use the defaults
            {
                Console.WriteLine("... NOT found! "); 
                Console.Write("... NOTE: as no dihedral match found in file 'dihedrals.txt' - defaults will be used: ");

                // The fallback takes the residue name (All for amino-acid parents) and returns a
                // string whose first field is 2.
                angleStr = getDefaultRotateDegree(currentName, 2);
                Console.WriteLine(angleStr + "\n");
                return angleStr;
            }
        }

      



        /// <summary> Returns the default dihedral angles for a residue
        /// </summary>
        /// <param name="currentName">abbreviation of the residue whose default dihedral angles are wanted</param>
        /// <param name="numberOfAngles">Number of angles the molecule possesses</param>
        /// <returns>String specifying dihedral angels, comma delimited</returns>
        private static string getDefaultRotateDegree(string currentName, int numberOfAngles)
        {
           
            string angleStr = string.Empty;
            // Length 1 means no PosProcessor has loaded the cache yet, so the file is read
            // directly.
            if (defaultRotateDegreeStr.Length == 1)
            {
                string line = string.Empty;
                string lineFromFile = "empty";
                int count = 0;
                string path = AppDomain.CurrentDomain.BaseDirectory;

                StreamReader reader = new StreamReader(path + "structureFile" + Path.DirectorySeparatorChar + "dihedral_defaults.txt");

                // Looks at no more than five lines; the last of them that contains others supplies
                // the angles.
                while (!reader.EndOfStream && count < 5)
                {
                    lineFromFile = reader.ReadLine();
                    if (lineFromFile.IndexOf("others", StringComparison.InvariantCulture) != -1)
                    {
                        line = lineFromFile;
                    }
                    count++;
                }
                reader.Close();
                // Keeps everything from the first comma and puts 2 in front: others,x,y becomes
                // 2,x,y.
                angleStr = "2" + line.Substring(line.IndexOf(','));
            }

            else
            {   
               
                for (int i = 0; i < defaultRotateDegreeStr.Length; i++)
                {
                   
                    // Matches when the first two characters of the name occur anywhere in a cached
                    // line, and the first such line wins. A name shorter than two characters
                    // throws ArgumentOutOfRangeException.
                    if (defaultRotateDegreeStr[i].IndexOf(currentName.Substring(0, 2), StringComparison.InvariantCulture) != -1) //substring 
                    {
                        
                        // Replaces the line's first two characters with 2: a line XY,a,b becomes
                        // 2,a,b.
                        angleStr = "2" + defaultRotateDegreeStr[i].Substring(2);
                       
                        if (GlobalVar.DEBUG) Console.WriteLine("\n...[PosProcessor.GetDefaultRotateDegree]: angleStr= " + angleStr);
                        return angleStr;
                    }
                }
               // No cached line matched, so the first line of dihedral_defaults.txt is used the
               // same way.
               angleStr = "2" + defaultRotateDegreeStr[0].Substring(2);
            }
            return angleStr;
        }

        /// <summary> Loads the dihedral_defauls.txt (contains the default dihedral angles) into a local variable
        /// (so not continually reading from file)
        /// </summary>
        private void getDefaultRotateDegreeArray()
        {
            // Caches at most the first four lines; with fewer lines in the file, the remaining
            // slots stay null.
            defaultRotateDegreeStr = new string[4];
            string line = "empty";
            int count = 0;
            StreamReader reader = new StreamReader(path + "structureFile" + Path.DirectorySeparatorChar + "dihedral_defaults.txt");

            while (!reader.EndOfStream && count < 4 )
            {
                line = reader.ReadLine();
                    defaultRotateDegreeStr[count++] = line;
            }
            reader.Close();
        }

        #endregion

       
       
        #region write output to files

       
        /// <summary> Writes the valid structure, named nodes, to a .pdb file, with the name filename
        /// </summary>
        /// <param name="nodes"><array of residues that make up the molecule/param>
        /// <param name="filename">name of file to store the PDB representation of the molecule</param>
        /// <param name="append"> whether to append to file or not</param>
        public void writeToFile(Node[] nodes, string filename, bool append=false)
        {

            StreamWriter writeFile;
            // With append, a further REMARK...END block is added after the existing content, so
            // successive calls can place several models in one file; otherwise the file is
            // overwritten.
            if (append) 
            {
                Console.WriteLine("... \tAdding coordinates to  pbd file: " + filename + ".pdb");
                writeFile = new StreamWriter(filename + ".pdb", true); 
            } else {
                Console.WriteLine("... \tWriting pbd file: " + filename + ".pdb");
                writeFile = new StreamWriter(filename + ".pdb");
            }
                if (GlobalVar.DEBUG)  Console.WriteLine("...\t[PosProcessor.writeToFile] Writing pbd file: " + filename + ".pdb");
            // Every block starts with the input description and the current time.
            writeFile.WriteLine("REMARK Structure built by CarbBuilder: " + textInput);
            writeFile.WriteLine("REMARK " + DateTime.Now);

            for (int i = 0; i < nodes.Length; i++)
            {
                Entry[] entries = nodes[i].getEntries();

                for (int j = 0; j < entries.Length; j++)
                {
                    // Each entry's updateXYZ runs immediately before its getLine, in node order
                    // and then in entry order.
                    entries[j].updateXYZ();
                    writeFile.WriteLine(entries[j].getLine());
                }
            }

            writeFile.WriteLine("END");
            writeFile.Close();
        }


        /// <summary>
        /// For every non-root node, asks Connecting.getLinkageAtomNames for the atoms around its
        /// bond and deletes the third name from the child node; both find methods call this after
        /// building.
        /// </summary>
        public void deleteExtraLinkageAtoms(Node[] nodes)
        {
            int parentLink, parentIndex, childLink;
            for (int i = 1; i < nodes.Length; i++)
            {
                parentLink = nodes[i].getParentLink();
                parentIndex = nodes[i].getParentIndex();
                childLink = nodes[parentIndex].getChildLinkWithIndex(i);
                if (GlobalVar.DEBUG) printAnglesDiff(nodes, i, parentLink, parentIndex, childLink);
                string[] atomsToDelete = Connecting.getLinkageAtomNames(nodes[i], parentLink, nodes[parentIndex], childLink);

                if (GlobalVar.DEBUG) Console.WriteLine("\n...[PosProcess.printAnglesDiff]: deleting redundant linkage atom: ");
                nodes[i].deleteAtom(0, atomsToDelete[2]);
            }
        }

        /// <summary>  Writes the valid structure to a .pdb file and a .psf file
        /// </summary>
        /// <param name="nodes"><array of residues that make up the molecule/param>
        /// <param name="filename">name of file to store the PDB representation of the molecule</param>
        /// <param name="noPSF">TRUE= no PSF file is produced, false =  psf file is produced</param>
        public void writePDBandPsf(Node[] nodes, string filename, bool noPSF, bool psfgenFileOutput = false, bool append = false)
        {
            
            // The main PDB honours append. The _prePSFgen copy below is always overwritten and is
            // written only when a PSF is requested.
            writeToFile(nodes, filename, append);

            if (noPSF) return;
             
            //make PSF file
            writeToFile(nodes, filename + "_prePSFgen", false);
            // GeneratePsf works from the same nodes, after their coordinates have been written.
            GeneratePsf psf = new GeneratePsf(nodes);
            psf.writePsf(filename, textInput, psfgenFileOutput);

        }
        #endregion

        #region Testing Methods

        /// <summary>
        /// Debug report of the current phi and psi offsets for one linkage, converted with
        /// Rotation.getDeg.
        /// </summary>
        public void printAnglesDiff(Node[] nodes, int nodeIndex, int parentLinkage, int parentIndex, int childLinkage)
        {
            // difference[2] is never assigned, so the omega printed is Rotation.getDeg of 0.
            double[] difference = new double[3];
            difference[0] = Connecting.getPhiDiff(nodes[nodeIndex], parentLinkage, nodes[parentIndex], childLinkage);
            difference[1] = Connecting.getPsiDiff(nodes[nodeIndex], parentLinkage, nodes[parentIndex], childLinkage);
            

            for (int i = 0; i < 3; i++)
            {
                difference[i] = Rotation.getDeg(difference[i]);
            }

            if (GlobalVar.DEBUG)  Console.WriteLine("Deg: angle for {0} and  {1} = ", nodes[nodeIndex].getName(), nodes[parentIndex].getName());
            // Convert.ToInt32 rounds to the nearest integer with ties to even: 2.5 prints 2 and
            // 3.5 prints 4.
            if (GlobalVar.DEBUG)  Console.WriteLine("Deg: phi = {0}, psi = {1}, and omega = {2}", Convert.ToInt32(difference[0]), Convert.ToInt32(difference[1]), Convert.ToInt32(difference[2]));
            
            if (GlobalVar.DEBUG)   Console.WriteLine("----");
        }

        #endregion
    }
}
