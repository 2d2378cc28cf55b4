/*
 * Command-line entry point of the builder. Main walks the arguments once, storing most options in
 * locals and applying a few at once to shared static state (GlobalVar.DEBUG, GlobalVar.jiggle, and
 * PosProcessor's dihedral file and random mode), so these take effect before the build starts. It
 * then passes the term and the collected settings to Functions.processInput and prints whether a
 * PDB file was built. Each failure type from parsing or building is caught at the end and turned
 * into a console message, so Main never writes partial output itself and never passes any of those
 * exceptions on.
 */
using System;
using System.Globalization;
using System.Threading;

namespace CarbApp
{
    // The rest of GlobalVar (DEBUG, CUTOFFstructs) stands in GlobalVar.cs.
    public static partial class GlobalVar
    {
        /// <summary>
        /// Set to true only by the -j option in Main, together with jiggle_value, which that
        /// option's message gives as a plus-or-minus adjustment in degrees.
        /// </summary>
        public static bool jiggle = false;
        public static int jiggle_value = 10;
    }


    class Program
    {
        //   MAIN METHOD
        static void Main(string[] args)
        {
            //  defaults
            string input = "";
            // Base path without extension: the success message appends ".pdb", and the tests read
            // Out("di") + ".pdb" after passing -o Out("di").
            string output = "output";
            string altDiheFile = "";
            bool all = false;
            bool conjug = false;
            // Starts true, so a PSF is written only when -PSF is given; -noPSF only restores the
            // default, and when both appear the later one wins.
            bool noPSF = true;
            bool cycleDihedrals = false;
            bool psfgenFileOutput = false;
            // Set by -r; the tests show that for a repeat term such as ->4)bDGlcp(1-> it is the
            // number of residues built (-r 4 gives four residues).
            int structsToCompare = 5;   //how many structures to compare to get conformer
            bool append = false;   //don't seem to be able to append csv

            // Makes culture-dependent parsing and formatting on this thread use '.' as the decimal
            // separator, whatever the machine's settings.
            Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture("en-US");

            Console.WriteLine(" ----------------------------------");
            Console.WriteLine(" ---   CarbBuilder v2.0  -----------");
            Console.WriteLine(" ----------------------------------");
            Console.WriteLine("--- Authors:  Jane Doe jdoe@mail.example, CarbBuilder v1 by John Roe and Jane Doe");
            Console.WriteLine("--- CarbBuilder is distributed under:");
            Console.WriteLine("--- The Artistic License 2.0  Copyright (c) 2015 Jane Doe");
            Console.WriteLine("---  For structures produced, please reference:  \n--- \t Doe et al., Proceedings of the 7th IEEE International Conference on e-Science, 2011, p 395-402]");

            Console.WriteLine(" -----------------------------");

            // With no arguments at all, control goes to the final else, which prints the same
            // no-input message.
            if (args.Length >= 1)
            {
                try
                {
                    for (int i = 0; i < args.Length; i++)
                    {
                        switch (args[i])
                        {
                            case "-i":
                                // An option that takes a value advances i past it, so the value is
                                // never read as an option; if the option is the last argument,
                                // args[i] throws IndexOutOfRangeException, which is caught at the
                                // end.
                                i++;
                                input = args[i];
                                break;
                            case "-f":
                                i++;
                                // The tests show the term is the first non-empty line of the file,
                                // trimmed; a later -i or -f replaces an earlier one.
                                input = Functions.getInputFromFile(args[i]);
                                break;
                            case "-r":
                                i++;
                                // A non-numeric value makes int.Parse throw FormatException,
                                // reported as the generic input format error below.
                                structsToCompare = int.Parse(args[i]);
                                break;
                            case "-o":
                                i++;
                                output = args[i];
                                break;
                            case "-noPSF":
                                noPSF = true;
                                break;
                            case "-psfgenFile":
                                psfgenFileOutput = true;
                                break;
                            case "-PSF":
                                noPSF = false;
                                break;
                            case "-d":
                                i++;
                                // Backslashes become forward slashes, and the path goes to
                                // PosProcessor right away as well as to processInput later.
                                altDiheFile = args[i].Replace("\\", "/");
                                Console.WriteLine("... Alternative dihedrals file specfied: " + altDiheFile);
                                PosProcessor.setDiheF(altDiheFile);
                                break;
                            case "-c":
                                cycleDihedrals = true;
                                break;
                            case "-conjugate":
                                conjug = true;
                                break;
                            // Help does not end the run: parsing continues, and without -i or -f
                            // the no-input message follows, which the help test expects.
                            case "-h":
                                Functions.displayHelp();
                                break;
                            case "-help":
                                Functions.displayHelp();
                                break;
                            case "-debug":
                                GlobalVar.DEBUG = true;
                                break;
                            case "-all":
                                all = true;
                                break;
                            case "-random":
                                PosProcessor.setRandom();
                                Console.WriteLine("... Random specified: diehdral angle values will be chosen randomly from options available");
                                break;
                            case "-j":
                                i++;
                                GlobalVar.jiggle = true;
                                // Here too a missing or non-numeric value ends the run through the
                                // IndexOutOfRangeException or FormatException handlers.
                                GlobalVar.jiggle_value = int.Parse(args[i]);
                                Console.WriteLine("... Jiggle specified: will randomly adjust angles +-" + GlobalVar.jiggle_value + " degrees");
                                break;

                            default:

                                // Unknown arguments only produce a warning; if an unknown option
                                // was meant to take a value, that value is then read as the next
                                // argument.
                                Console.WriteLine("!!! Invalid command line argument:" + args[i]);
                                break;
                        }


                    }
                    if (input.Equals(""))
                    {
                        Console.WriteLine("!!! No input specified.");
                        Console.WriteLine("!!! -> Use -h for a list of options.");
                    }
                    else
                    {
                        // processInput returns false when the build fails without throwing, for
                        // example when every dihedral option clashes; in that case no structure
                        // file exists, as the dihedral-file test checks.
                        if (Functions.processInput(input, structsToCompare, output, noPSF, altDiheFile, cycleDihedrals, psfgenFileOutput, all, append, conjug))
                        {
                            Console.WriteLine("PDB file Built: " + output + ".pdb");
                        }
                        else
                        {
                            Console.WriteLine("Build unsuccessful - no structure files produced.");
                        }
                    }
                }
                catch (UnresolvedAtomicCollisionException e1)
                {
                    // Every handler below ends the run with a message only; an exception type that
                    // is not listed passes out of Main.
                    Console.WriteLine("\n!!! PDB file not built due to unresolved collisions. -> " + e1.Message);




                }
                catch (InputFormatException e2)
                {
                    Console.WriteLine("\n!!! Input Format error: " + e2.Message);
                }

                catch (FormatException)
                {
                    // Reached by int.Parse on the -r or -j value, or by a FormatException thrown
                    // while the term is parsed.
                    Console.WriteLine("\n!!! Input Format error: the input is not formatted as required by CarbBuilder.-> Use -h for help. ");
                }
                catch (DihedralAngleException e3)
                {
                    Console.WriteLine("\n!!! Rotation error - PDB file not built. " + e3.Message);
                }
                catch (InvalidLinkageException e4)
                {
                    Console.WriteLine("\n!!! Connection error - PDB file not built due to invalid linkage specification. " + e4.Message);
                }
                catch (UnsupportedResidueException e5)
                {
                    Console.WriteLine("\n!!! " + e5.Message);
                    Console.WriteLine("Use -h for a list of current valid residue options.");
                }
                catch (NoSuchAtomException e6)
                {
                    Console.WriteLine("\n!!! " + e6.Message);
                    Console.WriteLine("Contact jdoe@mail.example for bug fix.");
                }
                catch (EmptyAtomNameException e7)
                {
                    Console.WriteLine("\n!!! " + e7.Message);
                    Console.WriteLine("Contact jdoe@mail.example for bug fix.");
                }
                catch (ArgumentOutOfRangeException)
                {
                    // ArgumentOutOfRangeException and IndexOutOfRangeException share one message,
                    // since both arise here from short or malformed input, including an option
                    // without its value.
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
                Console.WriteLine("!!! No input specified.");
                Console.WriteLine("!!! -> Use -h for a list of options.");
            }
        }
        // MAIN METHOD ENDS
    }
}
