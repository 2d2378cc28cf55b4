/*
 * Entry point: reads command-line flags into local settings, then hands the input text and options
 * to Functions.processInput, which returns whether a structure was built. Flags are read left to
 * right, so later flags override earlier ones, and each value-taking flag consumes the argument
 * after it. The listed application and argument exceptions are caught around the whole
 * parse-and-build step and turned into console messages; other exception types, such as
 * IOException, are not caught here.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Linq;

namespace CarbApp
{
    class Program
    {
        static void Main(string[] args)
        {
            string inputText = string.Empty;
            string filename = "output";
            string diheFileName = string.Empty;

            bool inputIsSet = false;
            // PSF output is off unless -PSF is given; -noPSF turns it off again, and whichever of
            // the two comes last wins.
            bool noPSFile = true;
            // Passed to processInput unless -r replaces it.
            int cutoff = 5;

            bool findAllStructures = false;
       
            bool psfgenFileOutput = false;
            bool cycleDihedrals = false;

            Console.WriteLine(" ----------------------------------");
            Console.WriteLine(" ---   CarbBuilder v2.0  -----------");
            Console.WriteLine(" ----------------------------------");
            Console.WriteLine("--- Authors:  Jane Doe jane.doe@mail.example, CarbBuilder v1 by John Roe and Jane Doe");
            Console.WriteLine("--- CarbBuilder is distributed under:");
            Console.WriteLine("--- The Artistic License 2.0  Copyright (c) 2015 Jane M. Doe");
            Console.WriteLine("---  For structures produced, please reference:  \n--- \t Doe et al., Proceedings of the 7th IEEE International Conference on e-Science, 2011, p 395-402]");
           
             
            Console.WriteLine(" -----------------------------");
            
            // Culture-sensitive parsing and formatting on this thread, such as int.Parse for -r
            // and doubles concatenated into messages, follow en-US rules whatever the machine's
            // locale.
            Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture("en-US");
            
            if (args.Length >= 1)
            {
              

                try
                {

                    for (int i = 0; i < args.Length; i++)
                    {
                        string key = args[i];
                        switch (key)
                        {
                            // Unknown arguments are reported and skipped; continue here has the
                            // same effect as break, moving on to the next argument.
                            default:
                                Console.WriteLine("!!! Invalid command line argument:"+key);
                                continue;
                            case "-i":
                                //take text input
                                i++;
                                // Value-taking flags advance i and read the next argument; if such
                                // a flag comes last, args[i] throws IndexOutOfRangeException,
                                // which is reported below as a generic input format error.
                                inputText = args[i];
                                inputIsSet = true;
                                break;
                            case "-f":
                                //read input from file
                                i++;
                                // -f leaves inputIsSet unchanged, since inputIsSet is overwritten
                                // by the result of processInput anyway.
                                inputText = Functions.getInputFromFile(args[i]);
                                break;
                            case "-r":
                                //take random number cut off
                                i++;
                                // A non-integer value throws FormatException, which is caught
                                // below.
                                cutoff = int.Parse(args[i]);
                                break;
                            case "-o":
                                //set filename
                                i++;
                                // Backslashes become forward slashes; .pdb is appended to the name
                                // later.
                                filename = args[i].Replace("\\", "/");
                                break;
                            case "-noPSF":
                                //do not create psf file
                                noPSFile = true;
                                break;
                            case "-psfgenFile":
                                //create psfgen input script
                                psfgenFileOutput = true;
                                break;
                            case "-PSF":
                                //create psf file
                                noPSFile = false;
                                break;
                            case "-d":
                                //set dihedral file name
                                i++;
                                diheFileName = args[i].Replace("\\", "/");
                                break;
                            case "-c":
                                cycleDihedrals = true;
                                break;
                            case "-h":
                                // Help does not end the run: parsing continues, and a build still
                                // happens if input was given.
                                Functions.displayHelp();
                                break;
                            case "-help":
                                Functions.displayHelp();
                                break;
                            case "-debug":
                                GlobalVar.DEBUG = true;
                                //activate debugging
                                break;
                            case "-all":
                                //activate find all stucutures
                                findAllStructures = true;
                                break;
                        }
                    }


                    // Only checks for empty text; -i or -f must have supplied something.
                    if (inputText.Equals(string.Empty))
                    {
                        Console.WriteLine("!!! No input specified.");
                        Console.WriteLine("!!! -> Use -h for a list of options.");
                    }
                    else
                    {
                        // inputIsSet is reused here as the build's success flag.
                        inputIsSet = Functions.processInput(inputText, cutoff,  filename, noPSFile, diheFileName, cycleDihedrals, psfgenFileOutput, findAllStructures);
                        
                        //write files
                        if (inputIsSet)
                        {                 
                            Console.WriteLine("PDB file Built: " + filename + ".pdb");
                        }
                        else
                        {
                            Console.WriteLine("Build unsuccessful - no structure files produced.");
                        }
                    }
                }
                catch (UnresolvedAtomicCollisionException e)
                {
                    Console.WriteLine("\n!!! PDB file not built due to unresolved collisions. -> " + e.Message);
                }
                catch (InputFormatException e)
                {
                    Console.WriteLine("\n!!! Input Format error: " + e.Message);
                }
                catch (FormatException)
                {
                    Console.WriteLine("\n!!! Input Format error: the input is not formatted as required by CarbBuilder.-> Use -h for help. ");
                }
                catch (DihedralAngleException e)
                {
                    Console.WriteLine("\n!!! Rotation error - PDB file not built. " + e.Message);
                }
                catch (InvalidLinkageException e)
                {
                    Console.WriteLine("\n!!! Connection error - PDB file not built due to invalid linkage specification. " + e.Message);
                }
                catch (UnsupportedResidueException e)
                {
                    Console.WriteLine("\n!!! "+e.Message);
                    Console.WriteLine("Use -h for a list of current valid residue options.");
                }
                catch (NoSuchAtomException e)
                {
                    Console.WriteLine("\n!!! " +e.Message);
                    Console.WriteLine("Contact jane.doe@mail.example for bug fix.");
                }
                catch (EmptyAtomNameException e)
                {
                    Console.WriteLine("\n!!! "+e.Message);
                    Console.WriteLine("Contact jane.doe@mail.example for bug fix.");
                }
                catch (ArgumentOutOfRangeException)
                {
                    // ArgumentOutOfRangeException and IndexOutOfRangeException from anywhere in
                    // parsing or building, such as a missing flag value, end up here with a
                    // generic format message.
                    Console.WriteLine("\n!!! Some unspecified input format error occurred: - check structure specification carefully.");
                    Console.WriteLine("!!! PDB file not built. ");
                }
                catch (IndexOutOfRangeException)
                {
                    Console.WriteLine("\n!!! Some unspecified input format error occurred: - check structure specification carefully.");
                    Console.WriteLine("!!! PDB file not built. ");
                }
               
            }
            else
            {
                // Running with no arguments only prints usage guidance.
                Console.WriteLine("!!! No input specified.");
                Console.WriteLine("!!! -> Use -h for a list of options.");
            }
        }
    }


}
