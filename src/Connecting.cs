/*
 * Attaches a child residue to its parent and then sets the twist about the new bond.
 * getLinkageAtomNames turns the residue names and the two linkage numbers into atom names: slots 0
 * to 2 are read from the child node and slots 3 to 5 from the parent. It throws
 * InvalidLinkageException for positions it blocks. bondNodes translates the child so its slot-2
 * atom sits on the parent's slot-3 atom, then bends the child about that shared point. getPhiDiff
 * and getPsiDiff measure the current dihedrals, and rotateToPhiAxis, rotateToPsiAxis and jigglePsi
 * turn whole nodes toward a goal. Every method recomputes the names, so they all agree on the
 * slots; nodes are changed through setEntries and returned.
 */
using System;
namespace CarbApp
{
    class Connecting
    {
        public Connecting()
        {
        }

        /// <summary>
        /// parentLinkage builds the names looked up on the child node, and childLinkage the names
        /// looked up on the parent. Example: parentLinkage 1 and childLinkage 4 give H1, C1, O1,
        /// O4, C4, H4. Index 6 is never assigned and stays empty.
        /// </summary>
        public static String[] getLinkageAtomNames(Node currentNode, Int32 parentLinkage, Node parentNode, Int32 childLinkage) {
            //Creates a string array of atom names linking the parent residue to the child residue

            String[] linkAtom = new String[7] {
                String.Empty,
                String.Empty,
                String.Empty,
                String.Empty,
                String.Empty,
                String.Empty,
                String.Empty
            };

            if (GlobalVar.DEBUG)
            {
                Console.WriteLine("\n...[Connecting.getLinkageAtomNames]: Parent = " + parentNode.getName() + " currentNode  = " + currentNode.getName());
            }
            if (GlobalVar.DEBUG)
            {
                Console.WriteLine("\n...[Connecting.getLinkageAtomNames]: Parent linkage = " + parentLinkage + " child linkage = " + childLinkage);
            }

            //Default linkage atom names
            linkAtom[0] = "H" + parentLinkage;//HN: when parent.N, we get this
            linkAtom[1] = "C" + parentLinkage;//CA
            linkAtom[2] = "O" + parentLinkage;//psi side chain (eg. hydroxyl)
            linkAtom[3] = "O" + childLinkage;//OG: when child.N, we get this //psi phosphate, may be OP2 or OP1, see below
            linkAtom[4] = "C" + childLinkage;//CB
            linkAtom[5] = "H" + childLinkage;//H2B? //psi side chain (eg. hydroxyl)

            String sugarCode = currentNode.getName();

            String parentResidue = parentNode.getName();

            // Only slot 0 changes here, and a parentLinkage of 6 just below overwrites it again
            // with H61.
            if (sugarCode.Equals("aDNeu5Ac") || sugarCode.Equals("aNeu5Ac") || sugarCode.Equals("aDKdo") || sugarCode.Equals("aKdo"))
            {
                if (GlobalVar.DEBUG) {Console.WriteLine("\n...[Connecting.getLinkageAtomNames]:  Neu5Ac identified."); }
                linkAtom[0] = "C1";//HO6 use C1 instead and link anywhere the H bond
            }

            // This chain mostly sets child-side slots. The childLinkage checks further down run
            // afterwards and can overwrite or reject what it chose.
            if (parentLinkage == 6)
            { // deal with phi
                if (GlobalVar.DEBUG) { Console.WriteLine( "\n...[Connecting.getLinkageAtomNames]: for 6-linkage to" + sugarCode +" resetting first phi atom =  "); }
                linkAtom[0] = "H61";
            }
            // For 1-1 linkage
            else if (parentLinkage == 1)
            {
                if (GlobalVar.DEBUG) { Console.WriteLine("\n...[Connecting.getLinkageAtomNames]:  1->1 linkage identified."); }
                if (parentResidue.Equals("Ribol") || parentResidue.Equals("Ribol5P"))
                {
                    if (GlobalVar.DEBUG) { Console.WriteLine("\n...[Connecting.getLinkageAtomNames]:  Ribol identified."); }
                    linkAtom[5] = "H11";//Child side also
                }
            }
            else if (parentLinkage == 77)
            { //deal with psi linkage
                // With parentLinkage 77 the child node's own name picks its three atoms. A name
                // not listed keeps CM and OM, with slot 0 left empty.
                if (GlobalVar.DEBUG) { Console.WriteLine("\n...[Connecting.getLinkageAtomNames]:  Child substituent identified."); }
                linkAtom[0] = String.Empty;
                linkAtom[1] = "CM";
                linkAtom[2] = "OM";
                //different substituents
                if (sugarCode.Equals("NAc") || sugarCode.Equals("NAm"))
                {
                    linkAtom[0] = "CT";
                    linkAtom[1] = "C";
                    linkAtom[2] = "N";
                }
                else if (sugarCode.Equals("N"))
                {
                    linkAtom[0] = String.Empty;
                    linkAtom[1] = "H";
                    linkAtom[2] = "N";
                }
                else if (sugarCode.Equals("Ac"))
                {
                    if (GlobalVar.DEBUG) { Console.WriteLine("\n...[Connecting.getPhiDiff]: for Ac resetting last phi atoms"); }
                    linkAtom[0] = "CM2";
                    linkAtom[1] = "CM";
                    linkAtom[2] = "OM";
                }
                else if (sugarCode.Equals("A"))
                {
                    // Unlike the other names, "A" also fills slots 3 to 5, replacing the names
                    // built from childLinkage unless later childLinkage checks overwrite them.
                    linkAtom[0] = "HO6";//Be careful about linkage, HO6 not defined in substituent
                    linkAtom[1] = "O6";
                    linkAtom[2] = "C6";
                    linkAtom[3] = "C6";
                    linkAtom[4] = "C5";
                    linkAtom[5] = "C4";
                }
                else if (sugarCode.Equals("PEtN"))
                {
                    if (GlobalVar.DEBUG) { Console.WriteLine("\n...[Connecting.getLinkageAtomNames]: Defining atoms for phosphate substituent "); }
                    linkAtom[0] = "OP2";
                    linkAtom[1] = "P1";
                    linkAtom[2] = "OP1";
                }
                else if (sugarCode.Equals("PO4"))
                {
                    if (GlobalVar.DEBUG) { Console.WriteLine("\n...[Connecting.getLinkageAtomNames]: Defining atoms for phosphate substituent "); }
                    linkAtom[0] = "OP2";
                    linkAtom[1] = "P1";
                    linkAtom[2] = "O1";
                }               
            }
            else if (parentLinkage == 79) {
                linkAtom[2] = "OP2";//psi atoms O, OP2, P
                linkAtom[1] = "P1";
                linkAtom[0] = "O1";
                if (GlobalVar.DEBUG) { Console.WriteLine("\n...[Connecting.getLinkageAtomNames]: Defining atoms for phosphate linkage " ); }
                if (childLinkage == 6)
                {
                    if (GlobalVar.DEBUG) { Console.WriteLine("\n...[Connecting.getLinkageAtomNames]: for 6-linkage to" + sugarCode + " resetting last psi atom =  "); }
                    linkAtom[5] = "C5";//HO6 Phosphate links through O and P - first 4 positions O6 and C6
                }
            }

            //deal with children
            if (childLinkage == 77)
            { //child is a substituent, then 77, otherwise some number
                // With childLinkage 77 the parent node's name picks slots 3 to 5, and the NAc
                // checks below are skipped because they sit in the else branch. A name not listed
                // ends with OM in slot 3, CM in slot 4 and OM in slot 5.
                if (GlobalVar.DEBUG) { Console.WriteLine("\n...[Connecting.getLinkageAtomNames]: Parent substituent identified."); }
                linkAtom[5] = String.Empty;
                linkAtom[4] = "CM";
                linkAtom[3] = "OM";

                // deriv name
                sugarCode = parentNode.getName();
                if (sugarCode.Equals("NAc") || sugarCode.Equals("NAm"))
                {
                    linkAtom[5] = "CT";
                    linkAtom[4] = "C";
                    linkAtom[3] = "N";
                }
                else if (sugarCode.Equals("N"))
                {
                    linkAtom[5] = "HN";
                    linkAtom[4] = "H";
                    linkAtom[3] = "N";
                }
                else if (sugarCode.Equals("Ac"))
                {
                    linkAtom[5] = "CM2";
                    linkAtom[4] = "CM";
                    linkAtom[3] = "OM";
                }
                else if (sugarCode.Equals("A"))
                {
                    // For "A" the parent side also takes over slots 0 to 2, replacing whatever the
                    // parentLinkage chain put there.
                    if (GlobalVar.DEBUG) { Console.WriteLine("\n...[Connecting.getLinkageAtomNames]: Defining atoms for A substituent "); }
                    linkAtom[5] = "HO6";//Be careful about linkage, HO6 not defined in substituent
                    linkAtom[4] = "O6";
                    linkAtom[3] = "C6";
                    linkAtom[2] = "C6";
                    linkAtom[1] = "C5";
                    linkAtom[0] = "C4";
                }
                else if (sugarCode.Equals("PEtN"))
                {
                    if (GlobalVar.DEBUG) { Console.WriteLine("\n...[Connecting.getLinkageAtomNames]: Defining atoms for PEtN substituent "); }
                    linkAtom[5] = "OP2";
                    linkAtom[4] = "P1";
                    linkAtom[3] = "OP1";
                }
                else if (sugarCode.Equals("PO4"))
                {
                    if (GlobalVar.DEBUG) { Console.WriteLine("\n...[Connecting.getLinkageAtomNames]: Defining atoms for phosphate substituent "); }
                    linkAtom[5] = "OP2";
                    linkAtom[4] = "P1";
                    linkAtom[3] = "O1";
                }                
                else
                {
                    linkAtom[5] = "OM";
                    linkAtom[4] = "CM";
                }
                
                if (GlobalVar.DEBUG) { Console.WriteLine("\n...[Connecting.getLinkageAtomNames]: FInal linkage atoms are:  " + linkAtom[0] + ", " + linkAtom[1] + ", " + linkAtom[2] + ", " + linkAtom[3] + ", " + linkAtom[4]+ ", " + linkAtom[5]); }

            }               
            // these residues don't have HO2 but CM
            // should only be an issue for 2-linkage, or linkage to the NAc side of an NAc-containing residue
            else if (parentResidue.IndexOf("NAc", StringComparison.InvariantCulture) != -1)//Case of NAc-carrying residue: 
            {
                // The substring tests run in order, so a name containing "3NAc" blocks only
                // position 3 and is never tested for 2. Any NAc name without a 3, 4 or 6 prefix
                // blocks position 2 alone; for example, a name containing "4NAc" with childLinkage
                // 2 passes.
                if (parentResidue.IndexOf("3NAc", StringComparison.InvariantCulture) != -1) //Case of NAc bear residue (3 position) : Allow linkage anywhere but at the position in direct contact with NAc, the one not escape entry positions
                {
                    if (GlobalVar.DEBUG) { Console.WriteLine("\n...[Connecting.getLinkageAtomNames]: NAc at position 3"); }
                    if (childLinkage == 3)
                    {
                        throw new InvalidLinkageException("Cannot link to position 3 in residue " + parentNode.getName() + " - blocked by NAc.");
                    }
                }
                else if (parentResidue.IndexOf("4NAc", StringComparison.InvariantCulture) != -1) //Case of NAc bear residue (4 position) : Allow linkage anywhere but at the position in direct contact with NAc, the one not escape entry positions
                {
                    if (GlobalVar.DEBUG) { Console.WriteLine("\n...[Connecting.getLinkageAtomNames]: NAc at position 4"); }
                    if (childLinkage == 4)
                    {
                        throw new InvalidLinkageException("Cannot link to position 4 in residue " + parentNode.getName() + " - blocked by NAc.");
                    }
                }
                else if (parentResidue.IndexOf("6NAc", StringComparison.InvariantCulture) != -1)//Case of NAc bear residue (6 position) : Allow linkage anywhere but at the position in direct contact with NAc, the one not escape entry positions
                {
                    if (childLinkage == 6)
                    {
                        throw new InvalidLinkageException("Cannot link to position 6 in residue: " + parentNode.getName() + " - blocked by NAc.");
                    }
                }
                else if (childLinkage == 2) //Case of a NAc bear residue (2 position)- throw error 
                {
                    throw new InvalidLinkageException("Cannot link to position 2 in residue " + parentNode.getName() + "- blocked by NAc.");
                }
               
            }

            // No HO6 in residues with 6-deoxy position
            if (childLinkage == 6)
            {
                if (GlobalVar.DEBUG) { Console.WriteLine("\n...[Connecting.getLinkageAtomNames]: for 6-linkage  resetting last phi atom =  "); }
                // This runs for every parent that got this far, including those that passed the
                // NAc checks. Matching is by substring, so any name containing one of these
                // fragments throws before slot 5 is set.
                if (parentResidue.IndexOf("Qui", StringComparison.InvariantCulture) != -1 || parentResidue.IndexOf("Rha", StringComparison.InvariantCulture) != -1 ||
                parentResidue.IndexOf("Fuc", StringComparison.InvariantCulture) != -1 || parentResidue.IndexOf("Alt6d", StringComparison.InvariantCulture) != -1 || parentResidue.IndexOf("Xyl", StringComparison.InvariantCulture) != -1)
                {//6-deoxy sugar (Qui, Rha, Fuc, Alt6d, Xyl)
                    throw new InvalidLinkageException("6-deoxy residue: cannot link to position 6 in residue " + parentNode.getName() + " - 6-deoxy.");
                }
                linkAtom[5] = "C5"; //These always 6-linkages
            }
            else if (childLinkage == 9) {
                if (GlobalVar.DEBUG) { Console.WriteLine("\n...[Connecting.getLinkageAtomNames]: for 9-linkage  aDNeu resetting last psi atom =  "); }
                linkAtom[5] = "H91";
            }
            if (GlobalVar.DEBUG){Console.WriteLine("\n...[Connecting.getLinkageAtomNames]: final linkage atom names are:  " + linkAtom[0] + ","+ linkAtom[1] + "," + linkAtom[2] + "," + linkAtom[3] + "," + linkAtom[4] + "," + linkAtom[5]); }
            return linkAtom;
        }

        /// <summary>
        /// Example: child O1 at (1,2,3) and parent O4 at (4,4,4) give xyzDiff (3,2,1). Adding that
        /// to every child atom makes the two oxygens coincide, and the bend is then set about that
        /// point. An InvalidLinkageException from the name lookup propagates before any coordinate
        /// changes.
        /// </summary>
        public static Node bondNodes(Node currentNode, Int32 parentLinkage, Node parentNode, Int32 childLinkage) {
            if(GlobalVar.DEBUG){Console.WriteLine("\n...[Connecting.bondNodes]:parent=" + parentNode.getName() + ", child =" + currentNode.getName());}
            if (GlobalVar.DEBUG) { Console.WriteLine("\n...[Connecting.bondNodes]: bond atoms ="); }

            //Method to predict position of next bond in tree
            String[] linkageAtom = getLinkageAtomNames(currentNode, parentLinkage, parentNode, childLinkage);
            Double[] xyzChild = currentNode.getAtomPosition(linkageAtom[2],0);
            Double[] xyzParent = parentNode.getAtomPosition(linkageAtom[3], 0);
            // getDiff returns parent minus child, so adding it to the child moves the child onto
            // the parent.
            Double[] xyzDiff = getDiff(xyzChild, xyzParent);

            //reset the coordinates of the residue
            currentNode = reset(xyzDiff, currentNode);
            if (GlobalVar.DEBUG){Console.WriteLine("\n...[Connecting.bondNodes]: xyzDiff " + xyzDiff[0] + " " + xyzDiff[1] + " " + xyzDiff[2] );}

            //reset the angle between bending bonds
            currentNode = resetBendingAngle(currentNode, parentLinkage, parentNode, childLinkage);
            return currentNode;
        }

        /// <summary>
        /// Adds the same offset to every entry, a pure translation, so distances and angles inside
        /// the residue stay as they were.
        /// </summary>
        private static Node reset(Double[] xyzDiff, Node currentNode)
        {
            //This function resets the position of axis atom of the given node
            Entry[] entries = currentNode.getEntries();
            for (Int32 i = 0; i < entries.Length; i++)
            {
                Double[] pos = entries[i].getXYZpos();
                //plus the difference
                pos = plusDiff(pos, xyzDiff);
                //setting the new position
                entries[i].setXYZpos(pos);
            }

            //setting the new axis atoms to the node
            currentNode.setEntries(entries);
            return currentNode;
        }

        /// <summary>
        /// Each component is parent minus child, in a new array.
        /// </summary>
        private static Double[] getDiff(Double[] xyzChild, Double[] xyzParent)
        {
            //This function claculates the position difference
            Double[] diff = new Double[3];
            for (Int32 i = 0; i < 3; i++)
            {
                diff[i] = xyzParent[i] - xyzChild[i];
            }
            return diff;
        }

        /// <summary>
        /// Returns a new array holding the component-wise sum; neither input is changed.
        /// </summary>
        private static Double[] plusDiff(Double[] xyzChild, Double[] xyzDiff)
        {
            //This function claculates the position difference
            Double[] done = new Double[3];
            for (Int32 i = 0; i < 3; i++)
            {
                done[i] = xyzChild[i] + xyzDiff[i];
            }
            return done;
        }
            
        /// <summary>
        /// Rotates the whole child about an axis through childO, perpendicular to the parentC,
        /// childO, childC plane. The exterior angle reaches the target (default 68.5 degrees), so
        /// the interior angle at childO becomes 180 minus the target. Example: interior 120 degrees
        /// is exterior 60 degrees (1.047 rad); minus 1.196 rad gives about -0.148 rad, and the
        /// interior ends at 111.5 degrees.
        /// </summary>
        private static Node resetBendingAngle(Node currentNode, Int32 parentLinkage, Node parentNode, Int32 childLinkage) {
            //This function resets the angle between the bending bonds
            Double bendingAngle = 68.5;

            //checking debug status
            if (GlobalVar.DEBUG)
            {
                Console.WriteLine("\n...[Connecting.resetBendingAngle]: parent=" + parentNode.getName() + " child=" + currentNode.getName());
            }

            //Getting two atoms from parent and two atoms from child that will be used to reset the angle
            if (GlobalVar.DEBUG){Console.WriteLine("\n...[Connecting.resetBendingAngle]: default atoms (childC, childO, parentC) = ");}
            String[] linkageAtom = getLinkageAtomNames(currentNode, parentLinkage, parentNode, childLinkage);

            // The angle is formed by the parent's slot-4 atom and the child's slot-2 and slot-1
            // atoms. After bondNodes, the child's slot-2 atom occupies the parent's slot-3
            // position, so the angle is measured at the shared point.
            Double[] parentC = parentNode.getAtomPosition(linkageAtom[4],0);
            Double[] childO = currentNode.getAtomPosition(linkageAtom[2],0);
            Double[] childC = currentNode.getAtomPosition(linkageAtom[1],0);

            //if unusual atoms, then modify threshold angle
            if (currentNode.getName().Equals("NAc") || currentNode.getName().Equals("NAm"))
            {
                bendingAngle = 50;
            }
            else if (currentNode.getName().Equals("N"))
            {
                bendingAngle = 60;
            }
            else if (currentNode.getName().Equals("Ac"))
            {
                bendingAngle = 50;
            }

            else if (currentNode.getName().Equals("A"))
            {
                bendingAngle = 50;
            }

            else if (currentNode.getName().IndexOf("ribitol", StringComparison.InvariantCulture) != -1 && parentLinkage != 79)
            {
                if(childLinkage != 1 || childLinkage != 5)
                bendingAngle = 10;
            }
            else if (parentNode.getName().IndexOf("ribitol", StringComparison.InvariantCulture) != -1 && childLinkage != 79)
            {
                if (childLinkage != 1 || childLinkage != 5)
                    bendingAngle = 10;
            }

            // Only the first matching name branch above changes the target; substituent names are
            // matched exactly and ribitol by substring.
            if (GlobalVar.DEBUG) {Console.WriteLine("\n...[Connecting.resetBendingAngle]: setting bending angle to " + bendingAngle); }
            if (GlobalVar.DEBUG) {Console.WriteLine("\n...[Connecting.resetBendingAngle]: childC " + childC[0] + childC[1] + childC[2] + " childO " + childO[0]  + " "  + childO[1]+ " " + childO[2]  +" parentC "  + parentC[0]+ " "+ parentC[1] + " " + parentC[2] ); }

            //getting angle between atoms
            Double angleRad = Rotation.getAngleBetweenVector(parentC, childO, childC);

            if (angleRad == 0 )
            {
                angleRad = 0.2;
            }

            //deciding how much should be rotated
            Double rotateAngle = angleRad - Rotation.getRad(bendingAngle);

            //obtaining the normal and rotating the angle toward it
            Double[] normal = Rotation.getNormal(parentC, childO, childC);
            // rotateAngle is the current exterior angle minus the target. Because
            // getNewPointFromNormal turns against the normal, a positive value narrows the
            // exterior angle, closing it onto the target. The normal's direction depends on the
            // order parentC, childO, childC, so that order fixes the sense of rotation.
            Entry[] entries = currentNode.getEntries();
            // Every entry is rotated, including childO, which lies on the axis and therefore stays
            // put.
            for (Int32 i = 0; i < entries.Length; i++)
            {
                Double[] pos = entries[i].getXYZpos();
                Double[] newpos = Rotation.getNewPointFromNormal(childO, normal, rotateAngle, pos);
                entries[i].setXYZpos(newpos);
            }
            currentNode.setEntries(entries);
            return currentNode;
        }

        /// <summary>
        /// Phi is measured over child slots 0 and 1 and parent slots 3 and 4, for example H1, C1,
        /// O4, C4 for a 1 to 4 linkage. It is returned in radians between -pi and pi.
        /// </summary>
        public static Double getPhiDiff(Node currentNode, Int32 parentLinkage, Node parentNode, Int32 childLinkage) {
            if (GlobalVar.DEBUG)
            {
                Console.WriteLine("\n...[Connecting.getPhiDiff]: four default phi atoms for  " + currentNode.getName() + " linkage= "+ parentLinkage +" and parent " + parentNode.getName() + " linkage= " +childLinkage);
            }
            String[] linkageAtom = getLinkageAtomNames(currentNode, parentLinkage, parentNode,childLinkage);
            Double[] childOm = currentNode.getAtomPosition(linkageAtom[0],0);
            Double[] childC = currentNode.getAtomPosition(linkageAtom[1],0);
            Double[] parentO = parentNode.getAtomPosition(linkageAtom[3],0);
            Double[] parentC = parentNode.getAtomPosition(linkageAtom[4],0);

            if (GlobalVar.DEBUG) { Console.WriteLine("\n...[Connecting.getPhiDiff]: parent O =" + parentO[0] + "," + parentO[1] + "," + parentO[2]); }

            if (parentLinkage == 77)
            { //custom linkages to substituent
                if (GlobalVar.DEBUG){Console.WriteLine("\n...[Connecting.getPhiDiff]: phosphate linkage (77), reseting  psi oxygen to ");}
                parentO = parentNode.getAtomPosition(linkageAtom[3], 0);
            }

            // An x coordinate of -10000 is treated as a missing atom, so the linkage is rejected
            // instead of yielding an angle from absent atoms. The non-short-circuit | still gives
            // the same result as ||.
            if (childOm[0] == -10000 | childC[0] == -10000| parentO[0] == -10000 | parentC[0] == -10000) {
               if(GlobalVar.DEBUG){Console.WriteLine("\n...[Connecting.getPhiDiff]: " + parentO[0] + "," + parentO[1] + "," + parentO[2]);}
                throw new InvalidLinkageException("Cannot link to substituted position - linkage atoms not found.");
            }

            return getDihedralAngleDiff(childOm, childC, parentO, parentC);
        }

        /// <summary>
        /// The phi axis joins the child's slot-1 atom and the parent's slot-3 atom. phiRad is the
        /// current dihedral in radians and phiGoal the target in degrees.
        /// </summary>
        public static Node rotateToPhiAxis(Node currentNode, Int32 parentLinkage, Node parentNode, Int32 childLinkage, Double phiRad, Double phiGoal) {
            String[] linkageAtom = getLinkageAtomNames(currentNode, parentLinkage, parentNode, childLinkage);
            if (GlobalVar.DEBUG) {Console.WriteLine("\n...[Connecting.rotateToPhiAxis]: two default phi atoms for  " + currentNode.getName() + " linkage= " + parentLinkage + " and parent " + parentNode.getName() + " linkage= " + childLinkage); }

            Double[] pt = currentNode.getAtomPosition(linkageAtom[1],0);
            Double[] pt2 = parentNode.getAtomPosition(linkageAtom[3],0);

            //if children is substituent, rotate parent node instead 
            Boolean childIsSubstituent = false;
            if (childLinkage == 77)
                childIsSubstituent = true;
            // When childLinkage is 77, the parent node is turned instead and the axis ends are
            // swapped. Turning the other side about the reversed axis produces the same change in
            // the relative twist.
            if (childIsSubstituent) { 
                if (GlobalVar.DEBUG) {Console.WriteLine("\n...[Connecting.rotateToPhi]: rotating phi angle for derivative = " + parentNode.getName() + " to " + phiGoal); }
                return rotateNodeAboutVector(parentNode, pt2, pt, phiRad, phiGoal);
            }

            return rotateNodeAboutVector(currentNode, pt, pt2, phiRad, phiGoal);
        }

        /// <summary>
        /// Psi uses child slot 1 and parent slots 3 to 5, for example C1, O4, C4, H4 for a 1 to 4
        /// linkage, and is returned in radians.
        /// </summary>
        public static Double getPsiDiff(Node currentNode, Int32 parentLinkage, Node parentNode, Int32 childLinkage)
        {
            String[] linkageAtom = getLinkageAtomNames(currentNode, parentLinkage, parentNode, childLinkage);
            if (GlobalVar.DEBUG){Console.WriteLine("\n...[Connecting.getPsiDiff]: four psi atoms =  " + linkageAtom[1] + "," + linkageAtom[3] + "," + linkageAtom[4] + "," + linkageAtom[5] + ",");}

            Double[] pt = currentNode.getAtomPosition(linkageAtom[1], 0);
            Double[] pt2 = parentNode.getAtomPosition(linkageAtom[3], 0);
            Double[] pt3 = parentNode.getAtomPosition(linkageAtom[4], 0);
            Double[] pt4 = parentNode.getAtomPosition(linkageAtom[5], 0);

            Double psiAngleDiff = getDihedralAngleDiff(pt, pt2, pt3, pt4);

            return psiAngleDiff;
        }

        //NOTE  - works OK now with H = 60, rotating because C is longer
        //setting psi Node for psiGoal dihedral
        public static Node rotateToPsiAxis(Node currentNode, Int32 parentLinkage, Node parentNode, Int32 childLinkage, Double psiRad, Double psiGoal) {
            // The psi axis is the parent's slot-3 to slot-4 bond, for example O4 to C4. Turning
            // the child about it leaves the parent where it is, because both axis atoms belong to
            // the parent.
            String[] linkageAtom = getLinkageAtomNames(currentNode, parentLinkage, parentNode, childLinkage);
            if (GlobalVar.DEBUG) {Console.WriteLine("\n...[Connecting.rotateToPsi]: two default psi atoms  are =  "); }
                        
            Double[] pt = parentNode.getAtomPosition(linkageAtom[3],0);
            Double[] pt2 = parentNode.getAtomPosition(linkageAtom[4],0);

            //if children is substituent, rotate parent node instead 
            Boolean childIsSubstituent = false;
            if (childLinkage == 77)
                childIsSubstituent = true;

            if (childIsSubstituent){
                if(GlobalVar.DEBUG) {Console.WriteLine("\n...[Connecting.rotateToPsi]: rotating derivative"); }

                // For NAc or NAm, after the node turns, HN alone is rotated about pt within the
                // HN, pt, pt2 plane. The rotation is the difference between its current bending
                // angle and 60 degrees.
                if (parentNode.getName().Equals("NAc") || parentNode.getName().Equals("NAm"))
                {
                    parentNode = rotateNodeAboutVector(parentNode, pt2, pt, psiRad, psiGoal);
                    //Obtain HN here and reset angle again to fix axial conformation
                    Double[] hn = parentNode.getAtomPosition("HN", 0);
                    //int-h-c = 60
                    Double angleRad = Rotation.getAngleBetweenVector(hn, pt, pt2);
                    Double rotateAngle = angleRad - Rotation.getRad(60);

                    //obtaining the normal and rotating the angle toward it
                    Double[] normal = Rotation.getNormal(hn, pt, pt2);
                    Double[] newpos = Rotation.getNewPointFromNormal(pt, normal, rotateAngle, hn);
                    parentNode.setAtomPosition("HN", 0, newpos);
                    return parentNode;
                }
                //NOT AN AMINOSUGAR
                return rotateNodeAboutVector(parentNode, pt2, pt, psiRad, psiGoal);
            }
            return rotateNodeAboutVector(currentNode, pt, pt2, psiRad, psiGoal);
        }

        /// <summary>
        /// Passing 0 as the current angle makes rotateNodeAboutVector turn by psiJiggle degrees
        /// from wherever the node now is, rather than to an absolute value. The axes and the
        /// NAc/NAm HN step match rotateToPsiAxis.
        /// </summary>
        public static Node jigglePsi(Node currentNode, Int32 parentLinkage, Node parentNode, Int32 childLinkage, Double psiJiggle)
        {
            String[] linkageAtom = getLinkageAtomNames(currentNode, parentLinkage, parentNode, childLinkage);
            if (GlobalVar.DEBUG) { Console.WriteLine("\n...[Connecting.jigglePsi]: two default psi atoms  are =  "); }

            Double[] pt = parentNode.getAtomPosition(linkageAtom[3],0);
            Double[] pt2 = parentNode.getAtomPosition(linkageAtom[4],0);

            //if children is substituent, rotate parent node instead 
            Boolean childIsSubstituent = false;
            if (childLinkage == 77)
                childIsSubstituent = true;

            if (childIsSubstituent){
                if (GlobalVar.DEBUG) { Console.WriteLine("\n...[Connecting.jigglePsi]: jiggling derivative"); }

                if (parentNode.getName().Equals("NAc") || parentNode.getName().Equals("NAm"))
                {
                    //If jiggling for Node get HN here and fix too
                    parentNode = rotateNodeAboutVector(parentNode, pt2, pt, 0, psiJiggle);
                    //Obtain HN here and reset angle again to fix axial conformation
                    Double[] hn = parentNode.getAtomPosition("HN", 0);
                    Double angleRad = Rotation.getAngleBetweenVector(hn, pt, pt2);
                    Double rotateAngle = angleRad - Rotation.getRad(60);

                    //obtaining the normal and rotating the angle toward it
                    Double[] normal = Rotation.getNormal(hn, pt, pt2);
                    Double[] newpos = Rotation.getNewPointFromNormal(pt, normal, rotateAngle, hn);
                    parentNode.setAtomPosition("HN", 0, newpos);
                    return parentNode;
                }
                return rotateNodeAboutVector(parentNode, pt2, pt, 0, psiJiggle);
            }
            return rotateNodeAboutVector(currentNode, pt, pt2, 0, psiJiggle);
        }

        /// <summary>
        /// Takes the angle, in [0, pi], between the normals of the planes (pta, ptb, ptc) and (ptb,
        /// ptc, ptd). It then signs that angle by the dot product of the second normal with ptb -
        /// pta, giving radians in [-pi, pi].
        /// </summary>
        public static Double getDihedralAngleDiff(Double[] pta, Double[] ptb, Double[] ptc, Double[] ptd)
        {
            //This function calculate the phi angle of the given node in rad.
            Double theta;
            Double[] normal1 = Rotation.getNormal(pta,ptb,ptc);
            Double[] normal2 = Rotation.getNormal(ptb, ptc, ptd);
            theta = Rotation.getAngleBetweenNormal(normal1, normal2);
            theta = Rotation.getSigned(theta, normal2, pta, ptb);
            return theta;
        }

        /// <summary>
        /// The turn is the goal in degrees, converted to radians, minus the current angle in
        /// radians, so the dihedral lands on the goal. Example: a current -0.5 rad and a goal of 60
        /// degrees rotate by 1.047 + 0.5 = 1.547 rad. The axis direction is pta - ptb, as in
        /// Rotation.getNewPoint.
        /// </summary>
        public static Node rotateNodeAboutVector(Node currentNode, Double[] pta, Double[] ptb, Double psiRadCurrent, Double psiGoal){
            //This function rotates the node toward the axis given
            Double psiRad = Rotation.getRad(psiGoal);
    
            psiRad -= psiRadCurrent;
            if(GlobalVar.DEBUG){Console.WriteLine("\n...[Connecting.rotateNodeAboutVector]: rotating dihedral " + Rotation.getDeg(psiRadCurrent) + " by  "+ Rotation.getDeg(psiRad) + " degrees to get " + psiGoal);}
            // An exact zero leaves the entries untouched.
            if (psiRad != 0)
            {
                Entry[] entries = currentNode.getEntries();
                for (Int32 i = 0; i < entries.Length; i++)
                {

                    // The array returned by getXYZpos is shifted in place by getNewPoint, and the
                    // rotated copy then replaces the entry's position.
                    Double[] pos = Rotation.getNewPoint(pta, ptb, psiRad, entries[i].getXYZpos());
                    entries[i].setXYZpos(pos);
                }
                currentNode.setEntries(entries);
            }

            return currentNode;
        }

    }//end class
}//end package
