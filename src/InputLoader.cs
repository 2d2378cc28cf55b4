/*
 * Parses one text term describing a chain of residues into a flat array of Node structs and checks
 * every linkage position against the residue name. processInput splits the term on '-' and starts
 * from the last token, the reducing end, which it stores at index 0; it then walks back toward the
 * first token, so array index grows away from the reducing end. Bracket characters move a level
 * counter, and that counter decides which earlier node each residue hangs from. For a repeated
 * term the first unit is built once, and processRepeat copies it into the rest of the array,
 * shifting parent and child indices. Callers read the finished array through getNodes after
 * processInput returns.
 */
using System;
using System.Linq;

namespace CarbApp
{
    class InputLoader
    {
        /// <summary>
        /// Residues in build order: index 0 is the reducing end and higher indices lie further from
        /// it; the length is size times repeat.
        /// </summary>
        private Node[] nodes;
        /// <summary>
        /// Number of '-' separated tokens in one unit, which is also the index offset between
        /// matching residues of consecutive repeat copies.
        /// </summary>
        private int size;
        /// <summary>
        /// Stays 1 unless the term starts with '-'; any other value makes processInput give residue
        /// 0 a parent link and call processRepeat.
        /// </summary>
        private int repeat = 1;

        public InputLoader() { }

        //   'input' -- is single "term" with variables/repeat parameters already processed.
        //   If user is supplied a text file that contains *many* different polysaccharide structures,
        //      the "if (process_repeat)" should be cleaned out or modified, because that draws on the 'repeat' variable.   
        public bool processInput(string input, int repeatNumber)
        {
            // Worked example: for "aDGlcp(1->4)bDGlcp" the split gives "aDGlcp(1" and ">4)bDGlcp".
            // The last token becomes nodes[0], named bDGlcp, with child 1 at position 4, and the
            // loop then makes nodes[1], named aDGlcp, with parent 0 through its trailing 1. The
            // method returns true or throws. noParentRes is cleared when the reducing-end token
            // has no '['; it then selects '(' rather than '[' as the name end for every token in
            // the loop.
            bool noParentRes = true;
            // taking out variables in curly braces:
            string vars = "false";
            // A leading '{' marks a block: the text after the first '}' is kept in vars and
            // appended to the reducing-end name at the end, while the text inside the braces
            // becomes the term to parse. The value "false" in vars means there was no block.
            if (input[0] == '{')
            {
                vars = input.Substring(input.IndexOf('}') + 1);
                input = input.Substring(1, input.IndexOf('}') - 1);
            }
            // setting number of repeat:
            if (input[0] == '-')
            {
                // A leading '-' marks a repeating unit: the leading '-' and the last two
                // characters are cut off, and the array is sized for repeatNumber copies.
                input = input.Substring(1, input.Length - 3);
                repeat = repeatNumber;
            }
            // Tokens after the first start with '>' and a one-digit position on their own residue,
            // where the token to their left attaches; a token's last character is the position
            // that residue uses toward its parent, as in ">4)bDGlcp(1".
            string[] tokens = input.Split('-');
            size = tokens.Length;
            nodes = new Node[size * repeat];

            Console.WriteLine("==================================================");
            Console.WriteLine("... Input string is " + input);
            if (GlobalVar.DEBUG)
                Console.WriteLine("... [InputLoader.ProcessInput] length = " + nodes.Length + ", non_repeat length = " + size);

            // Assumption: polysaccharides have one reducing end only! 
            string node = tokens[size - 1];
            // Without a '[' in the reducing-end token, the name runs from after the
            // three-character ">a)" prefix up to the last '(' if there is one; with a '[', it ends
            // at the last '['.
            int bracketIndex = node.LastIndexOf('[');

            if (bracketIndex == -1)
            {
                noParentRes = false;
                // nodes.Length is 1 only for a single-residue term that is not repeated; that
                // token has no ">a)" prefix, so nothing is cut from the front.
                if (nodes.Length != 1)
                    node = node.Substring(3);
                if (node.LastIndexOf("(") != -1)
                    node = node.Substring(0, node.LastIndexOf("("));
            }
            else
            {
                if (nodes.Length != 1)
                    node = node.Substring(3, bracketIndex - 3);
                else
                    node = node.Substring(0, bracketIndex);
            }
            if (GlobalVar.DEBUG)
                Console.WriteLine("... [InputLoader.ProcessInput] node[0] = " + node);

            // level tracks branch depth: a ']' at the start of a name raises it for the residues
            // that follow, and a '[' lowers it. Residue 0 itself always gets level 0.
            int level = 0;
            // checking if node is a child node:
            if (node.IndexOf(']') != -1)
            {
                node = node.Substring(1);
                level++;
            }
            // Array elements of a struct type are variables, so the setter calls below change
            // nodes[0] in place.
            nodes[0] = new Node(node);
            nodes[0].setLevel(0);
            int linkage = 0;
            // repeat residue linkages:
            if (repeat != 1)
            {
                if (GlobalVar.DEBUG)
                    Console.WriteLine("... [InputLoader.ProcessInput] repeat selected. ");
                // In a repeat, the reducing residue's own trailing character gives its link to the
                // last residue of the previous copy.
                int lastCharIndex = tokens[size - 1].Length - 1;

                //  --- for repeat residues, need to manually add glicosidic bonds: last residue of non-repeat to first residue of repeat
                if (tokens[size - 1][lastCharIndex] == 'O')
                {
                    if (GlobalVar.DEBUG)
                        Console.WriteLine("... [InputLoader.ProcessInput] Posphate linkage in last residue noted. ");
                    // IndexOf returns -1 when there is no 'P', so this test rejects a missing P as
                    // well as a P in the first four characters. 79 is the position value this code
                    // stores for an 'O' linkage.
                    if (node.IndexOf("P", System.StringComparison.InvariantCulture) < 4)
                        throw new System.InputFormatException("The node " + node + " has to contain phosphate (P) for 'O' linkage!");
                    linkage = 79;
                }
                else
                    linkage = int.Parse((tokens[size - 1][lastCharIndex]) + string.Empty);
                if (GlobalVar.DEBUG)
                    Console.WriteLine("... [InputLoader.ProcessInput] parent linkage set = " + linkage);
                // Parent index -1 stays on residue 0; processRepeat gives the copy at slot size a
                // real parent and reuses this parentLink.
                nodes[0].setParent(-1, linkage);
            }

            int ind = 1;
            // first node linkage:
            // The tokens[size-1][0] scans for the first glicosidic bond in the string.
            //   ind is the index of the next residue in the list after the first one (ind=0).
            if (nodes.Length > 1) //if it's a monosacharride continue to loop below: for (int i = size - 2; i >= 0; i--)
            {
                // Every multi-residue term needs the reducing token to begin with '>' followed by
                // its position; only one character is read, so the position is a single digit.
                if (tokens[size - 1][0] != '>')
                    throw new System.InputFormatException("Missing '>' for linkages between residues!");
                // For a reducing residue named exactly Asn, Thr or Ser, the digit after '>' is
                // ignored and the position is fixed to 4 or 3.
                if (nodes[0].getName().Equals("Asn"))
                {
                    linkage = 4;
                }
                else if (nodes[0].getName().Equals("Thr") || nodes[0].getName().Equals("Ser"))
                {
                    linkage = 3;
                }
                else if ((tokens[size - 1][1]) == 'O')
                {
                    if (node.IndexOf("P", System.StringComparison.InvariantCulture) < 4)
                        throw new System.InputFormatException("The node " + node + " has to contain phosphate (P) for 'O' linkage!");
                    linkage = 79;
                    if (GlobalVar.DEBUG)
                        Console.WriteLine("...[InputLoader.ProcessInput] phosphate (P)linkage detected");
                }
                else
                    // casts the char to an int and sets it as linkage 
                    linkage = int.Parse((tokens[size - 1][1]) + string.Empty);

                // checkChildLinkageExist throws if this position is already the parent link or a
                // child link and otherwise returns false, so the usual path records child 1 at
                // this position through setChild.
                if (nodes[0].checkChildLinkageExist(linkage))
                {
                    if (nodes[0].getChildLinkWithIndex(ind) != linkage)
                        throw new System.InputFormatException("Linkage not possible.");
                }
                else
                    nodes[0].setChild(ind, linkage);

                // The check runs after the child has been recorded; an invalid position throws
                // here and leaves the array only partly filled.
                bool validLinkage = checkLinkageCorrect(node, linkage);
                if (!validLinkage)
                    throw new System.InputFormatException("... Linkage not possible.");
            }

            // flagLevel holds the token index just before a "][" residue. When the loop reaches
            // that index, the residue there is raised one level and the counter is restored, so
            // the drop lasts for one residue only.
            int flagLevel = -1;
            // starting at size - 2 assumes that polysaccharide has one reducing end.
            for (int i = size - 2; i >= 0; i--)
            {
                node = tokens[i];
                // start is -1 for the first token, which has no ">a)" prefix, so the substring
                // then begins at index 0.
                int start = node.IndexOf(')');
                // if it is reducing end, remove the abbv part
                if (noParentRes)
                    node = node.Substring(start + 1, node.LastIndexOf('[') - start - 1);
                else
                    node = node.Substring(start + 1, node.LastIndexOf('(') - start - 1);

                nodes[ind] = new Node(node);
                nodes[ind].setLevel(level);
                // Each bracket case strips its bracket characters, moves level, and calls setName,
                // because the node was created from the unstripped text.
                if (node.IndexOf("][", System.StringComparison.InvariantCulture) != -1)
                {
                    node = node.Substring(2);
                    nodes[ind].setName(node);
                    level--;
                    flagLevel = i - 1;
                }
                if (node.IndexOf(']') != -1)
                {
                    node = node.Substring(1);
                    nodes[ind].setName(node);
                    level++;
                }
                if (node.IndexOf('[') != -1)
                {
                    node = node.Substring(1);
                    nodes[ind].setName(node);
                    level--;
                }

                // "[" indicates child residue! (e.g. in Neu5)
                if (i != 0 || repeat != 1)
                {// if monosaccharide skip to 'for' loop below ("if i!=0" will short circuit in the case of a monosaccharide.)
                    // The enclosing condition skips the first token unless repeating, since no
                    // residue lies beyond it. Tokens containing '[' add no forward link here;
                    // otherwise the digit after '>' is the position at which slot ind+1 attaches
                    // to this residue.
                    if (tokens[i].IndexOf('[') == -1)
                    {
                        if (tokens[i][0] != '>')
                            throw new System.InputFormatException("Syntax error! Missing '>' between linkages around the " + i + "th node!");
                        if (tokens[i][1] == 'O') // this is the  phosphate linkage 'O' to  "->"
                        {
                            if (node.IndexOf("P") < 4)
                                throw new System.InputFormatException("The node " + node + " has to contain phosphate (P) for 'O' linkage!");
                            linkage = 79;
                            Console.WriteLine("...[InputLoader.ProcessInput] phosphate (P)linkage detected");
                        }
                        else
                            linkage = int.Parse(tokens[i][1] + string.Empty);

                        bool validLinkage = checkLinkageCorrect(node, linkage);
                        if (!validLinkage)
                            throw new System.InputFormatException("Invalid linkage.");
                        // As for residue 0, a duplicate position throws inside
                        // checkChildLinkageExist; otherwise slot ind+1 is registered as a child
                        // before that residue has been built.
                        if (nodes[ind].checkChildLinkageExist(linkage))
                        {
                            if (nodes[ind].getChildLinkWithIndex(ind + 1) != linkage)
                                throw new System.InputFormatException("Linkage not possible.");
                        }
                        else
                            nodes[ind].setChild(ind + 1, linkage);
                    }
                }

                // The token's last character is this residue's link toward its parent, for example
                // 1 in "aDGlcp(1".
                int lastCharIndex = tokens[i].Length - 1;

                //  --- this is for the linkage between previous residue from repeat section with present residue
                if (tokens[i][lastCharIndex] == 'O')
                {
                    if (node.IndexOf("P") < 4)
                        throw new System.InputFormatException("The node " + node + " has to contain phosphate (P) for 'O' linkage!");
                    linkage = 79;
                    if (GlobalVar.DEBUG)
                        Console.WriteLine("...[InputLoader.ProcessInput] phosphate (P)linkage detected");
                }
                else
                {
                    linkage = int.Parse(tokens[i][lastCharIndex] + string.Empty);
                }
                //  *** note this is where the parent glycosidic bond is set
                int prev = ind - 1;

                // Children without & with brackets need comparison:
                if (nodes[ind].getLevel() >= nodes[prev].getLevel())
                {
                    // At the same or a deeper level, the parent is simply the previous slot, which
                    // already listed this slot as a child in the step before.
                    if (nodes[ind].checkParentLinkageExist(linkage))
                        throw new System.InputFormatException("Invalid linkage to parent.");
                    nodes[ind].setParent(ind - 1, linkage);
                }
                else
                {
                    // At a shallower level, walk back to the nearest earlier residue whose level
                    // is not above this one, stopping at slot 0, and make it the parent.
                    for (; prev != 0 && nodes[ind].getLevel() < nodes[prev].getLevel(); prev--) ;
                    if (nodes[ind].checkParentLinkageExist(linkage))
                        throw new System.InputFormatException("Invalid linkage to parent.");
                    nodes[ind].setParent(prev, linkage);

                    //  ---- This linkage specification  AFTER the parent is set.~!!
                    if (tokens[i + 1][0] != '>')
                        throw new System.InputFormatException("Invalid input string format");

                    // Reads the '>' position from the token of slot ind-1 and records it as the
                    // child link on the walked-to parent instead.
                    int linkage2 = int.Parse((tokens[i + 1][1]) + string.Empty);
                    // is this a child node with a linkage set already?
                    if (nodes[prev].checkChildLinkageExist(linkage2))
                    {
                        if (nodes[prev].getChildLinkWithIndex(ind) != linkage2)
                            throw new System.InputFormatException("Invalid linkage to parent.");
                    }
                    else
                        nodes[prev].setChild(ind, linkage2);

                    // Removes the child entry that slot ind-1 made for this residue, with its
                    // link position, so that position is free again for later Node checks.
                    nodes[ind - 1].deleteChildWithIndex(ind);
                }

                //  --- setting child node level
                if (flagLevel == i)
                {
                    nodes[ind].increaseLevel(1);
                    level++;
                    flagLevel = -1;
                }
                ind++;
            }

            if (repeat != 1)
            {
                // processRepeat needs the first unit in slots 0 to size-1 and residue 0 already
                // holding its repeat parent link from above.
                bool completeProcessRepeat = processRepeat(input);
                if (!completeProcessRepeat)
                    throw new System.InputFormatException("COuld not add repeating unit.");
            }
            if (!vars.Equals("false"))
            {
                // vars goes onto residue 0's name only, after the repeat copies exist, so the copy
                // at slot size keeps the plain name.
                node = nodes[0].getName();
                nodes[0].setName(node + vars);
            }

            return true;
        }// end of processInput

        public bool processRepeat(string input)
        {
            // Builds copies 2 to repeat by struct assignment. This copies the fields but leaves
            // the array fields shared with the source until resetRepeatChildren or
            // deleteAllChildren replaces children; childrenLink and entries stay shared. Example
            // with size 2 and repeat 3: slot 2 takes slot 0 with parent 1, slots 3 and 4 get
            // parents 2 and 3, and slot 5 gets parent 4 and loses its children.
            if (GlobalVar.DEBUG)
                Console.WriteLine("into process repeated part...");
            int length = nodes.Length;
            //  This assumes that there is the non-repeat unit at the reducing end, so only 1 residue would need to be copied into the nodes array, 
            nodes[size] = nodes[0];
            if (nodes[size].getLevel() == nodes[size - 1].getLevel())
            {
                nodes[size].setParent(size - 1, nodes[size].getParentLink());
            }
            else
            {
                // If residue 0 sits deeper than the last residue of the unit, its parent is the
                // nearest earlier residue not deeper than it. The position on that parent is read
                // from input[1], and the child entry on slot size-1 is removed.
                int m = size - 1;
                for (; m != 0 && nodes[size].getLevel() < nodes[m].getLevel(); m--) ;
                nodes[size].setParent(m, nodes[size].getParentLink());
                int linkage = int.Parse(input[1] + string.Empty);
                nodes[m].setChild(size, linkage);
                nodes[size - 1].deleteChildWithIndex(size);
            }
            // Shifts child indices by size so the copy points into its own unit; a child index of
            // 0 is left unchanged.
            nodes[size].resetRepeatChildren(size);

            // Later copies read from slots that were already shifted, so each step adds only size.
            // The final slot is handled separately below.
            for (int i = size + 1; i < length - 1; i++)
            {
                nodes[i] = nodes[i - size];
                nodes[i].setParent(nodes[i].getParentIndex() + size, nodes[i].getParentLink());
                nodes[i].resetRepeatChildren(size);
            }

            nodes[length - 1] = nodes[length - 1 - size];
            nodes[length - 1].setParent(nodes[length - 1].getParentIndex() + size, nodes[length - 1].getParentLink());
            // Clearing the children ends the chain at the final residue.
            nodes[length - 1].deleteAllChildren();
            return true;
        }

        /// TESTING PURPOSE
        public void printNodes()
        {
            Console.WriteLine("... Repeat unit length = " + size);
            Console.WriteLine("... No residues = " + nodes.Length);
            if (GlobalVar.DEBUG)
                for (int i = 0; i < nodes.Length; i++)
                    Console.WriteLine(i + ": " + nodes[i].toString());
        }

        /// ACCESSORS
        public Node[] getNodes()
        {
            // Returns the array itself, not a copy, so changes to its elements affect the loader's
            // nodes.
            return nodes;
        }

        /// HELPER FUNCTIONS
        /// this function counts the number of "Sub" and it's located position in the node name
        /// and sets a child linkage for each of them
        /// [name] is our temporary node name
        /// EXAMPLE:  >4,6SO3-DOHep
        /// consistency check between name and # of subs is done in posProcessor
        private bool processSub(int i)
        {
            bool flag = true;
            string name = nodes[i].getName();
            int index = name.IndexOf("SO3", System.StringComparison.InvariantCulture);
            if (index != -1)
            {
                int tomove = index - 1;
                char ch = name[tomove];
                // finds the first conversion from number to a char.
                while (ch >= '0' && ch <= '9')
                {
                    flag = nodes[i].setChild(0, int.Parse(ch + string.Empty));
                    if (!flag)
                        return false;
                    tomove -= 2;
                    ch = name[tomove];
                }
                if (name.Length > index + 3)
                    name = name.Substring(0, tomove + 2) + name.Substring(index + 3);
                else
                    name = name.Substring(0, tomove + 2);
            }

            //  --- if any more numbers are left, they are further substituent positions!
            string[] digitGroups = System.Text.RegularExpressions.Regex.Split(name, @"\D+");
            if (digitGroups.Length > 2)
            {
                string[] newChildrenNodes = new string[digitGroups.Length - 2];
                for (int j = 1; j < digitGroups.Length - 1; j++)
                    newChildrenNodes[j - 1] = digitGroups[j];
                for (int k = 0; k < newChildrenNodes.Length; k++)
                {
                    flag = nodes[i].setChild(0, int.Parse(newChildrenNodes[k]));
                    if (!flag)
                        return false;
                }
            }
            return flag;
        }

        /// ASSERT correct linkage for a nodeName. If not it throws an error!
        private bool checkLinkageCorrect(string nodeName, int linkage)
        {
            // The method either throws InvalidLinkageException, prints a message and returns false
            // (a furanose at 4, or position 5 on a residue outside its list), or returns true.
            // Every test is a substring match on the name, so a name containing "Ribol" also
            // matches "Rib".
            if (GlobalVar.DEBUG)
                Console.WriteLine("\n...[InputLoader.checkLinkageCorrect]: checking for linkage " + linkage + " to " + nodeName);

            // A name that contains the position's digits blocks that position; for example, any
            // link at 5 to a name containing Neu5Ac throws here. Names containing CycHex13diol
            // skip this test, since their own digits would match positions 1 and 3.
            if (nodeName.IndexOf(Convert.ToString(linkage)) != -1 && nodeName.IndexOf("CycHex13diol", System.StringComparison.InvariantCulture) == -1)
                throw new System.InvalidLinkageException("Cannot link to position >" + linkage + "< in residue " + nodeName + ".");
            if (nodeName[nodeName.Length - 1] == 'f' && linkage == 4)
            {
                Console.WriteLine("1->4 linkage can not be applied to Furanose!");
                return false;
            }
            if (linkage == 1 && nodeName.IndexOf("Kdo", System.StringComparison.InvariantCulture) != -1)
                throw new System.InvalidLinkageException("Cannot link to position 1 in residue " + nodeName + ".");
            if (linkage == 2 && (nodeName.IndexOf("MurNAc", System.StringComparison.InvariantCulture) != -1 ||
                nodeName.IndexOf("Neu5Ac", System.StringComparison.InvariantCulture) != -1 || nodeName.IndexOf("CycHex13diol", System.StringComparison.InvariantCulture) != -1))
                throw new System.InvalidLinkageException("Cannot link to position 2 in residue " + nodeName + ".");
            if (linkage == 3 && (nodeName.IndexOf("Abe", System.StringComparison.InvariantCulture) != -1 ||
                nodeName.IndexOf("Col", System.StringComparison.InvariantCulture) != -1 ||
                nodeName.IndexOf("Kdo", System.StringComparison.InvariantCulture) != -1 ||
                nodeName.IndexOf("MurNAc", System.StringComparison.InvariantCulture) != -1 ||
                nodeName.IndexOf("Neu5Ac", System.StringComparison.InvariantCulture) != -1 ||
                nodeName.IndexOf("Par", System.StringComparison.InvariantCulture) != -1 ||
                nodeName.IndexOf("Tyv", System.StringComparison.InvariantCulture) != -1))
                throw new System.InvalidLinkageException("Cannot link to position 3 in residue " + nodeName + ".");
            // linkage > 3 covers every higher position for Gro and CycHex13diol.
            if (linkage > 3 && (nodeName.IndexOf("Gro", System.StringComparison.InvariantCulture) != -1 ||
                nodeName.IndexOf("CycHex13diol", System.StringComparison.InvariantCulture) != -1))
                throw new System.InvalidLinkageException("Cannot link to position -- " + linkage + " - in residue " + nodeName + ".");
            if (linkage == 5 && nodeName[nodeName.Length - 1] != 'f' &&
                nodeName.IndexOf("Glcol", System.StringComparison.InvariantCulture) == -1 &&
                nodeName.IndexOf("Kdo", System.StringComparison.InvariantCulture) == -1 &&
                nodeName.IndexOf("Xyl", System.StringComparison.InvariantCulture) == -1 &&
                nodeName.IndexOf("Rib", System.StringComparison.InvariantCulture) == -1 &&
                nodeName.IndexOf("Ribol", System.StringComparison.InvariantCulture) == -1 &&
                nodeName.IndexOf("Lyx", System.StringComparison.InvariantCulture) == -1 &&
                nodeName.IndexOf("Ara", System.StringComparison.InvariantCulture) == -1)
            {
                Console.WriteLine("Cannot link to position 5 in residue " + nodeName + ".");
                return false;
            }
            if (linkage == 6 && (nodeName.IndexOf("Ara", System.StringComparison.InvariantCulture) != -1 ||
                nodeName.IndexOf("Abe", System.StringComparison.InvariantCulture) != -1 ||
                nodeName.IndexOf("Col", System.StringComparison.InvariantCulture) != -1 ||
                nodeName.IndexOf("Fuc", System.StringComparison.InvariantCulture) != -1 ||
                nodeName.IndexOf("Lyx", System.StringComparison.InvariantCulture) != -1 ||
                nodeName.IndexOf("Kdo", System.StringComparison.InvariantCulture) != -1 ||
                nodeName.IndexOf("Neu5Ac", System.StringComparison.InvariantCulture) != -1 ||
                nodeName.IndexOf("Par", System.StringComparison.InvariantCulture) != -1 ||
                nodeName.IndexOf("Qui", System.StringComparison.InvariantCulture) != -1 ||
                nodeName.IndexOf("Rha", System.StringComparison.InvariantCulture) != -1 ||
                nodeName.IndexOf("Rib", System.StringComparison.InvariantCulture) != -1 ||
                nodeName.IndexOf("Ribol", System.StringComparison.InvariantCulture) != -1 ||
                nodeName.IndexOf("Tyv", System.StringComparison.InvariantCulture) != -1 ||
                nodeName.IndexOf("Xyl", System.StringComparison.InvariantCulture) != -1))
                throw new System.InvalidLinkageException("Cannot link to position 6 in residue... " + nodeName + ".");
            if (linkage == 7 && (nodeName.IndexOf("Kdo", System.StringComparison.InvariantCulture) == -1 && nodeName.IndexOf("Neu5Ac", System.StringComparison.InvariantCulture) == -1))
                throw new System.InvalidLinkageException("Cannot link to position 7 in residue... " + nodeName + ".");
            if (linkage == 8 && (nodeName.IndexOf("Kdo", System.StringComparison.InvariantCulture) == -1 && nodeName.IndexOf("Neu", System.StringComparison.InvariantCulture) == -1))
                throw new System.InvalidLinkageException("Cannot link to position 8 in residue... " + nodeName + ".");
            if (linkage == 9 && (nodeName.IndexOf("Neu", System.StringComparison.InvariantCulture) == -1))
                throw new System.InvalidLinkageException("Cannot link to position 9 in residue... " + nodeName + ".");
            if (linkage > 9)
                throw new System.InvalidLinkageException("Cannot link to position " + linkage + " in residue " + nodeName + ".");
            return true;
        }

    }
}
