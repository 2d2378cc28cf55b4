/*
 * Assigns starting atom coordinates to each residue node by loading template atom lists from a
 * structureFile folder under the application base directory, where mapping.txt maps a residue or
 * substituent name to its template file. setDefaultNodePositions walks the nodes in order. A name
 * seen before reuses the earlier node's entries, negated when it repeats its parent's name and
 * linkage. A mapped name loads its template directly, and any other name is split into a base
 * residue plus substituents. For split names, processCombined builds the atoms in the shared
 * tempNode field by recursively peeling substituents off the name down to a mapped residue, then
 * attaching each substituent template through addDerivative, which bonds it, sets its phi and psi
 * angles and merges its atoms. Names that cannot be built are collected into one
 * UnsupportedResidueException, and atom ids are renumbered only when every node succeeds.
 */
using System.Collections.Generic;
using System;
using System.IO;
using System.Text.RegularExpressions;
namespace CarbApp
{
    /// <summary>
    /// Works on the caller's Node array in place: entries are written into the same Node objects
    /// the constructor received.
    /// </summary>
    internal class PosDefault
    {
        /// <summary>
        /// Application base directory; the template files and mapping.txt are read from its
        /// structureFile subfolder.
        /// </summary>
        private string path;

        /// <summary>
        /// Order matters for the first-match searches below: "PEtN" is tested before "P" and "N",
        /// "NAc" and "NAm" before "N", and "Ac" before "A". This lets a longer code be found and
        /// removed whole instead of leaving fragments behind.
        /// </summary>
        private static  string[] substituents = { "PEtN", "P", "NAc", "NAm", "N", "OMe", "Ac", "A" };

        /// <summary>
        /// Only 1 to 9 are listed, so coreResidue leaves any '0' in a name.
        /// </summary>
        private static string[] digits = { "1", "2", "3", "4", "5","6","7","8","9" };

        private Node[] nodes;
        /// <summary>
        /// Working node that processCombined creates and that addSubstituent and addDerivative fill
        /// in; it must be set by processCombined before either of them runs.
        /// </summary>
        private Node tempNode;
        /// <summary>
        /// Parallel to substituents: the default ring position for the substituent at the same
        /// index, e.g. "NAc" at index 2 defaults to position 2 and "A" at index 7 defaults to
        /// position 6.
        /// </summary>
        int[] defaultSubstPos = { 2, 1, 2, 2, 1, 1, 2, 6 };



        /// <summary>
        /// Keeps a reference to the caller's array rather than a copy, so getDefaultPosition hands
        /// back the same Node objects.
        /// </summary>
        public PosDefault(Node[] allNodes)
        {
            nodes = allNodes;
            path = AppDomain.CurrentDomain.BaseDirectory;
        }

        /// <summary>
        /// Returns true when every node got entries; otherwise it throws, either here for
        /// unsupported names or from the helpers for bad linkages, bad input or missing templates.
        /// </summary>
        public bool setDefaultNodePositions()
        {
            // Records each first occurrence as "<index>[<name>]", e.g. "0[aDGlc]3[bDGal]", so a
            // later node with the same name can find which node already holds its atoms.
            string nameRecord = string.Empty;
            Entry[] oldEntries;
            string unhandled = "{";
            for (int i = 0; i < nodes.Length; i++)
            {
                string nodeName = nodes[i].getName();
                // The brackets make only a whole name match, so "aDGlc" does not match inside
                // "[aDGlcNAc]".
                int index = nameRecord.IndexOf("[" + nodeName + "]");
                if (index != -1) // already processed this node
                {
                    if (GlobalVar.DEBUG) Console.WriteLine("\n...[PosDefault.setDefaultNodePositions] Processing repeated residue:" + nodeName);
                 
                    // The index text sits between the previous ']' and this '['. For
                    // "0[aDGlc]3[bDGal]" and "bDGal", index is 9, the ']' found is at 7, and
                    // Substring(8, 1) gives "3". For the first record no ']' precedes it, so -1 +
                    // 1 starts the read at 0.
                    int idIndex = nameRecord.LastIndexOf(']', index);
                    int idPosInNodes = int.Parse(nameRecord.Substring(idIndex + 1, index - idIndex - 1));
                    // A repeat reuses the first node's entries instead of reading the template
                    // file again.
                    nodes[i].setEntries(nodes[idPosInNodes].getEntries());
                    
                    int parentIndex = nodes[i].getParentIndex();
                   
                    // Only a residue attached to a parent of the same name, at the same linkage
                    // the parent records for this child, gets its coordinates negated.
                    if ((nodes[i].getParentLink() == nodes[parentIndex].getChildLinkWithIndex(i)) && (nodes[i].getName().Equals(nodes[parentIndex].getName())))
                    {
                        // Every coordinate is negated, an inversion through the origin.
                        Entry[] newEntries = getReflection(nodes[i].getEntries());
                        nodes[i].setEntries(newEntries);
                    }
                    continue;
                }
                // Only first occurrences are recorded, so repeats always point back to the
                // earliest node with that name.
                nameRecord = nameRecord + i + "[" + nodeName + "]";
                string filename = getFilename(nodeName); //First time processing this node.
                // "NULL" is getFilename's sentinel for a name with no line in mapping.txt.
                if (filename.Equals("NULL"))
                {
                    // Only names with a digit or a known substituent code are tried as combined
                    // residues; anything else is reported as unsupported.
                    bool combined = this.checkCombined(nodeName);
                    if (!combined) 
                    { 
                        // Names are gathered as "{a,b," and closed below, so all failures are
                        // reported in a single exception rather than stopping at the first.
                        unhandled = unhandled + nodeName + ",";
                    }
                    else
                    {
                        if (GlobalVar.DEBUG) Console.WriteLine("\n...[PosDefault.setDefaultNodePositions] Processing substituted residue:" + nodeName);
                        
                        bool operationSucceeded = processCombined(i, nodeName);
                        if (!operationSucceeded)
                        {
                            unhandled = unhandled + nodeName + ",";
                            Console.WriteLine("\n...[PosDefault.setDefaultNodePositions]residue found to be invalid = " + nodeName);
                        }
                    }
                }
                else
                {
                    if (GlobalVar.DEBUG) Console.WriteLine("\n...[PosDefault.setDefaultNodePositions] Processing new unsubstituted residue:" + nodeName);
                    oldEntries = getDefault(filename);
                    nodes[i].setEntries(oldEntries);
                }
            }
            unhandled += "}";
            // "{}" means no name was added; in that case the loop finished cleanly and ids can be
            // assigned.
            if (!unhandled.Equals("{}"))
                throw new UnsupportedResidueException("The following residues are not yet supported in CarbBuilder:" + unhandled);
            // Runs only after every node has entries, since ids are numbered consecutively across
            // all nodes.
            updateAllIds();
            return true;
        }

        /// <summary>
        /// True if the name has any digit, as matched by the regex \d, or contains any substituent
        /// code anywhere in it. Only the text is checked, not whether a build will succeed.
        /// </summary>
        private bool checkCombined(string nodeName)
        {
            bool hasLinkage =Regex.IsMatch(nodeName, @"\d");
            if (hasLinkage) return true;
            for (int i = 0; i < substituents.Length; i++)
            {
                int tempIndex = nodeName.IndexOf(substituents[i]);
                if (tempIndex != -1)
                    return true;
            }
 
            return false;
        }

        /// <summary>
        /// Reduces a name to its base residue by cutting every substituent code, then every digit 1
        /// to 9, then every "tri" and "di". It then restores base names whose own letters were
        /// eaten by that cutting. Trace "aNeu5Ac": "N" is removed giving "aeu5Ac", "Ac" gives
        /// "aeu5", the digit gives "aeu", and the table maps "aeu" back to "aNeu5Ac".
        /// </summary>
        public static string coreResidue(string nodeName) //remove substituents, digits, di and tri in string
        {
            int index;
           
	        // Each code is removed at every position before the next code is tried, following the
	        // array order.
	        for(int i = 0; i < substituents.Length; i++)
	        {
                if (GlobalVar.DEBUG) Console.WriteLine("\n...[PosDefault.coreResidue ] looking for " + substituents[i]);
                index = nodeName.IndexOf(substituents[i]);
	            while (index != -1) 
	            {
	                nodeName = nodeName.Substring(0, index) + nodeName.Substring(index + substituents[i].Length);
	                index = nodeName.IndexOf(substituents[i]);
	            }
	        }
            for (int i = 0; i < digits.Length; i++)
            {
                if (GlobalVar.DEBUG) Console.WriteLine("\n...[PosDefault.coreResidue ] looking for " + digits[i]);
                index = nodeName.IndexOf(digits[i]); 
                while (index != -1)
                {
                    nodeName = nodeName.Substring(0, index) + nodeName.Substring(index + digits[i].Length);
                    index = nodeName.IndexOf(digits[i]); 
                }
            }
            // The cuts are plain substring matches, so "tri" or "di" inside a longer word is
            // removed too.
            index = nodeName.IndexOf("tri", StringComparison.InvariantCulture);
            while (index != -1)
            {
                nodeName = nodeName.Substring(0, index) + nodeName.Substring(index + 3);
                index = nodeName.IndexOf("tri", StringComparison.InvariantCulture);

            }
            index = nodeName.IndexOf("di", StringComparison.InvariantCulture);
            while (index != -1)
            {
                nodeName = nodeName.Substring(0, index) + nodeName.Substring(index + 2);
                index = nodeName.IndexOf("di", StringComparison.InvariantCulture);
            }
            // Repairs names that lost their own letters. "A" is cut from "aAbe", "aAll" and
            // "aAlt", "N" from "aNeu5Ac", and "P" from "aLPne" (left as "aLne"). For example,
            // "aDAll" loses "A" to become "aDll" and is mapped back to "aDAll".
            if (nodeName.Equals("aeu"))
            {
                nodeName = "aNeu5Ac"; //convert to aNeu5Ac
            }
            else if (nodeName.Equals("aDeu"))
            {
                nodeName = "aDNeu5Ac";
            }
            else if (nodeName.Equals("abe"))
            {
                nodeName = "aAbe"; //convert to aAbe
            }
            else if (nodeName.Equals("aDbe"))
            {
                nodeName = "aDAbe";
            }
            else if (nodeName.Equals("bbe"))
            {
                nodeName = "bAbe"; //convert to bAbe
            }
            else if (nodeName.Equals("bDbe"))
            {
                nodeName = "bDAbe";
            }
            else if (nodeName.Equals("all"))
            {
                nodeName = "aAll"; //convert to aAll
            }
            else if (nodeName.Equals("aDll"))
            {
                nodeName = "aDAll";
            }
            else if (nodeName.Equals("bll"))
            {
                nodeName = "bAll"; //convert to bAll
            }
            else if (nodeName.Equals("bDll"))
            {
                nodeName = "bDAll";
            }
            else if (nodeName.Equals("alt"))
            {
                nodeName = "aAlt"; //convert to aAlt
            }
            else if (nodeName.Equals("aDlt"))
            {
                nodeName = "aDAlt";
            }
            else if (nodeName.Equals("blt"))
            {
                nodeName = "bAlt"; //convert to bAlt
            }
            else if (nodeName.Equals("bDlt"))
            {
                nodeName = "bDAlt";
            }
            else if (nodeName.Equals("altd"))
            {
                nodeName = "aAlt6d"; //convert to aAlt6d
            }
            else if (nodeName.Equals("aDltd"))
            {
                nodeName = "aDAlt6d";
            }
            else if (nodeName.Equals("bltd"))
            {
                nodeName = "bAlt6d"; //convert to bAlt6d
            }
            else if (nodeName.Equals("bDltd"))
            {
                nodeName = "bDAlt6d";
            }
            else if (nodeName.Equals("ara"))
            {
                nodeName = "aAra";
            }
            else if (nodeName.Equals("aDra"))
            {
                nodeName = "aDAra";
            }
            else if (nodeName.Equals("bra"))
            {
                nodeName = "bAra";
            }
            else if (nodeName.Equals("bDra"))
            {
                nodeName = "bDAra";
            }
            else if (nodeName.Equals("aLne"))
            {
                nodeName = "aLPne"; //legacy
            }
            return nodeName;
        }

        /// <summary>
        /// Swaps a leading 'a' and 'b' and leaves any other first letter unchanged; an empty string
        /// throws IndexOutOfRangeException at nodeName[0].
        /// </summary>
        public static string flipC1Residue(string nodeName)
        {
            if(nodeName[0] == 'a')
            {
                nodeName = 'b' + nodeName.Substring(1);
            }
            else if(nodeName[0] == 'b')
            {
                nodeName = 'a' + nodeName.Substring(1);
            }
            return nodeName;
        }

        /// <summary>
        /// Builds residue i's atoms in a fresh tempNode and copies them into nodes[i] only when
        /// every step succeeds, so a failed build leaves the node's entries untouched.
        /// </summary>
        private bool processCombined(int i, string nodeName) 
        {
            tempNode = new Node(nodeName);
            // Loads the base template and attaches the substituents through recursion into
            // tempNode.
            bool goodOperation = addSubstituent(nodeName);
            if (!goodOperation)
                return false;
            int index;
            // The stripped name is used only to look for "SO3"; the node keeps its original name.
            for (int j = 0; j < substituents.Length; j++)
            {
                if (GlobalVar.DEBUG) Console.WriteLine("\n...[PosDefault.processCombined ] looking for " + substituents[j]);
                index = nodeName.IndexOf(substituents[j],StringComparison.InvariantCulture);
                while (index != -1)
                {
                     nodeName = nodeName.Substring(0, index) + nodeName.Substring(index + substituents[j].Length);
                     index = nodeName.IndexOf(substituents[j], StringComparison.InvariantCulture);
                }
            }
            index = nodeName.IndexOf("tri", StringComparison.InvariantCulture);
            while (index != -1)
            {
                nodeName = nodeName.Substring(0, index) + nodeName.Substring(index + 3);
                index = nodeName.IndexOf("tri", StringComparison.InvariantCulture);
            
            }
            index = nodeName.IndexOf("di", StringComparison.InvariantCulture);
            while (index != -1)
            {
                nodeName = nodeName.Substring(0, index) + nodeName.Substring(index + 2);
                index = nodeName.IndexOf("di", StringComparison.InvariantCulture);
            }
            // The character before "SO3" is passed with it, so "4SO3" gives the position to
            // addSubstituent below.
            index = nodeName.IndexOf("SO3", StringComparison.InvariantCulture);
            if (index != -1)
            {
                // addSubstituent signals failure with the string "fail" rather than a bool, so
                // that is checked here.
                nodeName = addSubstituent(nodeName, nodeName[index - 1] + "SO3");
                if (nodeName.Equals("fail"))
                    return false;
            }
            nodes[i].setEntries(tempNode.getEntries());
            return true;
        }

        private string getLastSubName(string digit, string nodeName)
        {
            int index = nodeName.IndexOf(digit) + 1;
            string lastSubName = nodeName.Substring(index);
            for (int j = index + 1; j < nodeName.Length; j++)
            {
                if (nodeName[j] >= 'A' && nodeName[j] <= 'Z')
                {
                    lastSubName = nodeName.Substring(index, j - index);
                    nodes[0].setName(nodes[0].getName() + nodeName.Substring(j));
                    return lastSubName;
                }
            }
            return lastSubName;
        }


        /// <summary>
        /// Returns the name unchanged when subName is absent, "fail" when any attachment fails, and
        /// otherwise the name cut back to the text before its position digits.
        /// </summary>
        private string addSubstituent(string nodeName, string subName)
        {
            int index = nodeName.IndexOf(subName, StringComparison.InvariantCulture);
            if (index == -1)
                return nodeName;

            bool goodOperation = addSubWithDigit(nodeName, subName);
            if (!goodOperation)
                return "fail";
            nodeName = deleteSubFromNodename(nodeName, subName);
            return nodeName;
        }

        /// <summary>
        /// Walks backwards through a comma-separated digit list in front of the substituent and
        /// attaches one copy at each digit. For "bDGal2,4SO3" with subName "4SO3", index 7 holds
        /// '4', so it attaches at 4. Then index becomes 5, the ',' at 6 sends it to '2' at 5, and
        /// it attaches at 2. Next it reads 'l' at 4 and stops.
        /// </summary>
        private bool addSubWithDigit(string nodeName, string subName)
        {
            int index = nodeName.IndexOf(subName, StringComparison.InvariantCulture);
            Char childC = nodeName[index];
            while (childC >= '0' && childC <= '9')
            {
                int childLinkage = int.Parse(childC + string.Empty);
                if (GlobalVar.DEBUG) Console.WriteLine("\n...[PosDefault.addSubWithDigit ] adding" + subName);
                // Substring(1) drops the leading digit, so "4SO3" attaches the substituent named
                // "SO3".
                bool goodOperation = addDerivative(subName.Substring(1), childLinkage);
                if (!goodOperation)
                    return false;
                index -= 2;
                if (nodeName[index + 1] != ',')
                {
                    childC = nodeName[index + 1];
                }
                else
                {
                    childC = nodeName[index];
                }
            }
            return true;
        }

        /// <summary>
        /// Uses the same backward walk as addSubWithDigit without attaching anything. For
        /// "bDGal2,4SO3" the walk ends with index 3, and Substring(0, 5) gives "bDGal", dropping
        /// the digits and the substituent.
        /// </summary>
        private string deleteSubFromNodename(string nodeName, string subName)
        {
            int index = nodeName.IndexOf(subName);
            Char childC = nodeName[index];
            while (childC >= '0' && childC <= '9')
            {
                index -= 2;
                if (nodeName[index + 1] != ',')
                {
                    childC = nodeName[index + 1];
                }
                else
                {
                    childC = nodeName[index];
                }
            }
            nodeName = nodeName.Substring(0, index + 2);
            return nodeName;
        }

        /// <summary>
        /// Peels one substituent per call off the name and recurses on the rest. It bottoms out at
        /// a name found in mapping.txt, whose template becomes tempNode. Each peeled substituent is
        /// then attached on the way back out, so the last one found is attached first.
        /// </summary>
        private bool addSubstituent(string residueName)
        {
            int childLinkage = 2;
            String nodeName = "NULL";
            int index = -1;
           
            if (GlobalVar.DEBUG) Console.WriteLine("\n...[PosDefault.AddSubstituent] in call addSubstituent(" + residueName + ")");

            // An empty remainder counts as success and loads nothing.
            if (residueName == string.Empty)
                return true;
            // Base case: a mapped name loads its template straight into tempNode and ends the
            // recursion.
            string filename = getFilename(residueName);
            if (!(filename.Equals("NULL")))
            {
                if (GlobalVar.DEBUG) Console.WriteLine("\n...PosDefault.AddSubst] Reading configuration file for " + residueName + " : " + filename);
                Entry[] oldEntries = getDefault(filename);  //Configuration file
                tempNode.setEntries(oldEntries);
                tempNode.setName(residueName);
                return true;
            }

            if (GlobalVar.DEBUG) Console.WriteLine("\n...PosDefault.addSubstituent] No configuration file for " + residueName + " : " + filename);
            if (GlobalVar.DEBUG) Console.WriteLine("\n...PosDefault.addSubstituent] will look for individual files ");
            if (GlobalVar.DEBUG) Console.WriteLine("\n...looking for substituents to remove");
            // Only the first code found in array order is handled per call; the return below
            // leaves the rest to the recursive call.
            for (int i = 0; i < substituents.Length; i++)
	        {
                if (GlobalVar.DEBUG) Console.WriteLine("\n...[PosDefault.addSubstituent] looking for " + substituents[i]);
                nodeName = "NULL";
                index = residueName.IndexOf(substituents[i]);
	            if (index != -1) 
	            {
                    if (GlobalVar.DEBUG) Console.WriteLine("\n...[PosDefault.addSubstituent] found " + substituents[i]);
	                nodeName = substituents[i];
                    if (GlobalVar.DEBUG) Console.WriteLine("\n...[PosDefault.addSubstituent] " + residueName.Substring(0, index));
                    if (GlobalVar.DEBUG) Console.WriteLine("\n...[PosDefault.addSubstituent] " + substituents[i].Length);
	                residueName = residueName.Substring(0, index) + residueName.Substring(index + substituents[i].Length);
                    // Example "aDGlc6P": "P" is found at 6 and cut to give "aDGlc6", default
                    // position 1. The '6' before it is a digit, so the position becomes 6 and
                    // the digit is cut, leaving "aDGlc". For "bDGlcNAc" the preceding 'c' keeps
                    // the default 2.
                    childLinkage = defaultSubstPos[i];
                    // Only a digit, 0 to 9, before the code is taken as its position.
                    if (char.IsDigit(residueName[index-1])) 
	                {
	                    childLinkage = int.Parse(residueName[index-1]+string.Empty);
                        if (GlobalVar.DEBUG) Console.WriteLine("\n...[PosDefault.addSubstituent] found new childLinkage =  " + childLinkage);
                        if (GlobalVar.DEBUG) Console.WriteLine("\n...[PosDefault.addSubstituent] residueName was =  " + residueName);
                        residueName = residueName.Substring(0, index - 1) + residueName.Substring(index);
                        if (GlobalVar.DEBUG) Console.WriteLine("\n...[PosDefault.addSubstituent] residueName now =  " + residueName);
                    }
                    // A position-6 substituent is refused when the remaining name contains "Qui",
                    // "Rha" or "Fuc"; this throws InvalidLinkageException rather than returning
                    // false.
                    if (childLinkage == 6)
                    {
                        if (residueName.IndexOf("Qui", StringComparison.InvariantCulture) != -1 || residueName.IndexOf("Rha", StringComparison.InvariantCulture) != -1 || residueName.IndexOf("Fuc", StringComparison.InvariantCulture) != -1)
                        {
                            if (GlobalVar.DEBUG) Console.WriteLine("\n...[PosDefault.addSubstituent] 6-linkage on " + residueName + " detected");
                            throw new InvalidLinkageException("Cannot add substituent to position 6 in residue " + residueName + " - 6-deoxy residue.");
                        }
                    }
                    if (GlobalVar.DEBUG) Console.WriteLine("\n...[PosDefault.addSubstituent] recursive call - addSubstituent(" + residueName + ")");
	                // The base residue and any inner substituents must be in tempNode before this
	                // one is attached, because addDerivative edits tempNode's atoms.
	                if (!addSubstituent(residueName))
	                    return false;

                    if (GlobalVar.DEBUG) Console.WriteLine("\n...[PosDefault.addSubstituent] recursive call end - addSubstituent(" + residueName + ")");
                    if (GlobalVar.DEBUG) Console.WriteLine("\n...[PosDefault.addSubstituent] adding " + substituents[i] + " at pos " + childLinkage);
                    if (substituents[i].Equals("A") && childLinkage != 6)
                        throw new InputFormatException("Subsituent 'A' must be at position 6");
                    return addDerivative(nodeName, childLinkage);
	            }
	        }
            // Reached only when the name is neither mapped nor contains any substituent code,
            // which makes the whole build fail.
            return false;
        }

        /// <summary>
        /// Attaches one substituent to tempNode at ring position childLinkage. It returns false if
        /// tempNode already records a child at that position, and throws for a missing template or
        /// for "A" off position 6.
        /// </summary>
        private bool addDerivative(string substName, int childLinkage, string altDiheFile = "")
        {
            if (GlobalVar.DEBUG) Console.WriteLine("\n...[PosDefault.addDerivative] Starting to add derivative named = " + substName);
            // One-letter names other than P, N and A skip templates entirely: for a name X at
            // position 3, the atom "HO3" is renamed "X3".
            if (substName.Length == 1 && (!substName.Equals("P") && !substName.Equals("N") && !substName.Equals("A")))
            {
                tempNode.resetAtomName("HO" + childLinkage, substName + childLinkage);
                if (GlobalVar.DEBUG) Console.WriteLine("\n...[PosDefault.addDerivative] Replacing single atom derivative ");
            }
            else
            {
                if (substName.Length == 1 && substName.Equals("P"))
                {
                    // A bare "P" uses the "PO4" template and angle data.
                    substName = "PO4";
                }
                Node substituentNode = new Node(substName);                      // Create Node object of the derivative (N-acetyl etc) 
                string filename = getFilename(substName);
                if (filename.Equals("NULL"))
                {
                    // Unlike residue names, a substituent with no mapping line is an exception
                    // rather than a false return.
                    throw new MissingTemplateFileException("\n No configuration file found for substituent " + substName);
                }
                else
                {
                    if (GlobalVar.DEBUG) Console.WriteLine("\n...[PosDefault.addDerivative] Reading configuration file for derivative " + substName + " : " + filename);
                    Entry[] oldEntries = getDefault(filename);                  //Configuration file
                    substituentNode.setEntries(oldEntries);                      // Read configuration file for derivative node            

                    // Fixed position passed for the substituent side of the bond, used alike for
                    // the angle lookup, the bond, both rotations and the oxygen deletion below.
                    int childLinkageDeriv = 77;
                    // "A" removes the atoms deleteAtom addresses as (6,"O"), (6,"HO"), (61,"H")
                    // and (62,"H") from the sugar before bonding.
                    if (substName.Equals("A"))
                    {
                        if(childLinkage != 6)
                            throw new InputFormatException("Subsituent 'A' must be at position 6");
                        tempNode.deleteAtom(6, "O");
                        tempNode.deleteAtom(6, "HO");
                        tempNode.deleteAtom(61, "H");
                        tempNode.deleteAtom(62, "H");
                    }
                    else
                    {
                        // Every other substituent removes only the hydroxyl hydrogen at the chosen
                        // position before bonding.
                        tempNode.deleteAtom(childLinkage, "HO");                    // delete HO atom of the selected OH
                    }

                    // The returned string's first two characters are skipped by getRotationDegree;
                    // the rest holds the phi and psi values.
                    string rotateAngle = PosProcessor.getAnglesFromFile(substName, childLinkageDeriv, "All", childLinkage, string.Empty);

                   
                    if (GlobalVar.DEBUG)
                        Console.WriteLine("\n...[PosDefault.addDerivative] rotating " + substName + " at " + childLinkageDeriv +
                               " and " + childLinkage + " by " + rotateAngle);

                    // Element 0 is used as phi and element 1 as psi below.
                    double[] rotationAngles = getRotationDegree(rotateAngle);


                    if (GlobalVar.DEBUG)
                        Console.WriteLine("\n...[PosDefault.addDerivative] connecting and bending " + substituentNode.getName() +
                        " at column " + childLinkageDeriv + " and  " + tempNode.getName() + " at  position " + childLinkage);

                    // Bonds the substituent to tempNode at the chosen position; the rotations that
                    // follow act on the returned node.
                    substituentNode = Connecting.bondNodes(substituentNode, childLinkageDeriv, tempNode, childLinkage);

               
                    if (GlobalVar.DEBUG)
                        Console.WriteLine("\n...[PosDefault.addDerivative] rotating " + substituentNode.getName()
                             + " to phi=" + rotationAngles[0] + ", psi=" + rotationAngles[1]);

                    // Phi is set before psi, and psi is measured after the phi rotation has been
                    // applied.
                    substituentNode = rotatePhi(tempNode,childLinkage,substituentNode,childLinkageDeriv,rotationAngles[0]);

                    substituentNode = rotatePsi(tempNode, childLinkage, substituentNode, childLinkageDeriv, rotationAngles[1]);
               
                    string abbrev = tempNode.getNodeAbbrev();
                    if (GlobalVar.DEBUG)
                    {
                        string abbrev2 = substituentNode.getNodeAbbrev();
                        Console.WriteLine("\n...[PosDefault.addDerivative] changing total resname from " + abbrev2 + " to "
                                          + abbrev);
                    }
                    // Gives the substituent's atoms tempNode's residue abbreviation so the merged
                    // atoms read as one residue.
                    substituentNode.updateNodeAbbrev(abbrev);

                    if (GlobalVar.DEBUG)
                        Console.WriteLine("\n...[PosDefault.addDerivative] after rotation, deleting linkage atom in " + substituentNode.getName());
                    // Which side loses its linking atom depends on the substituent: N-type and
                    // phosphate codes drop the sugar's O, "A" drops the sugar's C, and any other
                    // code drops the substituent's O.
                    if (substName.Equals("NAc") || substName.Equals("NAm") || substName.Equals("N"))
                    {
                        tempNode.deleteAtom(childLinkage, "O");
                    }
                    else if (substName.Equals("A"))
                    {
                        tempNode.deleteAtom(childLinkage, "C");
                    }
                    else if (substName.Equals("PO4") || substName.Equals("PEtN") )
                    {
                        tempNode.deleteAtom(childLinkage, "O");
                    }
                    else
                    {
                        substituentNode.deleteAtom(childLinkageDeriv, "O");				               // delete derivative's O that forms glycosidic linkage               
                    }
  

                    oldEntries = substituentNode.getEntries();
                    // Appends the substituent's atoms to tempNode's entries.
                    tempNode.extendEntries(oldEntries);
                }
            }

            // Checked after the atoms are merged, so on false tempNode already holds them;
            // processCombined then skips copying tempNode to the node.
            if (tempNode.checkChildLinkageExist(childLinkage))
            {
                return false;
            }
            tempNode.setChild(0, childLinkage);

            return true;

        }

        /// <summary>
        /// Reads one template file into Entry objects, one per line, stopping at a line "END" or at
        /// end of stream; the "END" line itself is not kept.
        /// </summary>
        public Entry[] getDefault(string filename)
        {
            List<Entry> entries = new List<Entry>();
            Entry[] temp;
            string newLine = "empty";
	    

        

            // StreamReader throws FileNotFoundException when the named template is absent.
            StreamReader file = new StreamReader(path+"structureFile"+Path.DirectorySeparatorChar+ filename);        
            if (GlobalVar.DEBUG) Console.WriteLine("\n...[PosDefault.getDefault] Reading configuration file: " + filename);   
            while (!(newLine.Equals("END")) && !file.EndOfStream) //read configuration file
            {
                if (GlobalVar.DEBUG) Console.WriteLine("\n...[PosDefault.getDefault] about to read line ");
                newLine = file.ReadLine();
                if (GlobalVar.DEBUG) Console.WriteLine("\n...[PosDefault.getDefault] read line: " + newLine);
                if (newLine.Equals("END")) break;
                Entry newEntry = new Entry(newLine);
                entries.Add(newEntry);
                    
            }
            temp = entries.ToArray();
            file.Close();

            if (GlobalVar.DEBUG) Console.WriteLine("1st line in file = " + temp[0].toString());

            return temp;
        }

        private string getFilename(string nodename)
        {
            if (nodename.Equals(String.Empty)) //invalid
            {
                Console.WriteLine("Invalid  NULL node name!");
                return "NULL";
            }

            //"NULL" indicates a node that does not exist

            string line = String.Empty;
            StreamReader mapping = new StreamReader(path + Path.DirectorySeparatorChar + "structureFile" + Path.DirectorySeparatorChar + "mapping.txt");
            while (!mapping.EndOfStream)
            {
                line = mapping.ReadLine();
                string[] split = line.Split(new char[1] { ' ' });

                if (split[0].Equals(nodename))
                {
                    mapping.Close();
                    return split[1];
                }

            }
            mapping.Close();
            return "NULL";
        }

        /// <summary>
        /// Numbers atoms 1, 2, 3 and so on across all nodes in array order, with residue number =
        /// node index + 1. If node 0 has 3 atoms and node 1 has 2, they get ids 1 to 3 in residue 1
        /// and ids 4 to 5 in residue 2.
        /// </summary>
        public void updateAllIds()
        {
            int id = 1;
            for (int i = 0; i < nodes.Length; i++)
            {
                Entry[] temp = nodes[i].getEntries();
                for (int j = 0; j < temp.Length; j++)
                {
                    temp[j].updateIdAndRes(id, i + 1);
                    id += 1;
                }
                nodes[i].setEntries(temp);
            }
        }

        /// <summary>
        /// Returns the same array the constructor received, now holding entries.
        /// </summary>
        public Node[] getDefaultPosition()
        {
            return nodes;
        }

        #region Rotation

       /*
        * This functions finds the correct psi angle to rotate the current glycan, is then rotated to psi axis and the phi is adjusted
        *  for this psi value ( i.e. phi remains the same on rotation) 
        *  
        *  Next the phi angle is found and the current glycan is rotated to phi axis
        */
        private Node rotatePhiPsi(Node currentNode, int parentLinkage, Node parentNode, int childLinkage,
                                  double[] rotateDegree, string[] linkageAtomNames)
        {

            if (GlobalVar.DEBUG)
                Console.WriteLine("\n...[PosDefault.rotatePhiPsi]:  " );

           
            double psiRad = Connecting.getPsiDiff(currentNode, parentLinkage, parentNode, childLinkage);

            if (GlobalVar.DEBUG) Console.WriteLine("\n...[PosDefault.rotatePhiPsi] psiRad= " 
                                                   + Rotation.getDeg(psiRad));

            currentNode = Connecting.rotateToPsiAxis(currentNode, parentLinkage, parentNode, childLinkage, psiRad, rotateDegree[1]);

            double actualPhiRad = Connecting.getPhiDiff(currentNode, parentLinkage, parentNode, childLinkage);
            

            if (GlobalVar.DEBUG)
                Console.WriteLine("\n...[PosDefault.rotatePhiPsi] phiRad= " + actualPhiRad);

            currentNode = Connecting.rotateToPhiAxis(currentNode, parentLinkage, parentNode, childLinkage, actualPhiRad,
                                                     rotateDegree[0]);
             
            return currentNode;
        }


        /// <summary>
        /// Turns the node passed as parentNode about the bond to the requested psi, in degrees, and
        /// returns the result. In addDerivative the sugar is currentNode and the substituent is
        /// parentNode.
        /// </summary>
        private Node rotatePsi(Node currentNode, int parentLinkage, Node parentNode, int childLinkage, double rotateDegree)
        {
            if (GlobalVar.DEBUG)
                Console.WriteLine("\n...[PosDefault.rotatePsi] finding required Psi rotation:  ");

            try
            {
                double psiRad = Connecting.getPsiDiff(currentNode, parentLinkage, parentNode, childLinkage);
                

                if (GlobalVar.DEBUG) Console.WriteLine("\n...[PosDefault.rotatePsi] psiRad= " + Rotation.getDeg(psiRad));
                
                Node rotatedNode = Connecting.rotateToPsiAxis(currentNode, parentLinkage, parentNode, childLinkage, psiRad, rotateDegree);

                psiRad = Connecting.getPsiDiff(currentNode, parentLinkage, parentNode, childLinkage);

                if (GlobalVar.DEBUG) Console.WriteLine("\n...[PosDefault.rotatePsi] after rotation psiRad= "
                                                         + Rotation.getDeg(psiRad) + " - goal was " + rotateDegree);
           
                return rotatedNode;
            }
            catch (EmptyAtomNameException)
            {
                if (GlobalVar.DEBUG) Console.WriteLine("\n...[PosDefault.rotatePsi] Atom missing in psi angle specfication ");
                // If an atom needed for the angle is missing, parentNode comes back unrotated
                // rather than the build failing.
                return parentNode;
            }
                
        }

        /// <summary>
        /// Same pattern as rotatePsi, for phi: it returns the rotated parentNode, or parentNode
        /// unchanged when EmptyAtomNameException is raised.
        /// </summary>
        private Node rotatePhi(Node currentNode, int parentLinkage, Node parentNode, int childLinkage,
                                  double rotateDegree)
        {
            if (GlobalVar.DEBUG)
                Console.WriteLine("\n...[PosDefault.rotatePsi] finding required Phi rotation:  ");
           
            try
            {
                double phiRad = Connecting.getPhiDiff(currentNode, parentLinkage, parentNode, childLinkage);
                if (GlobalVar.DEBUG) Console.WriteLine("\n...[PosDefault.rotatePhi] phiRad= " + Rotation.getDeg(phiRad));
                
                Node rotatedNode = Connecting.rotateToPhiAxis(currentNode, parentLinkage, parentNode, childLinkage, phiRad,
                                                         rotateDegree);

                phiRad = Connecting.getPhiDiff(currentNode, parentLinkage, parentNode, childLinkage);

                if (GlobalVar.DEBUG)
                    Console.WriteLine("\n...[PosDefault.rotatePhi] after rotation phiRad= "
                                                             + Rotation.getDeg(phiRad) + " - goal was " + rotateDegree);

         
                return rotatedNode;
            }

            catch (EmptyAtomNameException)
            {
              if (GlobalVar.DEBUG) Console.WriteLine("\n...[PosDefault.rotatePsi] Atom missing in psi angle specfication ");
              return parentNode;
            }
        }

        /// <summary>
        /// Drops the first two characters and parses the space-separated rest as integers into a
        /// three-slot array. "xx 60 180" gives {60, 180, 0}. A fourth value throws
        /// IndexOutOfRangeException, and a non-integer token or a double space throws
        /// FormatException.
        /// </summary>
        private double[] getRotationDegree(string rotateStr)
        {
            rotateStr = rotateStr.Substring(2);
            if (GlobalVar.DEBUG) Console.WriteLine("\n...[PosDefault.getRotationDegree] rotateStr= " + rotateStr);
            string[] str = rotateStr.Split(new char[1] { ' ' });
            double[] angles = new double[3];
            for (int i = 0; i < str.Length; i++)
            {
                angles[i] = int.Parse(str[i]);
                if (GlobalVar.DEBUG) Console.WriteLine("\n...[PosDefault.getRotationDegree] " + str[i] );
            }
            if (GlobalVar.DEBUG) Console.WriteLine("\n...[PosDefault.getRotationDegree] parsed rotateStr");
            return angles;
        }

        private int getFirstDigitIndex(string line)
        {
            int i = 0;
            for (; line[i] > '9' && i < line.Length - 1; i++) ;

            return i;
        }

        private int getLastDigitIndex(string line)
        {
            int i = line.Length - 1;
            for (; line[i] > '9' && i > 0; i--) ;

            return i;
        }

        #endregion

        /// <summary>
        /// newEntries refers to the same array as oldEntries, so the entries passed in are
        /// overwritten in place and also returned.
        /// </summary>
        private Entry[] getReflection(Entry[] oldEntries)
        {
            Entry[] newEntries = oldEntries;
            for (int i = 0; i < oldEntries.Length; i++)
            {
                double[] temp = oldEntries[i].getXYZpos();
                double[] newTemp = new double[3];
                newTemp[0] = 0-temp[0];
                newTemp[1] = 0-temp[1];
                newTemp[2] = 0-temp[2];
                newEntries[i].setXYZpos(newTemp);
            }
            return newEntries;
        }

    }

  }
