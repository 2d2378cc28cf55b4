using System;
using System.Collections.Generic;
using System.Linq;

namespace CarbApp{
    struct Node
    {
        private string name;
        private int parent;
        private int parentLink;
        private int[] children;
        private int[] childrenLink;
        private int level;
        private Entry[] entries;

        
        private String rotationDegreeStr;
        private int rotationPairNumber;
        private int rotationLength;
        private int rotationCounter;
        private List<int> rotationGuesses;
       
        public Node(string nodeName)
        {
            name = nodeName;
            parent = -1;
            parentLink = -1;
            children = new int[5] { -1, -1, -1, -1 ,-1};
            childrenLink = new int[5];
            level = -1;
            entries = new Entry[1];
            rotationDegreeStr = "";
            rotationPairNumber = 0;
            rotationLength = 0;
            //used to reset to default each time, this value None will be evaluated during positions processing
            rotationCounter = 1;
            rotationGuesses = new List<int>();

        }

        public Node(Node otherNode)
        {
            this.name = otherNode.name;
            this.parent = otherNode.parent;
            this.parentLink = otherNode.parentLink;
            this.children = (int[]) otherNode.children.Clone();
            this.childrenLink = (int[])otherNode.childrenLink.Clone();
            this.level = otherNode.level;
            this.entries = (Entry[])otherNode.entries.Clone();
            this.rotationDegreeStr = otherNode.rotationDegreeStr;
            this.rotationPairNumber = otherNode.rotationPairNumber;
            this.rotationLength = otherNode.rotationLength;
            //used to reset to default each time, this value None will be evaluated during positions processing
            this.rotationCounter = otherNode.rotationCounter;
            this.rotationGuesses = new List<int>();
        }

        
        ///<summary>
        /// sets name for node
        /// </summary>
        public void setName(string nodeName)
        {
            name = nodeName;
        }

        //get name of node
        public string getName()
        {
            return name;
        }

        /// <summary>
        /// sets parent of current node
        /// </summary>
        public void setParent(int parentIndex, int parentLinkage)
        {
            parent = parentIndex;
            parentLink = parentLinkage;
            if (GlobalVar.DEBUG) Console.WriteLine("...[node.setParent] parent  for " + name + " set to "+ parentLink.ToString());           
        }

        //return whether a specified parent or child linkage already exists 
        public bool checkParentLinkageExist(int linkage)

        {
            if ( parentLink == linkage)
            {
                if (GlobalVar.DEBUG) Console.WriteLine("...[node.chekParentLinkageExist] parent set to " + parentLink.ToString());
                Console.WriteLine("Error: Parent linkage {0} exists for node {1}", linkage, name);
                return true;
            }
            for (int i = 0; i < 5; i++)
            {
                if (GlobalVar.DEBUG) Console.WriteLine("linkage = {0}, compared with {1}", linkage, childrenLink[i]);
                if (childrenLink[i] == linkage)
                {
                    if (GlobalVar.DEBUG) Console.WriteLine("...[node.chekParentLinkageExist] childLink[i]= " + childrenLink[i].ToString());
                    Console.WriteLine("Error: Parent linkage {0} exists for node {1}", linkage, name);
                    return true;
                }
            }
            return false;
        }

        //get the node index of the parent

        public int getParentIndex()
        {
            return parent;
        }

        //get link of parent
        public int getParentLink()
        {
            return parentLink;
        }

        /// <summary>
        /// sets child of node in appropriate position based on the other positions already taken
        /// </summary>
        public bool setChild(int childIndex, int childLinkage)
        {
            int pos = 0;
            for (; pos < 5 && children[pos] != -1; pos++) { }
            if (pos < 5 && children[pos] == -1)
            {
                children[pos] = childIndex;
                childrenLink[pos] = childLinkage;
                if (GlobalVar.DEBUG) Console.WriteLine("...[node.setChild] childLink for " + name + " set to  " + childrenLink[pos].ToString());
                return true; 
            }

            return false;
        }
        //return children array
        public int[] getChildren()
        {
            return children;
        }

        //return array of children link positions
        public int[] getChildrenLink()
        {
            return childrenLink;
        }

        //return child in  specified position
        public int getChild(int pos)
        {
            return children[pos];
        }

        //return the child link position given the child index
        public int getChildLinkWithIndex(int childIndex)
        {
            int childLink = -1;
            for (int i = 0; i < 5; i++)
            {
                if (children[i] == childIndex)
                    childLink = childrenLink[i];
            }

            return childLink;
        }

        public void resetRepeatChildren(int size)
        { int[] copy = children;
            children = new int[5];
            for (int pos = 0; pos < 5; pos++)
            {
                children[pos] = -1;
                if (copy[pos] != -1)
                {
                    if (copy[pos] == 0)
                    {
                        children[pos] = copy[pos];
                    }
                    else
                    {
                        children[pos] = copy[pos] + size;
                    }
                }
            }
        }

        public bool checkChildLinkageExist(int linkage)
        {
            if (parentLink == linkage)
            {
                throw new System.InputFormatException("Cannot connect more than once to the same linkage position in residue " + name + "!");            }
            for (int i = 0; i < 5; i++)
            {
                if (childrenLink[i] == linkage)
                {
                    throw new System.InputFormatException("Cannot connect more than once to the same linkage position in residue " + name + "!");
                }
            }
            return false;
        }

        /// <summary>
        //deletes child from children array when bridging children
        /// </summary>
        public void deleteChildWithIndex(int childIndex){
            for (int i = 0; i < 5; i++)
            {
                if (children[i] == childIndex)
                    children[i] = -1;
            }
        }
        //deletes all children of the node (at the expiation of a breathcrumb based ring when setting the ring global level)
        public void deleteAllChildren()
        {
            children = new int[5];
            for (int i = 0; i < 5; i++)
            {
                children[i] = -1;
            }
        }


        public void setLevel(int nodeLevel)
        {
            level = nodeLevel;
        }
        //gets node level
        public int getLevel()
        {
            return level;
        }
        //increase the node level by specified amount. Used when bracnhing or adding bond between sugars
        public void increaseLevel(int amount)
        {
            level += amount;
        }

        //decrese node level by bsoecified amount
        public void decreaseLevel(int amount)
        {
            level -= amount;
        }

        /// <summary>
        /// sets entry array of particular node
        /// </summary>
        public void setEntries(Entry[] nodeEntries)
        {
            entries = new Entry[nodeEntries.Length];
            for (int i = 0; i < nodeEntries.Length; i++)
            {
                entries[i] = nodeEntries[i];
            }
        }
        //returns array of entries for current node
        public Entry[] getEntries()
        {
            return entries;
        }
        ///extends entries array of current node with input entry array
        public void extendEntries(Entry[] tempEntries)
        {
            int length = entries.Length;
            int newLength = length + tempEntries.Length;

            System.Array.Resize(ref entries, newLength);
            for (int i = length; i < newLength; i++)
            {
                entries[i] = tempEntries[i - length];
            }
        }

        ///<summary>
        ////deleting a linkage based on name. Linkages Are USUALLY  C1 - C4
        public void deleteAtom(int linkage, string atomName)
        {
            bool found = false;
            string atom = atomName + linkage.ToString();
            if (linkage == 77)
            { atom = atomName + "M"; }
            else if (linkage == 79 && atomName.Equals("O"))
            { atom = atomName + "P2"; }
            else if (linkage == 79 && atomName.Equals("H"))
            { atom = atomName + "P2"; }
            else if (linkage == 0)
            {
                atom = atomName ?? "";
            
            }
            
            for (int i = 0; i < entries.Length; i++)
            {
                string entryAtomName = entries[i].getAtomName();
                
                    if (entryAtomName!= null && entryAtomName.Equals(atom))
                {
                        if (GlobalVar.DEBUG) Console.WriteLine("...[Node.deleteAtom]deleted " + atom + " in node "+getName());
                        deleteEntryIndex(i);
                        found = true;
                }
            }
            if (!found)
            {
                //handle case when you want to delete O6. this is actually H16. This angle needs to be added since O6 will be deleted or replaced for other linkages
                if (!found && atom.Equals("O6"))
                { deleteAtom(0, "H16"); }
                else{
               
                throw new System.NoSuchAtomException("[Node.deleteAtom] Could not find atom name " + atom + " to delete in node " + getName() + "\n Are you trying to link to a position blocked by a substituent?");
                }

            }
        }
        /// <summary>
        /// resetting the property of the specified atom replaced by substituent
        /// </summary>
        public void resetAtomName(string oldName, string newName)
        {
            for (int i = 0; i < entries.Length; i++)
            {
                string entryName = entries[i].getAtomName();
                if (entryName != null && entryName.Equals(oldName))
                { entries[i].setAtomName(newName); 
                    }

            }
        }
        /// <summary>
        /// 
        /// Deletes Entry at specified index
        /// </summary>
        private void deleteEntryIndex(int index)
        {
            var temp = entries.ToList();
            var remove = entries[index];
            temp.Remove(remove);
            entries = temp.ToArray();
        }
       ///<summary>
       ///returns array of doubles that represent atom position in 3d space in form (x,y,z)
       /// </summary>
        public double[] getAtomPosition(string atom, int atomNumber)
        {
            if (atom.Equals("")) { 
                throw new EmptyAtomNameException("Atom name is empty"); }
            string atomFull =  atom + atomNumber.ToString();
            if (atomNumber == 77)
            { atomFull = atom + "M"; }
            else if (atomNumber == 79 && atom.Equals("O"))
            { atomFull = atom + "P2"; }
            else if (atomNumber == 79 && atom.Equals("H"))
            { atomFull = atom + "P2"; }
                else if (atomNumber == 78 && atom.Equals("O"))
                { atomFull = atom + "M2"; }

            else if (atomNumber == 0)
            {
                atomFull = atom ?? "";
            }
           
            for (int i = 0; i < entries.Length; i++)
            {
                string key = entries[i].getAtomName();
                if (key != null && key.Equals(atomFull))
                {
                    return entries[i].getXYZpos();
                }
            }

            //check for variation in O6 and Oex for Glc/Par and Xyl/Ara respectively

            string atomOffset = atomFull;
            if( atomFull.Equals("O6") &&(this.name.IndexOf("Col", StringComparison.InvariantCulture)!=-1 || this.name.IndexOf("Par", StringComparison.InvariantCulture)!=-1 || this.name.IndexOf("Rha", StringComparison.InvariantCulture)!= -1)){
                atomOffset = "H16";
            }
            else if ( atomFull.Equals("O5") && (this.name.IndexOf("Xyl", StringComparison.InvariantCulture)!= -1 || this.name.IndexOf("Rib", StringComparison.InvariantCulture)!=-1 || this.name.IndexOf("Lyx", StringComparison.InvariantCulture)!=-1 || this.name.IndexOf("Ara", StringComparison.InvariantCulture)!= -1))
            {atomOffset = "H15";}
            
            for (int i = 0; i < entries.Length; i++)
            {
                string key = entries[i].getAtomName();
                if (key != null && key.Equals(atomOffset))
                {
                    var result = entries[i].getXYZpos();
                    entries[i].setAtomName(atomFull);
                    return result;
                }
            }

            
         throw new NoSuchAtomException("In residue " + this.getName() + " did NOT find  " +  atomFull);
        }

        /// <summary>
        /// sets postion of speciffied atom
        /// </summary>
        public void setAtomPosition(string atom, int atomNumber, double[] xyzPosition)
        {
            string atomFull = atom + atomNumber.ToString();
            if (atomNumber == 0)
            {
                atomFull = atom ??"";

            }
                for (int i = 0; i < entries.Length; i++)
            {
                if(entries[i].getAtomName() != null && entries[i].getAtomName().Equals(atomFull)){
                    entries[i].setXYZpos(xyzPosition);
                }

            }
        }
        /// <summary>
        /// sets the value for the rotation length - this can then be used the create new positions for residues, with the proper dihedrals
        /// </summary>
        public void setRotationDegreeStr(String rotationDegree, int length, int rotCount = 0)
        {
            rotationDegreeStr = rotationDegree;
            rotationPairNumber = 1;
            rotationLength = length;
            rotationCounter = ((rotCount) % (length)) + 1;
            if (GlobalVar.DEBUG) Console.WriteLine("...[Node.SetRotationDegrreStr] node = " + name + " rotationCounter = " + rotationCounter.ToString() + " length" + length.ToString() + " rotCount" + rotCount.ToString());
        }
        public void resetRotationCounter()
        {
            //used to reset to default each time, this value None will be evaluated during positions processing
            rotationCounter = 1;
        if (GlobalVar.DEBUG) Console.WriteLine("...[Node.resetRotationCounter] resetting dihedrals for node" + name );
        }
        public void resetRotationGuesses()
        {
            //used to reset to default each time, this value None will be evaluated during positions processing
            this.rotationGuesses = new List<int>();
            if (GlobalVar.DEBUG) Console.WriteLine("...[Node.resetRotationGuesses] resettingrotation guesses for node" + name);
        }

        public String getRotationDegreeStr()
        { return rotationDegreeStr; }

        public int getRotationPairNumber()
        {
            return rotationPairNumber;
        }
        //in special cases we need to increase the rotation pai number by more than 1 in order to read the right dihedral angle
        public void increaseRotationPairNumber()
        {
            if (rotationPairNumber <= rotationLength)
            { rotationPairNumber++; }
        }
        public int getRotationLength()
        {
            return rotationLength;
        }

        public double[] getNextRotationDegree(bool restart = false)
        {
            if (GlobalVar.DEBUG) Console.WriteLine(">>>[PosProcessor.getNextRotationDegree] node " + name + " rotationCounter = " + rotationCounter.ToString() + " rotationLength=" + rotationLength.ToString());
            if (rotationCounter > rotationLength)
            {
                if (!restart)
                { throw new System.UnresolvedAtomicCollisionException("Tried all supplied dihedral values - (" + rotationDegreeStr + ")  - but could not find conformation without collisions.  Add more options to dihedrals.txt file?"); }
                else
                {
                    //we have already gone through all options - return to intial one
                    rotationCounter = 1;
                  
                }
              
            }

            //we use next option
            if (GlobalVar.DEBUG) Console.WriteLine(">>>[PosProcessor.getNextRotationDegree]  getting next angle");
            var pairRotations = getRotatePair(rotationDegreeStr, rotationCounter);
            if (GlobalVar.DEBUG) Console.WriteLine(">>>[PosProcessor.getNextRotationDegree]  got  next set of angles", pairRotations);
            rotationCounter++;
            return pairRotations; 

        }


        public double[] getRandomRotationDegree()
        {
            if (GlobalVar.DEBUG) Console.WriteLine(">>>[PosProcessor.getRandomRotationDegree] attempt #" + rotationGuesses.Count.ToString());

            var random = new Random();
            //when there is only one option available for rotation - don't add it since we're using dehault 1 which can mean not initialized
            if (rotationLength == 1)
            {
                rotationCounter = 1;
                var pairRotations = getRotatePair(rotationDegreeStr, 1);  
                rotationGuesses.Add(rotationCounter);
                if (GlobalVar.DEBUG) Console.WriteLine(">>>[PosProcessor.getNextRotationDegree]  got only  angle");
                return pairRotations;
            }

            //Check if we already explored all rotations once
            if (rotationGuesses.Count >= rotationLength)
            {
                rotationGuesses = new List<int>();
                if (GlobalVar.DEBUG) Console.WriteLine(">>>[PosProcessor.getRandomRotationDegree]ran out of options after this many tries: "+rotationLength.ToString());
                throw new System.UnresolvedAtomicCollisionException("Tried all supplied dihedral values - (" + rotationDegreeStr + ")  - but could not find conformation without collisions.  Add more options to dihedrals.txt file?");
            }
            
            //generate random integer between 1 and rotatinolength
            rotationCounter = random.Next(1, rotationLength + 1);

            //check for whether it's already there  - generate a new random number if it is
            while (rotationGuesses.Contains(rotationCounter))
            {
                if (GlobalVar.DEBUG) Console.WriteLine(">>>[PosProcessor.getRandomRotationDegree] guessing again " + rotationCounter.ToString());

                rotationCounter = random.Next(1, rotationLength + 1);
            }
            //add to list of used numebrs
            rotationGuesses.Add(rotationCounter);
            if (GlobalVar.DEBUG) Console.WriteLine(">>>[PosProcessor.getRandomRotationDegree]  getting random angle");
            var pairRot = getRotatePair(rotationDegreeStr, rotationCounter);
            if (GlobalVar.DEBUG) Console.WriteLine(">>>[PosProcessor.getNextRotationDegree]  got  next angle");
            return pairRot;

        }

        /// <summary>
        /// Returns a pair of rotation values. Used in geting next rotation of dihedral angles
        /// </summary>
        /// 
        private double[] getRotatePair(string rotatingStr, int pairNumber)
        {

            double[] pairRotation = new double[] { -1, -1000, -1000, -1000 };
            var rotatingStrArray = rotatingStr.Split(','); //change to array of items
                                                           //case where no rotation - just offset -string value 1
            if (rotatingStrArray[0].Equals("1"))
            {//case when no rotation is provided and only offset angle listed (think of this as a linkage between two carbohydrates)
                pairRotation[2] = 0 + .001 + Double.Parse(rotatingStrArray[pairNumber], System.Globalization.CultureInfo.InvariantCulture.NumberFormat);

            }
            else
            { //complex case when rotation phi, psi is provided , we index based on pairNumber
                if (GlobalVar.DEBUG) Console.WriteLine("...[Node.getRotatePair] pairNumber= =  " + pairNumber.ToString());
                if (pairNumber >= rotatingStrArray.Length) --pairNumber; //to resolve the bug where we are looking for positio one too far because we already reached the end of the array
                var rotatingPair = rotatingStrArray[pairNumber].Split(' ');
                String ss = rotatingPair[0];
                pairRotation[0] = 0 + .001 + Convert.ToDouble(ss, System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
                pairRotation[1] = 0 + .001 + Double.Parse(rotatingPair[1], System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
                //Special casee there is a third angle
                if (rotatingStrArray[0].Equals("3") || rotatingStrArray[0].Equals("4"))
                { pairRotation[2] = 0 + .001 + Double.Parse(rotatingPair[2], System.Globalization.CultureInfo.InvariantCulture.NumberFormat); }
                if (rotatingStrArray[0].Equals("4"))
                {
                    pairRotation[3] = 0 + .001 + Double.Parse(rotatingPair[3], System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
                }


            }

            return pairRotation;
        }
        /// <summary>
        /// to string method for node
        /// </summary>
        public string toString()
        {
            string returnString = "-name = " + name + ", parent index = " +
                parent.ToString() + ", linkAtom = " + parentLink.ToString() + ", level = " + level.ToString();
            for (int i = 0; i < 5; i++)
            {
                if (children[i] != -1 && children[i]!=0)
                    returnString = returnString + "\n-- child index = " + children[i].ToString() +
                        " linkAtom = " + childrenLink[i].ToString();
            }
            return returnString;
        }
        public void updateNodeAbbrev(string node)
        {
            for (int i = 0; i < entries.Length; i++)
            {
                entries[i].updateNodeAbbrev(node);
            }
        }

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
