/*
 * Holds one residue: its name, its parent slot and link position, up to five child slots with
 * their positions, a branch level, its atom entries, and a comma-separated list of candidate
 * dihedral values with a cursor into it. Because Node is a struct, assigning it copies the fields,
 * but the array fields still point at the same arrays until a method replaces them; the copy
 * constructor clones them instead. Atom lookups build a name from an atom prefix and a position
 * number and search the entries for an exact match. Rotation methods step through the dihedral
 * list one entry per call and throw when it runs out unless asked to restart.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CarbApp
{
    /// Node data type: contains all information of a residue like the name, their entries in PDB format, their index in the general list, their parent and children. 
    /// The parent and children linkages as well as the possible dihedral angles are stored in the node too
    struct Node
    {
        /// VARIABLES -- data members of a single node
        private string name;
        /// <summary>
        /// Index of the parent in the loader's node array; -1 for the reducing residue or when no
        /// parent is set.
        /// </summary>
        private int parent;
        private int parentLink;//the link to parent, different from the child link!
        // children is an array of max size
        // 5,  and the number of filled elements of the array is counted.
        // this matters when we set children i.e., setChild(setchild function)
        private int[] children;
        /// <summary>
        /// Link positions parallel to children. The array starts as zeros, and deleteChildWithIndex
        /// sets a removed child's position back to zero.
        /// </summary>
        private int[] childrenLink;
        /// <summary>
        /// Stays -1 until setLevel is called; the loader uses it to choose a parent when brackets
        /// change depth.
        /// </summary>
        private int level;
        // Entry object array, to construct node
        private Entry[] entries;
        /// <summary>
        /// Comma-separated list: token 0 gives the kind ("1" for single values, "3" for triples,
        /// anything else for pairs), and tokens 1 to rotationLength hold the candidates.
        /// </summary>
        private string rotationDegreeStr;
        /// <summary>
        /// Set to 1 by setRotationDegreeStr; increaseRotationPairNumber can raise it to at most
        /// rotationLength + 1.
        /// </summary>
        private int rotationPairNumber;
        private int rotationLength;
        /// <summary>
        /// 1-based index of the next candidate that getNextRotationDegree will read.
        /// </summary>
        private int rotationCounter;

        /// CONSTRUCTORS
        public Node(string nodeName)
        {
            name = nodeName;
            parent = -1;
            parentLink = -1;
            children = new int[] { -1, -1, -1, -1, -1 };
            childrenLink = new int[5];
            level = -1;
            // A one-slot array, so extendEntries appends after this slot unless setEntries has
            // replaced the array first.
            entries = new Entry[1];
            rotationDegreeStr = string.Empty;
            rotationPairNumber = 0;
            rotationLength = 0;
            rotationCounter = 1;
        }

        /// <summary>
        /// Clones the three arrays so the copy's child lists and entry list can change without
        /// touching the source; Clone is shallow and copies the array elements as they are.
        /// </summary>
        public Node(Node otherNode)
        {
            name = otherNode.name;
            parent = otherNode.parent;
            parentLink = otherNode.parentLink;
            children = (int[])otherNode.children.Clone();
            childrenLink = (int[])otherNode.childrenLink.Clone();
            level = otherNode.level;
            entries = (Entry[])otherNode.entries.Clone();
            rotationDegreeStr = otherNode.rotationDegreeStr;
            rotationPairNumber = otherNode.rotationPairNumber;
            rotationLength = otherNode.rotationLength;
            rotationCounter = otherNode.rotationCounter;
        }
        /// GETTERS && SETTERS
        public void setName(string nodeName)
        {
            name = nodeName;
        }

        public string getName()
        {
            return name;
        }

        public void setParent(int parentIndex, int parentLinkage)
        {
            parent = parentIndex;
            parentLink = parentLinkage;
            if (GlobalVar.DEBUG)
                Console.WriteLine("...[node.setParent] parent  for " + name + " set to " + parentLink);
        }

        /// Does an arugment check to see if its from the parents linage or its some 
        /// children's linkage
        public bool checkParentLinkageExist(int linkage)
        {
            // Returns true when the position equals the parent link or any of the five child link
            // values, including slots that hold no child, and prints an error line on a match.
            if (parentLink == linkage)
            {
                if (GlobalVar.DEBUG)
                    Console.WriteLine("...[node.chekParentLinkageExist] parent set to " + parentLink);
                Console.WriteLine("Error: Parent linkage {0} exists for node {1}",linkage,name);
                return true;
            }

            for (int i = 0; i < 5; i++)
            {
                if(GlobalVar.DEBUG)
                    Console.WriteLine("linkage = {0}, compared with {1}",linkage,childrenLink[i]);
                if (childrenLink[i] == linkage)
                {
                    if (GlobalVar.DEBUG)
                        Console.WriteLine("...[node.chekParentLinkageExist] childLink[i]= " + childrenLink[i]);
                    Console.WriteLine("Error: Parent linkage {0} exists for node {1}",linkage,name);
                    return true;
                }
            }
            return false;
        }
        /// returns the index of the parent node
        public int getParentIndex()
        {
            return parent;
        }
        /// geter for parentLinkage
        public int getParentLink()
        {
            return parentLink;
        }

        /// setter for child bond in node
        public bool setChild(int childIndex, int childLinkage)
        {
            //This is used to set the linkages of the children:
            int i = 0;
            // Takes the first empty (-1) slot and returns false when all five are used. A child
            // index of 0 is stored like any other, though resetRepeatChildren and toString treat 0
            // specially.
            while (i < 5 && children[i] != -1)
                i++;
            if (i < 5 && children[i] == -1)
            {
                children[i] = childIndex;
                childrenLink[i] = childLinkage;
                if (GlobalVar.DEBUG)
                    Console.WriteLine("...[node.setChild] childLink for " + name + " set to  " + childrenLink[i]);
                return true;
            }
            return false;
        }

        /// A node may be a child or a parent and they both have there own set of linkages known as the 'parent link'
        /// returns the childeren
        public int[] getChildren()
        {
            return children;
        }
        /// accessor for childeren's linkages
        public int[] getChildrenLink()
        {
            return childrenLink;
        }
        //finds the children at teh cocrect index
        public int getChild(int pos)
        {
            return children[pos];
        }
        /// give the childs linkage with the coorect index
        public int getChildLinkWithIndex(int childIndex)
        {
            // Scans all five slots, so with duplicate indices the last match wins; returns -1 when
            // the index is absent.
            int linkIndex = -1;
            for (int i = 0; i < 5; i++)
            {
                if (children[i] == childIndex)
                {
                    linkIndex = childrenLink[i];
                }
            }
            return linkIndex;
        }

        /// Resets children after a (2+)- repeat unit structure, i.e.  (ALL)- >6)-alpha-D-Glcp-(1->6)-alpha-D-Glcp-(1->
        /// "resetRepeatChildren" function shifts the child indices of a node by the repeat size
        public void resetRepeatChildren(int size)
        {
            // Builds a new children array instead of editing in place, so after a struct copy the
            // source keeps its original indices. Example with size 3: {2, 0, -1, -1, -1} becomes
            // {5, 0, -1, -1, -1}.
            int[] temp = children;
            children = new int[5];
            for (int i = 0; i < 5; i++)
            {
                children[i] = -1;
                if (temp[i] != -1)
                {
                    if (temp[i] == 0)
                    {
                        children[i] = temp[i];
                    }
                    else
                    {
                        children[i] = temp[i] + size;
                    }
                }
            }
        }
        /// checks if teh child and its linkage has already been set,throw up a error if it has been
        public bool checkChildLinkageExist(int linkage)
        {
            // Throws on any clash with the parent link or a child link value (zeros in unused
            // slots count) and otherwise returns false; it never returns true.
            if (parentLink == linkage)
            {
                throw new System.InputFormatException("Cannot connect more than once to the same linkage position in residue " + name + "!");
            }
            for (int i = 0; i < 5; i++)
            {
                if (childrenLink[i] == linkage)
                {
                    throw new System.InputFormatException("Cannot connect more than once to the same linkage position in residue " + name + "!");
                }
            }
            return false;
        }

        /// delets the child at the specified index
        public void deleteChildWithIndex(int childIndex)
        {
            for (int i = 0; i < 5; i++)
            {
                if (children[i] == childIndex)
                {
                    children[i] = -1;
                    childrenLink[i] = 0;
                }
            }
        }
        /// deletes all the child node connections
        public void deleteAllChildren()
        {
            // Replaces the array, which detaches it from any struct copy that shared the old one.
            children = new int[5];
            for (int i = 0; i < 5; i++)
            {
                children[i] = -1;
            }
        }
        #region "Level functions"
        /// set and level adjusting functions
        /// nodeLevel is how deep this level is in terms of the tree structure
        public void setLevel(int nodeLevel)
        {
            level = nodeLevel;
        }
        public int getLevel()
        {
            return level;
        }
        public void increaseLevel(int amount)
        {
            level += amount;
        }
        public void decreaseLevel(int amount)
        {
            level -= amount;
        }
        #endregion

        /// ENTRIES FUNCTIONS
        /// sets the node entries in copied format
        public void setEntries(Entry[] nodeEntries)
        {
            // Copies the elements into a new array, so later resizing or deletions here do not
            // alter the caller's array.
            entries = new Entry[nodeEntries.Length];
            for (int i = 0; i < nodeEntries.Length; i++)
                entries[i] = nodeEntries[i];
        }
        public Entry[] getEntries()
        {
            return entries;
        }
        /// can't grow an array past its bounds so we must "resize" the array
        /// and copy the new entries into it
        public void extendEntries(Entry[] tempEntries)
        {
            // Array.Resize allocates a larger array and copies the old elements; the new ones are
            // written from oldArrayLength onward.
            int newSize;
            int oldArrayLength = entries.Length;
            newSize = oldArrayLength + tempEntries.Length;
            Array.Resize<Entry>(ref entries, newSize);
            for (int x = oldArrayLength; x < newSize; x++)
            {
                entries[x] = tempEntries[x - oldArrayLength];
            }
        }

        /// trying to remove atoms, throws an error if atom cannot be found
        public void deleteAtom(int linkage, string atomName)
        {

            bool foundMatch = false;
            // Builds the target name by appending the position, so ("O", 4) gives "O4". Position
            // 77 gives the prefix plus "M", 79 gives "OP2" or "HP2", and 0 gives the bare prefix.
            string fullAtomName = atomName + linkage;
            if (linkage == 77)
                fullAtomName = atomName + "M";
            else if (linkage == 79 && atomName.Equals("O"))
                fullAtomName = atomName + "P2";
            else if (linkage == 79 && atomName.Equals("H"))
                fullAtomName = atomName + "P2";
            else if (linkage == 0)
                fullAtomName = atomName;

            //the exception of O6/H6, H6 is not defined in the getterminal.txt file as in the 
            //.pdb file.Thus we change the name of the atom that will be deleted, so this is handled when alignAllChilds()
            //is called.

            if (GlobalVar.DEBUG)
                Console.WriteLine("...[Node.deleteAtom] Attempting to delete " + fullAtomName + " in node " + this.getName());
            for (int i = 0; i < entries.Length; i++)
            {
                string temp = entries[i].getAtomName();
                if (temp != null)
                {
                    if (temp.Equals(fullAtomName))
                    {
                        if (GlobalVar.DEBUG)
                            Console.WriteLine("...[Node.deleteAtom]deleted " + fullAtomName + " in node " + this.getName());
                        deleteEntryIndex(i);
                        foundMatch = true;
                        break;
                    }
                }
            }

            // When O6 is missing, a recursive call deletes H16 instead (the name getAtomPosition
            // also tries for O6), and that call throws in turn if H16 is also absent.
            if (!foundMatch && fullAtomName.Equals("O6"))
            {
                deleteAtom(0, "H16");
            }
            else if (!foundMatch)
                throw new System.NoSuchAtomException("[Node.deleteAtom] Could not find atom name " + fullAtomName + 
                                                     " to delete in node " + this.getName() + "\n Are you trying to link to " +
                                                     "a position blocked by a substituent?");
        }
        /// This has to do when a atoms have to be re-modified 
        /// ie: when some of the linkages are altered in the tranformer class
        public void resetAtomName(string oldName, string newName)
        {
            for (int i = 0; i < entries.Length; i++)
            {
                string temp = entries[i].getAtomName();
                if (temp != null)
                {
                    if (temp.Equals(oldName))
                    {
                        entries[i].setAtomName(newName);
                    }
                }
            }
        }
        /// simple list conversions to remove the entry at the given index
        private void deleteEntryIndex(int index)
        {
            // The charge of the deleted atom goes to the nearest atom left in the residue, the one
            // it was bonded to, so that the residue keeps its total charge. The array is copied
            // first: -all keeps copies of this node that share it.
            int nearest = -1;
            double nearestDistance = double.MaxValue;
            for (int j = 0; j < entries.Length; j++)
            {
                double d = entries[j].distanceTo(entries[index]);
                if (j != index && entries[j].getAtomName() != null && d < nearestDistance)
                {
                    nearest = j;
                    nearestDistance = d;
                }
            }
            entries = (Entry[])entries.Clone();
            if (nearest != -1) entries[nearest].addCharge(entries[index].getCharge());
            // List.Remove drops the first element that Equals entries[index], and the list is then
            // copied back into a new array.
            List<Entry> list = entries.ToList();
            Entry temp = entries[index];
            list.Remove(temp);
            entries = list.ToArray();
        }

        /// Getter for atom position in 3D space
        public double[] getAtomPosition(string atom, int atomNumber)
        {
            // An empty atom name throws before any lookup is made.
            if (atom.Equals(string.Empty))
            {
                throw new System.EmptyAtomNameException("Atom name is empty");
            }
            //the exceptions: hydrogen
            string fullAtomName = atom + atomNumber;
            // Uses the same naming as deleteAtom, plus 78 with "O" giving "OM2"; the first entry
            // with that name is returned.
            if (atomNumber == 77)
                fullAtomName = atom + "M";
            else if (atomNumber == 79 && atom.Equals("O"))
                fullAtomName = atom + "P2";
            else if (atomNumber == 79 && atom.Equals("H"))
                fullAtomName = atom + "P2";
            else if (atomNumber == 78 && atom.Equals("O"))
                fullAtomName = atom + "M2";
            else if (atomNumber == 0)
                fullAtomName = atom;

            double[] position = { -10000, -10000, -10000 };
            for (int i = 0; i < entries.Length; i++)
            {
                string temp = entries[i].getAtomName();
                if (temp != null)
                {
                    if (temp.Equals(fullAtomName))
                    {
                        position = entries[i].getXYZpos();
                        if (GlobalVar.DEBUG)
                            Console.WriteLine("...[Node.getAtomPosition] in node " + this.getName() + "  found atom " + fullAtomName);
                        return position;
                    }
                }
            }

            //if we got here, means that we could not find the atom we wanted...try differnt atom name.
            //some parts of algorithms use aforementioned atom naming convention, others don't
            string secondTry = fullAtomName;
            // If the direct name is absent, a second name is tried for certain residues: O6 maps
            // to H16 for names containing Col, Par or Rha, and O5 maps to H15 for Xyl, Rib, Lyx or
            // Ara. A hit renames that entry to the requested name, so later lookups and deletions
            // find it directly.
            if (fullAtomName.Equals("O6"))//for alditols
            {
                if (name.IndexOf("Col", System.StringComparison.InvariantCulture) != -1 || name.IndexOf("Par", System.StringComparison.InvariantCulture) != -1 || name.IndexOf("Rha", System.StringComparison.InvariantCulture) != -1)
                    secondTry = "H16";
            }
            if (fullAtomName.Equals("O5")) //for alditols
            {
                if (name.IndexOf("Xyl", System.StringComparison.InvariantCulture) != -1 || name.IndexOf("Rib", System.StringComparison.InvariantCulture) != -1 || name.IndexOf("Lyx", System.StringComparison.InvariantCulture) != -1 || name.IndexOf("Ara", System.StringComparison.InvariantCulture) != -1)
                    secondTry = "H15";
            }
            for (int i = 0; i < entries.Length; i++)
            {
                string temp = entries[i].getAtomName();
                if (temp != null)
                {
                    if (temp.Equals(secondTry))
                    {
                        position = entries[i].getXYZpos();
                        entries[i].setAtomName(fullAtomName);//change back to O6
                        if (GlobalVar.DEBUG)
                            Console.WriteLine("...[Node.getAtomPosition] in node " + this.getName() + "  found on second attempt atom " + fullAtomName);
                        return position;
                    }
                }
            }
            // Reached when neither name matches any entry.
            throw new System.NoSuchAtomException("In residue " + this.getName() + " did NOT find  " + fullAtomName);
        }

        /// setter for atom position in 3D space
        /// atomNumber says which atom we're searching for, then sets it to the position 
        /// specified
        public void setAtomPosition(string atom, int atomNumber, double[] xyzPosition)
        {
            // Unlike getAtomPosition, only position 0 gets special naming here, and every entry
            // with a matching name is updated.
            string fullAtomName = atom + atomNumber;
            if (atomNumber == 0)
                fullAtomName = atom;

            for (int i = 0; i < entries.Length; i++)
            {
                string temp = entries[i].getAtomName();
                if (temp != null && temp.Equals(fullAtomName))
                    entries[i].setXYZpos(xyzPosition);
            }
        }

        /// ROTATION FUNCTIONS
        /// stores the list of possible dihedral angles for the node,
        /// its length and the starting rotation counter
        public void setRotationDegreeStr(string rotationDegree, int length, int rotCount = 0)
        {
            // Resets the pair number to 1 and sets the cursor to rotCount mod length plus 1: with
            // length 4, rotCount 1 gives 2 and rotCount 4 gives 1. A length of 0 makes the modulo
            // throw DivideByZeroException.
            rotationDegreeStr = rotationDegree;
            rotationPairNumber = 1;
            rotationLength = length;
            rotationCounter = rotCount % length + 1;
            if (GlobalVar.DEBUG)
                Console.WriteLine("...[Node.SetRotationDegrreStr] node = " + this.name + " rotationCounter = " + rotationCounter +
                                  " length" + length + " rotCount" + rotCount);
        }

        /// resets where you are at in accessing a nodes's dihedral angle
        public void resetRotationCounter()
        {
            rotationCounter = 1;
            if (GlobalVar.DEBUG)
                Console.WriteLine("...[Node.resetRotationCounter] resetting dihedrals for node" + this.name);
        }

        /// getter for DihedralAngle
        public string getRotationDegreeStr()
        {
            return rotationDegreeStr;
        }
        /// getter for pair number
        public int getRotationPairNumber()
        {
            return rotationPairNumber;
        }
        /// increases the rotation pair number
        public void increaseRotationPairNumber()
        {
            // Caps the pair number at rotationLength + 1.
            if (rotationPairNumber <= rotationLength)
                rotationPairNumber++;
        }
         /// getter for trotationLength
        public int getRotationLength()
        {
            return rotationLength;
        }
        /// gets the NextRotation in the in the list of possible dihedral angles per node
        public double[] getNextRotationDegree(bool restart = false)
        {
            if (GlobalVar.DEBUG)
                Console.WriteLine(">>>[PosProcessor.getNextRotationDegree] node " + this.name + " rotationCounter = " + rotationCounter
                                    + " rotationLength=" + rotationLength);
            // Past the last candidate: with restart the cursor wraps to 1, otherwise every
            // candidate has been tried and the method throws.
            if (rotationCounter > rotationLength)
            {
                if (restart)
                    rotationCounter = 1;
                else
                    throw new System.UnresolvedAtomicCollisionException("Tried all supplied dihedral values - (" + rotationDegreeStr + 
                                                                        ")  - but could not find conformation without collisions.  "+
                                                                        "Add more options to dihedrals.txt file?");
            }

            if (GlobalVar.DEBUG)
                Console.WriteLine(">>>[PosProcessor.getNextRotationDegree]  getting next angle");
            double[] pair = getRotatePair(rotationDegreeStr, rotationCounter);
            if (GlobalVar.DEBUG)
                Console.WriteLine(">>>[PosProcessor.getNextRotationDegree]  got  next angle");

            // Advances after reading, so the next call returns the following candidate.
            rotationCounter++;
            return pair;
        }
        /// reads the dihedral angles with the given pair number from the rotation string
        private double[] getRotatePair(string rotatingStr, int pairNumber)
        {
            // Slots that are not filled stay -1, and each parsed value gets 0.001 added. Example:
            // "2,60 180,-60 120" with pair 2 gives {-59.999, 120.001, -1}, and "1,60,180" with
            // pair 1 gives {-1, -1, 60.001}.
            double[] dihedral = { -1, -1, -1 };

            string[] tokens = rotatingStr.Split(',');

            //  ------------- perform a single rotation along bond
            if (tokens[0].Equals("1"))
            {
                dihedral[2] = 0.001 + double.Parse(tokens[pairNumber]);
            }
            //  ------------  coordinate rotation (2 distinct axes) or a rotation (distribution) along 2 axes )
            else
            {
                // this part of the function is for determining the possible dihedral
                // angles for the current node, from the dihedrals.txt file
                if (pairNumber >= tokens.Length)
                    pairNumber--;
                // An out-of-range pair number is pulled back by one just above, so a cursor equal
                // to tokens.Length reads the last token.
                string[] dihedralAngles = tokens[pairNumber].Split(' ');

                dihedral[0] = 0.001 + double.Parse(dihedralAngles[0]);
                dihedral[1] = 0.001 + double.Parse(dihedralAngles[1]);
                // Only kind "3" reads a third value from the token.
                if (tokens[0].Equals("3"))
                    dihedral[2] = 0.001 + double.Parse(dihedralAngles[2]);
            }
            return dihedral;
        }
        /// Will be used for debugging
        // Converts a node into a string
        public string toString()
        {
            string result = "-name = " + name + ", parent index = " + parent + ", linkAtom = " + parentLink
                            + ", level = " + level;
            for (int i = 0; i < 5; i++)
            {
                // Empty (-1) and index-0 child slots are left out of the text.
                if (children[i] != -1 && children[i] != 0)
                {
                    result = result + "\n-- child index = " + children[i] + " linkAtom = " + childrenLink[i];
                }
            }
            return result;
        }

        public void updateNodeAbbrev(string node)
        {
            // Writes the abbreviation into every entry, which keeps getNodeAbbrev's first-entry
            // read in step with the rest.
            for (int i = 0; i < entries.Length; i++)
            {
                entries[i].updateNodeAbbrev(node);
            }
        }

        // Node abbreviations are stored in Entry for each atom. Function to get 
        // node abbreviations which at this moment are same for any Entry in list 
        // thus just checking 1st Entry in list will do.
        public string getNodeAbbrev()
        {
            return entries[0].getNodeAbbrev();
        }

        public int getEntryLength()
        {
            return entries.Length;
        }
    }
}
