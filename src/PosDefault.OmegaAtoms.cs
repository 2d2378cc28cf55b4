using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace CarbApp
{
    class PosDefault
    {
        // Fields
        private string path;
        private Node[] nodes;
        private Node tempNode;
        public static string[] substituents =  { "CRM", "prot", "PEtN", "P", "NAc", "NAm", "NFoZ", "NFoE", "NDGroA", "NLGroA", "NFo", "NS", "N", "OMe", "Asn", "Ac", "A", "Ser", "S", "Thr"};
        private static int[] defaultSubstPos = { 1, 1, 2, 1, 2, 2, 2, 2, 2, 2, 2, 2, 2, 1, 1, 2, 6, 1, 1, 1 };
        private static string[] digits = { "1", "2", "3", "4", "5", "6", "7", "8", "9" };
        public static string[] NLinkedSubstituents = { "NAc", "NAm", "NFoZ", "NFoE", "NDGroA", "NLGroA", "NFo", "N", "NS", "Asn", "CRM" };

        public static Dictionary<string, string[]> OmegaAtomsRotateWithBond = new Dictionary<string, string[]>()
        {
            {
                "C6",
                new string[]
                {   "H61", "H62",
                    "O6", "HO6",
                    "C7", "H7", "O7", "HO7",
                    "C8", "H8", "O8", "HO8",
                    "C9", "H92", "H91", "O9", "HO9"
                }
            },
            {
                "C7",
                new string[]
                {   "H7", "O7", "HO7",
                    "C8", "H8", "O8", "HO8",
                    "C9", "H92", "H91", "O9", "HO9"
                }
            },
            {
                "C8",
                new string[]
                {   "H8", "O8", "HO8",
                    "H92", // sialic acid
                    "C9", "H91", "O9", "HO9"
                }
            },
            {
                "C9",
                new string[]
                {   "H92", "H91",
                    "O9", "HO9"
                }
            }
        };

        // Constructor
        public PosDefault(Node[] allNodes)
        {
            this.nodes = allNodes;
            this.path = AppDomain.CurrentDomain.BaseDirectory;
        }
       
// checks if a node occurs multiple times in the list of input nodes,
// processes combined residue names (e.g. GlcNAc, Glcb6S, Glcb), 
// and finally sets the default positions

        public bool setDefaultNodePositions()
        {
            string processed="";
            Entry[] entries;
            string invalid = "{";
// first check if it is a repeated residue and if so set entries to corresponding residue
            for (int i = 0; i < this.nodes.Length; i++)
            {
                string nodeName = this.nodes[i].getName();
                int index = processed.IndexOf("[" + nodeName + "]");
                if (index != -1)
                {
                    // is repeated residue type set by processor.cs
                    if (GlobalVar.DEBUG)
                    { Console.WriteLine("\n...[PosDefault.setDefaultNodePositions] Processing repeated residue:" + nodeName); }
                    int last = processed.LastIndexOf(']', index);
                    int pos = int.Parse(processed.Substring(last  + 1, (index - last - 1)));
                    this.nodes[i].setEntries(this.nodes[pos].getEntries());
                    
                    int parentIndex = this.nodes[i].getParentIndex(); 
                    if (this.nodes[i].getParentLink() == this.nodes[parentIndex].getChildLinkWithIndex(i) && this.nodes[i].getName().Equals(this.nodes[parentIndex].getName()))
                    {
                        // if the parent is the same kind of residue, and is connected via the same linkage, then it is a duplicate 
                        // we need to invert all the atom coordinates in the child node
                        Entry[] newEnts = this.getReflection(this.nodes[i].getEntries());
                        this.nodes[i].setEntries(newEnts);

                    }   // else it is a residue binding with two different linkages that just happens to have been mapped to the same file
                        // doesn't need flipped
                    
                }
                else
                {
                    processed +=   i + "[" + nodeName + "]";
                    string filename = this.getFilename(nodeName);
                    if (filename.Equals("NULL"))
                    {   // first case if it is not in the mapping file
                        if (!checkCombined(nodeName))
                        {   // not a composite, so unsupported or invalid
                            invalid += nodeName +",";
                        }
                        else
                        {   // is an addition of one more modifications is a combined case
                            if (GlobalVar.DEBUG)
                            { Console.WriteLine("\n...[PosDefault.setDefaultNodePositions] Processing substituted residue:" + nodeName); }
                            if (!processCombined(i,nodeName))
                            {
                                invalid += nodeName +",";
                                Console.WriteLine("\n...[PosDefault.setDefaultNodePositions]residue found to be invalid = " + nodeName);
                            }
                            
                        }
                    }
                    else
                    {    // normal processing, it is in file
                        if (GlobalVar.DEBUG)
                        { Console.WriteLine("\n...[PosDefault.setDefaultNodePositions] Processing new unsubstituted residue:" + nodeName); }
                        entries = this.getDefault(filename);
                        this.nodes[i].setEntries(entries);
                    }
                }
                
            } 
            
            invalid += "}";
            if (!invalid.Equals("{}"))
            {   // raise exception if any are unsupported monosacharride names
                throw new UnsupportedResidueException("The following residues are not yet supported in CarbBuilder:" + invalid);
            }

            // update all atom id values and residue numbers which are the count
            this.updateAllIds();
            
            return true;
            
        }

  // looks to see if nodeName is a "unexisting" combined residue
        private bool checkCombined(string nodeName)
        {
// first look for substituents in the residue name
            
            if (Regex.IsMatch(nodeName, @"\d")) // matches [0-9]
                return true;
//  look through complicated list of substituents that may not have a number immediately before it.        
            for (int j = 0; j < substituents.Length; j++)
            {
                if (nodeName.IndexOf(substituents[j])!= -1) // is found check for substituents without a digit immediately before it 
                    return true;
                    
            }
                return false;
            
        }

        public static string coreResidue (string nodeName)
        {   // takes a residue code like GlcNAc6Ac and returns GlcNAc, Glc6S returns Glc, Neu5long9lonfoo returns Neu5
            int index;
// look through complicated list of substituents that may not have a number (1-9) immediately before it.  
            // recursively remove them (just in case)
            for (int j = 0; j < substituents.Length; j++)
            {
                if (GlobalVar.DEBUG)
                { Console.WriteLine("\n...[PosDefault.coreResidue ] looking for " + substituents[j]); }
                index = nodeName.IndexOf(substituents[j]);
                while (index != -1) // is found check for substituents without a digit immediately before it 
                {
                    nodeName = nodeName.Substring(0,index) + nodeName.Substring(index+ substituents[j].Length); // remove the substituent
                    index = nodeName.IndexOf(substituents[j]);
                }
            }
// look through digits [1-9] and if there is a number far away from other modifications it will match here and will still be in there
            for (int j = 0; j < digits.Length; j++)
            {
                if (GlobalVar.DEBUG)
                { Console.WriteLine("\n...[PosDefault.coreResidue ] looking for " + digits[j]); }
                index = nodeName.IndexOf(digits[j]);
                while (index != -1) // is found check for substituents without a digit immediately before it 
                {
                    nodeName = nodeName.Substring(0,index) + nodeName.Substring(index+ digits[j].Length); // remove the substituent
                    index = nodeName.IndexOf(digits[j]);
                }
            }
// look for di and tri 
            index = nodeName.IndexOf("tri",System.StringComparison.InvariantCulture);
            while (index != -1)
            {
                nodeName = nodeName.Substring(0, index) + nodeName.Substring(index + 3);
                index = nodeName.IndexOf("tri",System.StringComparison.InvariantCulture);
            }
            index = nodeName.IndexOf("di",System.StringComparison.InvariantCulture);
            while (index != -1)
            {
                nodeName = nodeName.Substring(0, index) + nodeName.Substring(index + 2);
                index = nodeName.IndexOf("di",System.StringComparison.InvariantCulture);
            }
 // patches for stupid glycam nommenclature
            if (nodeName.Equals("aeu"))
                nodeName = "aNeu5Ac";
            else if (nodeName.Equals("aDeu"))
                nodeName = "aDNeu5Ac";
            else if (nodeName.Equals("abe"))
                nodeName = "aAbe";
            else if (nodeName.Equals("aDbe"))
                nodeName = "aDAbe";
            else if (nodeName.Equals("bbe"))
                nodeName = "bAbe";
            else if (nodeName.Equals("bDbe"))
                nodeName = "bDAbe";
            else if (nodeName.Equals("all"))
                nodeName = "aAll";
            else if (nodeName.Equals("aDll"))
                nodeName = "aDAll";
            else if (nodeName.Equals("bll"))
                nodeName = "bAll";
            else if (nodeName.Equals("bDll"))
                nodeName = "bDAll";
            else if (nodeName.Equals("alt"))
                nodeName = "aAlt";
            else if (nodeName.Equals("aDlt"))
                nodeName = "aDAlt";
            else if (nodeName.Equals("blt"))
                nodeName = "bAlt";
            else if (nodeName.Equals("bDlt"))
                nodeName = "bDAlt";
            else if (nodeName.Equals("altd"))
                nodeName = "aAlt6d";
            else if (nodeName.Equals("aDltd"))
                nodeName = "aDAlt6d";
            else if (nodeName.Equals("bltd"))
                nodeName = "bAlt6d";
            else if (nodeName.Equals("bDltd"))
                nodeName = "bDAlt6d";
            else if (nodeName.Equals("ara"))
                nodeName = "aAra";
            else if (nodeName.Equals("aDra"))
                nodeName = "aDAra";
            else if (nodeName.Equals("bra"))
                nodeName = "bAra";
            else if (nodeName.Equals("bDra"))
                nodeName = "bDAra";
            else if (nodeName.Equals("aLne"))
                nodeName = "aLPne";

           
            return nodeName;
        }
// changes a/b to b/a
         public static string flipC1Residue(string nodeName)
         {
             if (nodeName[0] == 'a')
                 nodeName = "b" + nodeName.Substring(1);
             else if (nodeName[0] == 'b')
                 nodeName = "a" + nodeName.Substring(1);


            return nodeName;
        }
        
     
        //This does the processing of the modified residues and is called from the main loop.
        // pass in the residue name that is modified in some way like GlcNAc6S 
        // pass in the position in the residue arrayythat this is set to..
        private bool processCombined(int i, string nodeName)
        {
            this.tempNode = new Node(nodeName);
            
            // now look for any substitutions
            
            if (!this.addSubstituent(nodeName))
            {
                    return false;
            }
            
                         
// delete substituents
            int index,index1;
            for (int j = 0; j < substituents.Length; j++)
            {
                if (GlobalVar.DEBUG)
                    {Console.WriteLine("\n...[PosDefault.processCombined ] looking for " + substituents[j]);}
                index = nodeName.IndexOf(substituents[j],System.StringComparison.InvariantCulture);
                while (index != -1) // is found check for substituents without a digit immediately before it 
                {
                    nodeName = nodeName.Substring(0,index) + nodeName.Substring(index+ substituents[j].Length); // remove the substituent
                    index = nodeName.IndexOf(substituents[j],System.StringComparison.InvariantCulture);
                }
            }
// look for di and tri 
            index = nodeName.IndexOf("tri",System.StringComparison.InvariantCulture);
            while (index != -1)
            {
                nodeName = nodeName.Substring(0, index) + nodeName.Substring(index + 3);
                index = nodeName.IndexOf("tri",System.StringComparison.InvariantCulture);
            }
            index = nodeName.IndexOf("di",System.StringComparison.InvariantCulture);
            while (index != -1)
            {
                nodeName = nodeName.Substring(0, index) + nodeName.Substring(index + 2);
                index = nodeName.IndexOf("di",System.StringComparison.InvariantCulture);
            }

 
 // check for compound substituents
           index1 = nodeName.IndexOf("SO3", System.StringComparison.InvariantCulture);
            if (index1 != -1)
            {
                nodeName = this.addSubstituent(nodeName, nodeName[index1 -1] + "SO3");
                if (nodeName.Equals("fail"))
                {
                    return false;
                }
            }

            

             // set the node entries to tempNode entries

            this.nodes[i].setEntries(this.tempNode.getEntries());

            return true;
        
        }

        // IUPAC names like rha4S or 2SO3 are kind of backwards to see where to put the substituent for the ending digit   However
        // the underscore like Rha_4S determines the prior base, and then you add the digits 
        // In IUPAC trisulfated E would be A(4S,6S)2S this determines the number of digits 
        // but passes in just 4S 6S 2S to addSubstituent
        // GLYCOPROTENINS can eb a little wier rha3S12 for instance
        
        private string getLastSubName(string digit, string nodeName)
        {   
            string name;
            int temp1 = nodeName.IndexOf(digit) + 1;
            name = nodeName.Substring(temp1); // this assumes the preceeding alpha character is a number
            
            for(int i = temp1 + 1; i < nodeName.Length; i++){
                if (nodeName[i] >= 'A' && nodeName[i] <= 'Z') // all upper it ended after previous number with a "_"
                    {
                        name = nodeName.Substring(temp1,i - temp1);
                        this.nodes[0].setName(this.nodes[0].getName() + nodeName.Substring(i));
                        return name;
                    }
                
            }
            return name;
        }

        private string addSubstituent(string nodeName,string subName) // handles the single SO3 combo substituent
        {  
            string remains;
            // check that SO3 appears
            if(nodeName.IndexOf(subName, System.StringComparison.InvariantCulture) == -1) return nodeName;
            if(!this.addSubWithDigit(nodeName,subName)) // this adds all the substituents ot the structure
                return "fail"; // this stops the processing and returns to the main loop
            // remove the matched characters from the residue name so they will not be processed again
            remains = this.deleteSubFromNodename(nodeName, subName);
            return remains;

        }
// looks through the input nodeName for the /d or /d,d the
// pattern specifying that d is where subName is to be placed 
        private bool addSubWithDigit(string nodeName, string subName)
        {
            char charDigit; 
            int childLinkage;
            // start at the point in the string where subName appears
            int index = nodeName.IndexOf(subName, System.StringComparison.InvariantCulture);

            // scan backwards
            charDigit = nodeName[index];
            while (charDigit >= '0' && charDigit <= '9'){ // is a digit added digit points to
           // add a derivative to child linkage d
                childLinkage = int.Parse(charDigit.ToString());
                if(GlobalVar.DEBUG)
                { Console.WriteLine("\n...[PosDefault.addSubWithDigit ] adding" + subName); }
                   if(!this.addDerivative(subName.Substring(1), childLinkage)) 
                       return false;   
                
                //look at previous three chars to see if it is apparently multiply substituted
                index -= 2;
                if (nodeName[index+1] == ',')
                    charDigit = nodeName[index];
                else
                    charDigit = nodeName[index+1];
                        
            }
            
            return true;
        }
/* after that section has been found with a digit in front of it
 * delete this from the nodeName so it will not be matched again 
 * example HexatriNAc5SO3N - one SO3 is see first but remove all and 
 * reserve the remainder as the new starting nodeName should be
 * HexatriNAc5
 */
        private string deleteSubFromNodename(string nodeName, string subName)
        {
            char charDigit; 
            int index = nodeName.IndexOf(subName);
            
            // scan backwards
            charDigit = nodeName[index];
            while (charDigit >= '0' && charDigit <= '9')
            { // is a digit added digit points to
                // subtract from index the three extra characters
                index -= 2;
                if (nodeName[index + 1] == ',')
                    charDigit = nodeName[index];
                else
                    charDigit = nodeName[index + 1];
            }
            //cut the new node name there
            nodeName = nodeName.Substring(0, index+2);
            return nodeName;
        }



// this does the literal processing of the substituents for a specific node name 
        // it looks for a substituent, adds it to the spcified position and then removes
        // that capital letter from the residue name so that it will not be matched again.
        private bool addSubstituent(string residueName)
        {   
            int childLinkage = 2;
            string substName = "NULL";
            int index = -1;
            if (GlobalVar.DEBUG)
            { Console.WriteLine("\n...[PosDefault.AddSubstituent] in call addSubstituent(" + residueName + ")"); }

            // pass back if no residue name
            if (residueName == "")
                return true;

            // see if there is a file corresponding to the name 
            string filename = this.getFilename(residueName);
            if (!filename.Equals("NULL")) // added entire residue
            {
                if (GlobalVar.DEBUG)
                {
                    Console.WriteLine("\n...PosDefault.AddSubst] Reading configuration file for " + residueName+" : " + filename);
                }
                Entry[] entries = getDefault(filename);
                this.tempNode.setEntries(entries);
                this.tempNode.setName(residueName);
                // no need to do anything else
                return true;
            }
            else
            {  
                if (GlobalVar.DEBUG)
                {
                    Console.WriteLine("\n...PosDefault.addSubstituent] No configuration file for " + residueName+" : " + filename);
                }                
                if (GlobalVar.DEBUG)
                {
                    Console.WriteLine("\n...PosDefault.addSubstituent] will look for individual files ");
                    Console.WriteLine("\n...looking for substituents to remove");
                }
                // check for occurrences of substituents

                // look through the list of substituents for the first match in the residue name
                // it will try to match NAc before Ac for "NAc" because that is earlier in the array of substituents
                for (int j = 0; j < substituents.Length; j++)
                {
                    string temp = residueName.Substring(5);// look only after the parent residue name
                    if (GlobalVar.DEBUG)
                    { Console.WriteLine("\n...[PosDefault.addSubstituent] looking for " + substituents[j] + " in " + temp); } 
                   substName = "NULL"; // reset the substituent name

                   index = temp.IndexOf(substituents[j]); // start after the parent resdiue name
                   if (index != -1) // is found
                   {
                       index += 5; // reset from start of substituent name
                       if (GlobalVar.DEBUG)
                       { Console.WriteLine("\n...[PosDefault.addSubstituent] found " + substituents[j] + " at pos " + index); } 
                        // mark substituent name to pass on
                        substName = substituents[j];
                        // find out what the substituent is and what position it attaches to
                        
                         // remove the substituent from the residue name
                        if(GlobalVar.DEBUG)
                            {Console.WriteLine("\n...[PosDefault.addSubstituent] " + residueName.Substring(0, index));}
                        if(GlobalVar.DEBUG)
                            {Console.WriteLine("\n...[PosDefault.addSubstituent] " + substituents[j].Length);}
                        residueName = residueName.Substring(0, index) + residueName.Substring(index + substituents[j].Length);
                        
                        // set default child linkage from mapping file
                        childLinkage = defaultSubstPos[j];
                        if (char.IsDigit(residueName[index - 1])) // there is a digit before this capital letter set by calling method as necessary
                        {
                            childLinkage = int.Parse(residueName[index - 1].ToString()); // this does not clear the entire digit
                            if (GlobalVar.DEBUG)
                            { Console.WriteLine("\n...[PosDefault.addSubstituent] found new childLinkage =  " + childLinkage); }
                            if (GlobalVar.DEBUG)
                            { Console.WriteLine("\n...[PosDefault.addSubstituent] residueName was =  " + residueName); }
                            residueName = residueName.Substring(0, index - 1) + residueName.Substring(index);
                            if (GlobalVar.DEBUG)
                            { Console.WriteLine("\n...[PosDefault.addSubstituent] residueName now =  " + residueName); }
                        }
                        if (childLinkage == 6)
                        {
                            if (residueName.IndexOf("Qui",System.StringComparison.InvariantCulture) != -1 || residueName.IndexOf("Rha",System.StringComparison.InvariantCulture) != -1 || residueName.IndexOf("Fuc",System.StringComparison.InvariantCulture) != -1)
                            {
                                if (GlobalVar.DEBUG)
                                { Console.WriteLine("\n...[PosDefault.addSubstituent] 6-linkage on " + residueName + " detected"); }
                                throw new InvalidLinkageException("Cannot add substituent to position 6 in residue " + residueName + " - 6-deoxy residue.");
                            }
                        }
     // do it backasswards recursion  for dual position entities like NS#Ac or NAc#Ac
                        //it knows to stop when the residueName no lonnger contains any +
                        if (GlobalVar.DEBUG)
                        { Console.WriteLine("\n...[PosDefault.addSubstituent] recursive call - addSubstituent(" + residueName + ")"); }
                        if (!this.addSubstituent(residueName))
                        {
                            return false;
                        }
                        if (GlobalVar.DEBUG)
                        { Console.WriteLine("\n...[PosDefault.addSubstituent] recursive call end - addSubstituent(" + residueName + ")"); }
                        // at bottom of the recursion after all N#Ac cleaned out
                        // add the current substituent
                        if (GlobalVar.DEBUG)
                        { Console.WriteLine("\n...[PosDefault.addSubstituent] adding " + substituents[j] + " at pos " + childLinkage); }
                            
                        if(substituents[j].Equals("A") && childLinkage != 6)
                            throw new InputFormatException("Subsituent 'A' must be at position 6");


                        return this.addDerivative(substName, childLinkage);
                  }  
                }
                return false;
            }
        }

        // assumes that we are adding a derivative to a tempNode structure (which was built using recursion)
        // we start with this tempNode and conect it to the correct residue
        private bool addDerivative(string substName, int childLinkage)
        {
            int parentLinkage;
            double[] rotateDegree;
            string ringPos;
            Node derivativeNode;
            if (GlobalVar.DEBUG)
            {
                Console.WriteLine("\n...[PosDefault.addDerivative] Starting to add derivative, name = " + substName);
            }
            if (substName.Length == 1 && !substName.Equals("P") && !substName.Equals("N") && !substName.Equals("A")
                && !substName.Equals("S")) // single atom derivative, not a N not an A and not an S
            { // only need to replace
                tempNode.resetAtomName("HO" + childLinkage, substName + childLinkage);
                if (GlobalVar.DEBUG)
                {
                    Console.WriteLine("\n...[PosDefault.addDerivative] Replacing single atom derivative ");
                }
            }
            else
            { // need to attach a new node, and set some attachment points to the new molecule
                // first fix single characters to their file names (prepend with capital P and S)
                if (substName.Length == 1)
                { // need to prepend with capital letter for acidic or S for sulphate
                    if (substName.Equals("P"))
                    {
                        substName = "PO4";
                    }
                    else if (substName.Equals("S"))
                    {
                        substName = "SO4";
                    }
                }
                derivativeNode = new Node(substName);
                string filename = this.getFilename(substName);
                if (filename.Equals("NULL"))
                {
                    throw new MissingTemplateFileException("\n No configuration file found for substituent " + substName);
                }
                if (GlobalVar.DEBUG)
                {
                    Console.WriteLine("\n...[PosDefault.addDerivative] Reading configuration file for derivative " + substName + " : " + filename);
                }

                Entry[] entries = getDefault(filename);
                derivativeNode.setEntries(entries);
                parentLinkage = 77; // need a flag
            // choose the default in the config file unless this for a residue
                
             // set up adjacent linkage 
                if (substName.Equals("A"))
                { // specific handling for A parent - delete O-, and child attached atoms
                    if (childLinkage != 6)
                        throw new InputFormatException("Subsituent 'A' must be at position 6");
                    tempNode.deleteAtom(6, "O");
                    tempNode.deleteAtom(6, "HO");
                    tempNode.deleteAtom(61, "H");
                    tempNode.deleteAtom(62, "H");

                }
                else if (substName.Equals("prot"))
                {
                    if (GlobalVar.DEBUG)
                    {
                        Console.WriteLine("\n...[PosDefault.addDerivative] Special case protein fixing lysine ");
                    }
                }
                else
                {
                    tempNode.deleteAtom(childLinkage,"HO");
                }
                // choose the derivative angle from the mapping file

                if (GlobalVar.DEBUG)
                {
                    Console.WriteLine("\n...[PosDefault.addDerivative] getting angles from file calling PosProcessor.getAnglesFromFile (substName, parentLinkage, \"All\", childLinkage)");
                }
                ringPos = PosProcessor.getAnglesFromFile(substName, parentLinkage, "All", childLinkage);
                if (GlobalVar.DEBUG)
                {
                    Console.WriteLine("\n...[PosDefault.addDerivative] rotating " + substName + " at " + parentLinkage + " and " + childLinkage + " by " + ringPos);
                }

                rotateDegree = getRotationDegree(ringPos);
                
                if (GlobalVar.DEBUG)
                {
                    Console.WriteLine("\n...[PosDefault.addDerivative] connecting and bending " + derivativeNode.getName() + " at column " + parentLinkage + " and  " + tempNode.getName() + " at  position " + childLinkage);
                }

                derivativeNode = Connecting.bondNodes(derivativeNode, parentLinkage, tempNode, childLinkage);
                if (GlobalVar.DEBUG)
                {
                    Console.WriteLine("\n...[PosDefault.addDerivative] rotating " + derivativeNode.getName() + " to phi=" + rotateDegree[0] + ", psi=" + rotateDegree[1]);
                }
                
                // the three residues/derivative are:
                //     tempNode.getName() <=== parentNode
                //     derivativeNode[name?] <=== currentNode 
                //     tempNode <=== childNode

                // rotate the derivative so that it is in phi,psi position
                derivativeNode = rotatePhi(tempNode, childLinkage, derivativeNode, parentLinkage, rotateDegree[0]);
                derivativeNode = rotatePsi(tempNode, childLinkage, derivativeNode, parentLinkage, rotateDegree[1]);
                
                
                
                string name = tempNode.getNodeAbbrev();
                if (!substName.Equals("CRM") && !substName.Equals("prot"))
                { // don't do it for complex glycosylation
                        if (GlobalVar.DEBUG)
                        {
                            string str = derivativeNode.getNodeAbbrev();
                            Console.WriteLine("\n...[PosDefault.addDerivative] changing total resname from " + str + " to " + name);
                        }
                    derivativeNode.updateNodeAbbrev(name);
                }
                // remove the oxygen in the attaching linkage
                if (GlobalVar.DEBUG)
                {
                    Console.WriteLine("\n...[PosDefault.addDerivative] after rotation, deleting linkage atom in " + derivativeNode.getName());
                }
                if(NLinkedSubstituents.Contains(substName))
                    tempNode.deleteAtom(childLinkage,"O"); // orrr its multifunctional like N can be ...NA_Ac><Man
                else if(substName.Equals("A"))
                    tempNode.deleteAtom(childLinkage,"C"); // only on childLinkage 6
                else
                
                if (substName.Equals("PO4") || substName.Equals("PEtN")|| substName.Equals("SO4"))
                {
                    derivativeNode.deleteAtom(1, "O");
                }
                else if (!substName.Equals("prot"))
		        derivativeNode.deleteAtom(parentLinkage, "O");

		entries = derivativeNode.getEntries();
                tempNode.extendEntries(entries); // just adds it all to the end of the array
            }

            if (tempNode.checkChildLinkageExist(childLinkage))
            {
                return false;

            }
                 tempNode.setChild(0, childLinkage);
            
            return true;

        }

        
        // reads one residue into memory as an entry array
        public Entry[] getDefault(string filename)
        { 
            List<Entry> list = new List<Entry>();
            string text = "empty";
            Entry[] array;
            StreamReader streamReader = new StreamReader(this.path + "structureFile" + Path.DirectorySeparatorChar + filename);
            if (GlobalVar.DEBUG)
            {
                Console.WriteLine("\n...[PosDefault.getDefault] Reading configuration file: " + filename);
            }
            while (!text.Equals("END") && !streamReader.EndOfStream)
            {
                text = streamReader.ReadLine();
                if (!text.Equals("END"))
                {
                    Entry item = new Entry(text);
                    list.Add(item);
                }
            }
            array = list.ToArray();
            streamReader.Close();
            if (GlobalVar.DEBUG)
            {
                Console.WriteLine("1st line in file = " + array[0].toString());


            }
            return array;
        }

//  look for the PDB file corresponding to the residue name
// go through mapping.txt - starting the first time
        private string getFilename(string nodename)
        {
            if ( nodename.Equals("")){
                Console.WriteLine("Invalid  NULL node name!");
                return "NULL";
            }
            StreamReader streamReader = new StreamReader(this.path
                + Path.DirectorySeparatorChar + "structureFile" + Path.DirectorySeparatorChar + "mapping.txt");
            while (!streamReader.EndOfStream)
            {
                string[] splitStr = streamReader.ReadLine().Split(' ');
                if (splitStr[0].Equals(nodename))
                {
                    streamReader.Close();
                    return splitStr[1];
                }
            }
            streamReader.Close();
            return "NULL";  // stared at each file and not found
        }
        
        public void updateAllIds()
        {
            int counter = 1;
            long residueNumber = 0;
            for (int i = 0; i < this.nodes.Length; i++)
            { // for all nodes

                Entry[] entries = this.nodes[i].getEntries();
                for (int j = 0; j < entries.Length; j++)
                {   // for all entries in that node
                    entries[j].updateIdAndRes(counter, residueNumber);
                    counter++;
                }
                this.nodes[i].setEntries(entries);
                residueNumber++;
            }
        }
        public Node[] getDefaultPosition()
        {
            return this.nodes;
        }

        // Methods
        private Node rotatePhiPsi(Node currentNode, int parentLinkage, Node parentNode
                                        , int childLinkage, double[] rotateDegree, string[] linkageAtomNames)
        {
            if (GlobalVar.DEBUG)
            {
                Console.WriteLine("\n...[PosDefault.rotatePhiPsi]:  ");
            }
            double psiDiff;

            psiDiff = Connecting.getPsiDiff(currentNode, parentLinkage, parentNode, childLinkage);
            if (GlobalVar.DEBUG)
            {
                Console.WriteLine("\n...[PosDefault.rotatePhiPsi] psiRad= " + Rotation.getDeg(psiDiff));
            }
            currentNode = Connecting.rotateToPsiAxis(currentNode, parentLinkage, parentNode, childLinkage, psiDiff, rotateDegree[1]);

            // rotate to phi angle
            double phiRad = Connecting.getPhiDiff(currentNode, parentLinkage, parentNode, childLinkage);
            if (GlobalVar.DEBUG)
            {
                Console.WriteLine("\n...[PosDefault.rotatePhiPsi] phiRad= " + phiRad);
            }
            currentNode = Connecting.rotateToPhiAxis(currentNode, parentLinkage, parentNode, childLinkage, phiRad, rotateDegree[0]);
            return currentNode;
        }

        private Node rotatePsi(Node currentNode, int parentLinkage, Node parentNode
                                        , int childLinkage, double rotateDegree, double j = 0)
        {
            if (GlobalVar.DEBUG)
            {
                Console.WriteLine("\n...[PosDefault.rotatePsi] finding required Psi rotation:  ");
            }
            try
            {
                // rotate to psi angle
                double psiRad = Connecting.getPsiDiff(currentNode, parentLinkage, parentNode, childLinkage);
                if (GlobalVar.DEBUG)
                {
                    Console.WriteLine("\n...[PosDefault.rotatePsi] psiRad= " + Rotation.getDeg(psiRad));
                }
                Node tempCurrentNode = Connecting.rotateToPsiAxis(currentNode, parentLinkage, parentNode, childLinkage, psiRad, rotateDegree + j);

                psiRad = Connecting.getPsiDiff(currentNode, parentLinkage, parentNode, childLinkage);
                if (GlobalVar.DEBUG)
                {
                    Console.WriteLine("\n...[PosDefault.rotatePsi] after rotation psiRad= " + Rotation.getDeg(psiRad) + " - goal was " + rotateDegree);
                }
                return tempCurrentNode;
            }
            catch (EmptyAtomNameException)
            {
                if (GlobalVar.DEBUG)
                {
                    Console.WriteLine("\n...[PosDefault.rotatePsi] Atom missing in psi angle specfication ");
                }
                return parentNode;
            }


        }
        private Node rotatePhi(Node currentNode, int parentLinkage, Node parentNode
                                        , int childLinkage, double rotateDegree, double j = 0)
        {
            if (GlobalVar.DEBUG)
            {
                Console.WriteLine("\n...[PosDefault.rotatePsi] finding required Phi rotation:  ");
            }
            try
            {
                // rotate to phi angle
                double phiRad = Connecting.getPhiDiff(currentNode, parentLinkage, parentNode, childLinkage);
                if (GlobalVar.DEBUG)
                {
                    Console.WriteLine("\n...[PosDefault.rotatePhi] phiRad= " + Rotation.getDeg(phiRad));
                }
                Node tempCurrNode = Connecting.rotateToPhiAxis(currentNode, parentLinkage, parentNode, childLinkage, phiRad, rotateDegree + j);
                phiRad = Connecting.getPhiDiff(currentNode, parentLinkage, parentNode, childLinkage);
                if (GlobalVar.DEBUG)
                {
                    Console.WriteLine("\n...[PosDefault.rotatePhi] after rotation phiRad= " + Rotation.getDeg(phiRad) + " - goal was " + rotateDegree);
                }
                return tempCurrNode;
            }
            catch (EmptyAtomNameException)
            {
                if (GlobalVar.DEBUG)
                {
                    Console.WriteLine("\n...[PosDefault.rotatePsi] Atom missing in psi angle specfication ");
                }
                return parentNode;
            }
        }

        private double[] getRotationDegree(string rotateStr)
        {
            
            rotateStr = rotateStr.Substring(2);
            if (GlobalVar.DEBUG)
            {
                Console.WriteLine("\n...[PosDefault.getRotationDegree] rotateStr= " + rotateStr);
            }
            string[] rotateStrArr = rotateStr.Split(',');
            if (PosProcessor.getRandom())
            {
                    Random randValue=new Random();
                    if (GlobalVar.DEBUG)
                    {Console.WriteLine("\n...[PosDefault.getRotationDegree] getting random value for derivative angles");}
                    int value = randValue.Next(0, rotateStrArr.Length);
                    if (GlobalVar.DEBUG)
                        { Console.WriteLine("\n...[PosDefault.getRotationDegree] value pos is " + value + " out of " + rotateStrArr.Length.ToString()); }
                    Console.WriteLine("\n... Connecting substitution to residue with dihedral angles: " + rotateStrArr[value]);
                    rotateStrArr = rotateStrArr[value].Split(' ');
                    
            } else{
                Console.WriteLine("\n... Connecting substitution to residue with dihedral angles: " + rotateStrArr[0]);
            rotateStrArr = rotateStrArr[0].Split(' ');
            if (GlobalVar.DEBUG)
            {
                Console.WriteLine("\n...[PosDefault.getRotationDegree] getting first value for derivative angles");
            }
            }
            if (GlobalVar.DEBUG)
            {
                Console.WriteLine("\n...[PosDefault.getRotationDegree] split successfully");
            }
            double[] result = new double[3];
            for (int i = 0; i < rotateStrArr.Length; i++)
            {
                result[i] = int.Parse(rotateStrArr[i]);
                if (GlobalVar.DEBUG)
                {
                    Console.WriteLine("\n...[PosDefault.getRotationDegree] " + rotateStrArr[i]);
                }
            }
            if (GlobalVar.DEBUG)
            {
                Console.WriteLine("\n...[PosDefault.getRotationDegree] parsed rotateStr");
            }
            return result;
        }
       
        private int getFirstDigitIndex(string line)
        {
            int j;
            for (j = 0; j < line.Length - 1; j++)
            {
                if (line[j] > '9')
                {
                    continue;
                }
                break;
            }
            return j;
        }

        private int getLastDigitIndex(string line)
        {
            int j;
            for (j = line.Length - 1; j > 0; j--)
            {
                if (line[j] > '9')
                {
                    continue;
                }
                break;
            }
            return j;
        }

        private Entry[] getReflection(Entry[] oldEntries)
        {   // invert all atoms through the origin by multiplying X, Y and Z by -1
           
            Entry[] newEntries=oldEntries;
            for (int i = 0; i < oldEntries.Length; i++)
            {
                double[] xyzPos = oldEntries[i].getXYZpos();
                double[] newXYZ = new double[3];
                newXYZ[0] = 0 - xyzPos[0];
                newXYZ[1] = 0 - xyzPos[1];
                newXYZ[2] = 0 - xyzPos[2];
                newEntries[i].setXYZpos(newXYZ);
            }
            return newEntries;
        }
    }
}
