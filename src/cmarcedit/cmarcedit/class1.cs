/*
 * Command-line front end for a MARC processing engine. It reads the switches once into local
 * settings, picks one operation by a single mode string and calls the engine, validator or editor
 * objects that do the work. The operations cover conversions between binary MARC, mnemonic text,
 * XML and JSON, reports, validation, splitting and joining, character-set conversion and
 * linked-data enrichment. Many branches first call IsMARC, which checks the first five characters
 * of the file, and turn binary MARC into mnemonic text (or the other way) in temporary files
 * before the main call. ConvertEncoding and ReadMnemonicFile carry the character and validate
 * modes. objEdit_UpdateStatus counts progress events in the static icount, which the buildlinks
 * branch resets to zero before it subscribes the handler.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;
using System.Text;
namespace cmarcedit
{
	/// <summary>
	/// Holds only static members: the entry point, the format sniffer, the two mode helpers and the
	/// progress handler. Nothing is instantiated, so any state shared between them has to be
	/// static, as icount is.
	/// </summary>
	class CommandLineRunner
	{
        
        /// <summary>
        /// Running count of UpdateStatus events from the linked-data editor. It is static because
        /// the handler that increments it is static. Main sets it to 0 just before BuildLinks, so
        /// the first progress line reads "Processing Record #: 1".
        /// </summary>
        static int icount;
        /// <summary>
        /// Returns true only when the first five characters, decoded as Windows-1252, are all
        /// digits. A binary MARC record starts with a five-digit record length in its leader, so
        /// "01234nam" passes, while text that begins with '=' or a letter fails at its first
        /// character. Each call opens and closes the file again, and a missing path throws
        /// FileNotFoundException to the caller. Many branches treat a false result as "mnemonic
        /// text".
        /// </summary>
        static private bool IsMARC(string sSource)
        {
            // Up to 1024 characters are read, but only the first five are inspected. Slots the
            // read does not fill keep the default '\0', which is not a digit. So a file shorter
            // than five characters returns false and does not throw.
            char[] buffer = new char[1024];

            FileStream stream = new FileStream(sSource, FileMode.Open, FileAccess.Read);
            // Code page 1252 is used so that every byte maps to one char. The digit test then sees
            // the raw leader bytes and not multi-byte UTF-8 sequences. Using this encoding relies
            // on the provider that Main registers first.
            StreamReader reader = new StreamReader(stream, System.Text.Encoding.GetEncoding(1252));
            reader.Read(buffer,0,1024);
            reader.Close();
            stream.Close();

            // The loop stops at the first non-digit. For "0123a..." it checks positions 0 to 3,
            // fails at index 4 and returns false.
            for (int i = 0; i < 5; i++)
            {
                if (!Char.IsNumber(buffer[i]))
                {
                    return false;
                }
            }

            return true;
        }
		/// <summary>
		/// Entry point. It registers the code-pages encoding provider before anything else, so that
		/// GetEncoding(1252) and other Windows code pages resolve on .NET Core, where they are not
		/// built in. Then it derives a build label, parses the arguments (or prompts when there are
		/// none), prints help, and runs exactly one operation inside a try block. Every branch
		/// reports its result on the console and returns nothing; failures show up as messages, not
		/// as a process exit code.
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
            //Build String  
            System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
            // Records per output file for -split. -records replaces it through Convert.ToInt32,
            // which throws FormatException on a non-numeric value.
            int intRecs = 1000;
            string strBuild = "";
            // The build label is the last-write time of the running assembly file, not a
            // compiled-in constant, so copying or touching the executable changes what the banner
            // shows.
            FileInfo fi = new System.IO.FileInfo(System.Reflection.Assembly.GetExecutingAssembly().Location);
            // Month and day are not zero-padded: month 3 and day 5 print as "3" and "5", so the
            // label has no fixed width.
            strBuild = fi.LastWriteTime.Year.ToString() + "/" + fi.LastWriteTime.Month.ToString() + "/" + fi.LastWriteTime.Day.ToString();
            
            //Arg Variables
            string strSource = "", strDest = "", strJobParams = "",
                strRules = "", strMXSLT = "", strXSLT = "", strDelimiter = "\t",
                strDefault = "", strFileBuffer = "2000", strEncoding = "marc8", 
                strBaseURI = "http://www.example.com", strIDField = "001", strFilter = ".mrc"; 

            // All flags start false and only their own switch sets them. The export_delimited
            // branch can overwrite boolNormalize again from a "#NORMAL:#" line in the rules file.
            bool boolPretty = false, boolSilent = false, boolNormalize = false;
            bool boolHelp = false, boolRecursive = false, boolClean = false;
            // strReportType changes only when -fieldcount is followed by the word tab, xml or
            // html. strOptions holds the raw comma-separated linking options that the buildlinks
            // branch splits.
            string strReportType = "tab", strOptions = "";
            // Selects the directory or batch variant of break, make, marcxml, xmlmarc, marctoxml
            // and xmltomarc. Other modes ignore it.
            bool boolBatch = false;
            // The banner is printed only by the no-argument prompt and by the global help screen.
            // It embeds the build label computed just above.
            string strBanner = ("***************************************************************\n* MarcEdit 7.0                        \n* By Sample Author                                              \n* email: author@mail.example\t\t\t\t\t\t\n* Modified: " + strBuild + "                                \n***************************************************************\n");
            // Encoding selector handed to the engine. It is set to 1 before parsing; -raw sets 2,
            // -marc8 sets 3 and -utf8 sets 4, and the last of these on the command line wins. Each
            // mode then maps it to its own engine value before the call, so the same switch can
            // reach the engine as different numbers in different modes.
            Int32 intEncoding = 0;
            // dt1 is taken just before the engine call and dt2 just after it, so the printed
            // seconds cover only the conversion and not argument parsing.
            DateTime dt1, dt2;
            TimeSpan ts;
            // One engine instance serves most branches. It is created before parsing because -pd
            // sets PanicDump on it while the switches are read. IsCOM and PanicDump are set only
            // on this instance; the branches that construct their own engine (marccount,
            // fieldcount, view, export_delimited, buildlinks, ConvertEncoding) do not set them.
            mengine60.mengine60 objEngine = new mengine60.mengine60();
            objEngine.IsCOM = true;
            // errorcode receives each engine call's out value, and most branches treat any value
            // above zero as failure. intReturn holds the record or file count that the engine
            // returns.
            int errorcode = 0, intReturn = 0;
            
            intEncoding = 1;
            // One left-to-right pass over the arguments. A switch that takes a value reads args[i
            // + 1] and advances i past it. Any mode switch overwrites strDefault, so with "-break
            // -make" the last one, make, runs. Arguments that match no switch are skipped
            // silently. A value switch given as the very last argument reads past the array and
            // throws IndexOutOfRangeException.
            if (args.Length > 0)
            {
                for (int i = 0; i < args.Length; i++)
                {
                    if (args[i] == "-pd")
                    {
                        objEngine.PanicDump = true;
                    }
                    else if (args[i] == "-marccount")
                    {
                        strDefault = "marccount";
                    }
                    else if (args[i] == "-fieldcount")
                    {
                        strDefault = "fieldcount";
                        // The report format after -fieldcount is optional. The try swallows the
                        // IndexOutOfRangeException when -fieldcount is the last argument. A
                        // following word other than tab, xml or html is not consumed; the next
                        // pass then meets it, it matches no switch, and it is ignored.
                        try
                        {
                            if (!args[i + 1].StartsWith("-"))
                            {
                                switch (args[i + 1])
                                {
                                    case "tab":
                                        strReportType = "tab";
                                        i++;
                                        break;
                                    case "xml":
                                        strReportType = "xml";
                                        i++;
                                        break;
                                    case "html":
                                        strReportType = "html";
                                        i++;
                                        break;
                                }
                            }
                        }
                        catch
                        {
                        }
                    }
                    else if (args[i] == "-filter")
                    {
                        // Semicolon-separated list of extensions, such as ".out;.mrc". It is used
                        // only when join or character runs with -recursive, and it defaults to
                        // ".mrc".
                        strFilter = args[i + 1];
                        i++;
                    }
                    else if (args[i] == "-recursive")
                    {
                        boolRecursive = true;
                    }
                    else if (args[i] == "-validate")
                    {
                        strDefault = "validate";
                    }
                    else if (args[i] == "-dups?")
                    {
                        strDefault = "dups?";
                    }
                    else if (args[i] == "-batch")
                    {
                        boolBatch = true;
                    }
                    else if (args[i] == "-ext")
                    {
                        // Writes into the same variable as -d, so whichever of the two comes later
                        // wins. In batch marctoxml and xmltomarc this value is read as a
                        // semicolon-separated list of extensions, not as a destination path.
                        strDest = args[i + 1];
                        i++;
                    }
                    else if (args[i] == "-clean")
                    {
                        boolClean = true;
                    }
                    else if (args[i] == "-rules")
                    {
                        // A rules path that is not found as given is retried under the current
                        // directory. If it is still missing, Main prints the path and returns at
                        // once, so no mode runs with a missing rules file.
                        strRules = args[i + 1];
                        if (!File.Exists(strRules))
                        {
                            if (File.Exists(Environment.CurrentDirectory + Path.DirectorySeparatorChar + strRules))
                            {
                                strRules = Environment.CurrentDirectory + Path.DirectorySeparatorChar + strRules;
                            }
                        }

                        if (!File.Exists(strRules))
                        {
                            Console.WriteLine("Specified Rules files: " + strRules + "\ndoes not exist.");
                            Console.WriteLine("Stopping.");
                            return;
                        }
                        i++;
                    }

                    else if (args[i] == "-s")
                    {
                        // Same path resolution as -rules, but a missing source does not stop
                        // parsing. Each mode checks existence itself, because some modes accept a
                        // directory or a semicolon-separated file list here.
                        strSource = args[i + 1];
                        if (!File.Exists(strSource))
                        {
                            if (File.Exists(Environment.CurrentDirectory + Path.DirectorySeparatorChar + strSource))
                            {
                                strSource = Environment.CurrentDirectory + Path.DirectorySeparatorChar + strSource;
                            }
                        }
                        i++;
                    }
                    else if (args[i] == "-mxslt") //MARCXML XSLT transformation
                    {
                        // A MARCXML stylesheet that cannot be found directly or under the current
                        // directory ends the program before any mode runs.
                        strMXSLT = args[i + 1];
                        if (!File.Exists(strMXSLT))
                        {
                            if (File.Exists(Environment.CurrentDirectory + Path.DirectorySeparatorChar + strMXSLT))
                            {
                                strMXSLT = Environment.CurrentDirectory + Path.DirectorySeparatorChar + strMXSLT;
                            }
                            else
                            {
                                Console.WriteLine(strMXSLT + " was unable to be located.  Stopping.");
                                return;
                            }
                            i++;
                        }
                    }
                    else if (args[i] == "-xslt") //XML XSLT transformation
                    {
                        // Same lookup as -mxslt, for the plain XML stylesheet that xml, marctoxml
                        // and xmltomarc pass to the engine.
                        strXSLT = args[i + 1];
                        if (!File.Exists(strXSLT))
                        {
                            if (File.Exists(Environment.CurrentDirectory + Path.DirectorySeparatorChar + strXSLT))
                            {
                                strXSLT = Environment.CurrentDirectory + Path.DirectorySeparatorChar + strXSLT;
                            }
                            else
                            {
                                Console.WriteLine(strXSLT + " was unable to be located.  Stopping.");
                                return;
                            }
                            i++;
                        }
                    }
                    else if (args[i] == "-d")
                    {
                        // When the value does not end with a directory separator, File.Create
                        // makes or truncates the file right away and closes the handle. An
                        // existing destination is therefore emptied during parsing, before the
                        // operation starts. Errors such as the path naming a folder are swallowed.
                        // The finally block still advances i, so the path is never read as a
                        // switch.
                        strDest = args[i + 1];
                        try
                        {
                            if (!strDest.EndsWith(Path.DirectorySeparatorChar.ToString()))
                            {
                                System.IO.File.Create(strDest).Close();
                            }
                        }
                        catch { }
                        finally
                        {
                            i++;
                        }
                    }
                    else if (args[i] == "-export_delimited")
                    {
                        // Tab-delimited export mode. It needs -s and -rules, and it reads -D and
                        // the rules file's "#NORMAL:#" line.
                        strDefault = "export_delimited";
                    }
                    else if (args[i] == "-D" || args[i] == "-delimiter")
                    {
                        // Stores the raw delimiter spec ("field,second,third"). It is only broken
                        // into parts inside the export_delimited branch.
                        strDelimiter = args[i + 1];
                        i++;
                    }
                    else if (args[i] == "-normalize")
                    {
                        boolNormalize = true;
                    }
                    else if (args[i] == "-interactive")
                    {
                        // -interactive ends Main immediately. Switches after it are never read,
                        // and no mode runs.
                        return;
                    }
                    else if (args[i] == "-task")
                    {
                        // Task mode keeps the following argument as the job-parameter path for
                        // TaskClass.RunTask and hands over -s and -d as well.
                        strDefault = "task";
                        strJobParams = args[i + 1];
                        i++;
                    }
                    else if (args[i] == "-experimental")
                    {
                        
                    }
                    else if (args[i] == "-silent")
                    {
                        boolSilent = true;
                    }
                    else if (args[i] == "-view")
                    {
                        strDefault = "view";
                    }
                    else if (args[i] == "-buffer")
                    {
                        // Character count for -view, or "all". The view branch replaces any value
                        // that is neither numeric nor "all" with "2000".
                        strFileBuffer = args[i + 1];
                        i++;
                    }
                    else if (args[i] == "-pretty")
                    {
                        boolPretty = true;
                    }
                    else if (args[i] == "-collections")
                    {
                        strDefault = "collections";
                    }
                    else if (args[i] == "-buildlinks")
                    {
                        strDefault = "buildlinks";
                    }
                    else if (args[i] == "-options")
                    {
                        // The option list is stored but i is not advanced. On the next pass the
                        // list itself is seen as an argument; it matches no switch and is skipped.
                        strOptions = args[i + 1];
                    }
                    else if (args[i] == "-break")
                    {
                        strDefault = "break";
                    }
                    else if (args[i] == "-bibframe")
                    {
                        strDefault = "bibframe";
                    }
                    else if (args[i] == "-baseuri")
                    {
                        // Base URI passed to the bibframe stylesheet as the "baseuri" parameter.
                        strBaseURI = args[i + 1];
                        i++;
                    }
                    else if (args[i] == "-idfield")
                    {
                        // Identifier field for the bibframe stylesheet, such as "001" or a field
                        // and subfield like "035$a".
                        strIDField = args[i + 1];
                        i++;
                    }
                    else if (args[i] == "-output")
                    {
                        //serialization
                        string serialization = args[i + 1];
                        // The value is stepped over so it is not parsed as a switch. The bibframe
                        // branch sets its serialization parameter to "rdfxml" itself.
                        i++;
                    }
                    else if (args[i] == "-encoding")
                    {
                        // Either a Windows code page number or an encoding name, resolved later
                        // with Encoding.GetEncoding. The -character mode instead expects a
                        // "from,to" pair. The default "marc8" means no user-defined encoding is
                        // applied.
                        strEncoding = args[i + 1];
                        i++;
                    }
                    else if (args[i] == "-make")
                    {
                        strDefault = "make";
                    }
                    else if (args[i] == "-marcxml")
                    {
                        strDefault = "marcxml";
                    }
                    else if (args[i] == "-xmlmarc")
                    {
                        strDefault = "xmlmarc";
                    }
                    else if (args[i] == "-marctoxml")
                    {
                        strDefault = "marctoxml";
                    }
                    else if (args[i] == "-xmltomarc")
                    {
                        strDefault = "xmltomarc";
                    }
                    else if (args[i] == "-marc2json")
                    {
                        strDefault = "marc2json";
                    }
                    else if (args[i] == "-json2marc")
                    {
                        strDefault = "json2marc";
                    }
                    else if (args[i] == "-xml2json")
                    {
                        strDefault = "xml2json";
                    }
                    else if (args[i] == "-xml")
                    {
                        strDefault = "xml";
                    }
                    else if (args[i] == "-split")
                    {
                        strDefault = "split";
                    }
                    else if (args[i] == "-join")
                    {
                        strDefault = "join";
                    }
                    else if (args[i] == "-character")
                    {
                        strDefault = "character";
                    }
                    else if (args[i] == "-raw")
                    {
                        // -raw, -marc8 and -utf8 all write the same variable, so only the last of
                        // them on the command line takes effect.
                        intEncoding = 2;
                    }
                    else if (args[i] == "-utf8")
                    {
                        intEncoding = 4;
                    }
                    else if (args[i] == "-marc8")
                    {
                        intEncoding = 3;
                    }
                    else if (args[i] == "-records")
                    {
                        // Record count per output file for -split. A non-numeric value throws
                        // FormatException during parsing.
                        intRecs = Convert.ToInt32(args[i + 1]);
                        i++;
                    }
                    else if (args[i] == "-help" || args[i] == "-h")
                    {
                        // Alone, -help prints the global list below. Together with a mode it makes
                        // that mode print its own usage and return, provided the mode has a usage
                        // block.
                        boolHelp = true;
                    }
                    
                    
                }
            }
            else
            {
			    //No parrameters 
                Console.Write(strBanner);
                // With no arguments at all the program prompts for source and destination. Only
                // break and make can be chosen here; every other setting keeps its default.
                Console.Write("Source File: ");
                strSource = Console.ReadLine();
                Console.Write("Destination File: ");
                strDest = Console.ReadLine();

                // The loop repeats until the trimmed answer is exactly "break" or "make". Any
                // other answer is cleared so the loop condition stays true.
                while (strDefault.Length == 0)
                {
                    Console.Write("Type of operation: (break/make): ");
                    strDefault = Console.ReadLine().Trim();
                    if ((strDefault != "break") && (strDefault != "make"))
                    {
                        Console.WriteLine("You must enter \"make\" or \"break\"...\n");
                        strDefault = "";
                    }
                }

            }

            // The global help appears only when no mode was chosen. With a mode, -help falls
            // through to that mode's own usage text. Modes without one (task, dups?, validate,
            // export_delimited, view, collections, bibframe, buildlinks) ignore -help and run
            // normally.
            if (boolHelp && string.IsNullOrEmpty(strDefault))
            {
                Console.Write(strBanner);
                Console.WriteLine("Arguments:");
                Console.WriteLine("\t-s:\tPath to file to be processed.\n\t\t\tIf calling the join utility, source must be files \n\t\t\tdelimited by the \";\" character");
                Console.WriteLine("\t-d:\tPath to destination file.\n\t\t\t  If call the split utility, dest should specify a folder \n\t\t\twhere split files will be saved.\n\t\t\tIf this folder doesn't exist, one will be created.");
                Console.WriteLine("\t-export_delimited:\tExport Tab Delimited Records function");
                Console.WriteLine("\t-D or -delimiter:\tSet the delimiter.  \n\t\t[format]delimiter1,[delimiter2],[delimiter3] \n\t\t[options: |t = tab, [character]");
                Console.WriteLine("\t-normalize:\tSets the normalization options when exporting tab delimited data.  This is turn off by default");
                Console.WriteLine("\t-rules:\tRules file for the MARC Validator or Linked Data Tool or export_delimited (depending on context).");
                Console.WriteLine("\t-view:\tView the specified source file.  Default, 2K will be printed.");
                Console.WriteLine("\t-buffer:\tAmount of data to be viewed.  This is an optional Parameter.");
                Console.WriteLine("\t-pretty:\tWhen paired with the -view command, will always output data in mnemonic format if data is MARC");
                Console.WriteLine("\t-fieldcount:\tGenerate Field Count Report [optional value [(default)tab|xml|html]");
                Console.WriteLine("\t-mxslt:\tPath to the MARCXML XSLT file.");
                Console.WriteLine("\t-xslt:\tPath to the XML XSLT file.");
                Console.WriteLine("\t-batch:\tSpecifies Batch Processing Mode");
                Console.WriteLine("\t-encoding:\tSpecifies the file encoding when translating to UTF8 or XML.  Must be a windows codepage");
                Console.WriteLine("\t-character:\tSpecifies character conversion mode.");
                Console.WriteLine("\t-break:\tSpecifies MarcBreaker algorithm");
                Console.WriteLine("\t-make:\tSpecifies MarcMaker algorithm");
                Console.WriteLine("\t-marcxml:\tSpecifies MARCXML algorithm");
                Console.WriteLine("\t-xmlmarc:\tSpecifies the MARCXML to MARC algorithm");
                Console.WriteLine("\t-marc2json:\tSpecifies the MARC 2 JSON algorithm");
                Console.WriteLine("\t-json2marc:\tSpecifies the JSON 2 MARC algorithm");
                Console.WriteLine("\t-xml2json:\tSpecifies the XML to JSON algorithm");
                Console.WriteLine("\t-marctoxml:\tSpecifies MARC to XML algorithm");
                Console.WriteLine("\t-xmltomarc:\tSpecifies XML to MARC algorithm");
                Console.WriteLine("\t-xml:\tSpecifies the XML to XML algorithm");
                Console.WriteLine("\t-validate:\tSpecifies the MARCValidator algorithm.  If -rules options is present, validation validates against rules.  Without, it validates structure");
                Console.WriteLine("\t-dups?: \tWill report if duplicate records are likely.");
                Console.WriteLine("\t-clean:\tIf present with the -validate option, the program will clean invalid records from the file.  If not set, the program will just return structure errors.");
                Console.WriteLine("\t-task:\tPath of a task file to run.  Must have a -s and -d values defined.  -silent is optional");
                Console.WriteLine("\t-silent:\tRemoves all dialogs when running tasks.");
                Console.WriteLine("\t-join:\tSpecifies join MARC File algorithm");
                Console.WriteLine("\t\t-filter: sets file extension if using recurisve process");
                Console.WriteLine("\t\t-recursive: process data in all subdirectors");
                Console.WriteLine("\t-split:\tSpecifies split MARC File algorithm");
                Console.WriteLine("\t-records:\tSpecifies number of records per file [used with split command].");
                Console.WriteLine("\t-raw:\t[Optional] Turns of mnemonic processing (returns raw data)");
                Console.WriteLine("\t-utf8:\t[Optional] Turns on UTF-8 processing");
                Console.WriteLine("\t-marc8:\t[Optional] Turns on MARC-8 processing");
                Console.WriteLine("\t-pd:\t[Optional] When a Malformed record is encountered, it will modify the process from a stop process to one where an error is simply noted and a stub note is added to the result file.");
                Console.WriteLine("\t-bibframe:\tSpecifies the current bibframe transformation.  Currently, bibframe2.\n\t\tExample: >>cmarcedit.exe -s [yourfile] -d [output file] -bibframe -idfield 001 -baseuri http://www.example.com \n-output rdfxml");
                Console.WriteLine("\t-idfield:\t[Optional] Pairs with the bibframe conversion, sets the id field.  Defaults to 001.  Can be a field and subfield combination: i.e.: 035$a");
                Console.WriteLine("\t-baseuri:\t[Optional] Pairs with the bibframe conversion, sets the base uri.  Defaults to example.com");
                Console.WriteLine("\t-output:\t[Optional] Pairs with the bibframe conversion, sets schema output. Valid values: rdfxml");
                Console.WriteLine("\t-collections:\tPrint out all Linked Data Collections currently profiled.");
                Console.WriteLine("\t-buildlinks:\tSpecifies the Semantic Linking algorithm\nThis function needs to be paired with the -options parameter");
                // One long concatenated string listing the tokens the buildlinks option parser
                // accepts, followed by the index codes that can follow "viaf:".
                Console.WriteLine("\t-options\tSpecifies linking options to use: example: lcid,viaf:lc,oclcworkid:001,autodetect,3xx" +
                    "\t\tlcid: autodetects main entry\n" +
                    "\t\tautodetect: autodetects subjects and links to know values\n" +
                    "\t\toclcworkid: inserts link to oclc work id if present\n" +
                    "\t\t3xx: autodetects values in 3xx fields and links to known values\n" +
                    "\t\tlimit: limits values to specific defined collections.  Example: limit:mesh (limits to just mesh headings" +
                    "\t\trules: path to the linked data rules file." +
                    "\t\tviaf: linking 1xx/7xx using viaf.  Specify index after colon. If no index is provided, lc is assumed.\n" +
                    "\t\t\tVIAF Index Values:\n" +
                    "\t\t\tall -- all of viaf\n" +
                    "\t\t\tnla -- Australia's national index\n" +
                    "\t\t\tvlacc -- Belgium's Flemish file\n" +
                    "\t\t\tlac -- Canadian national file\n" +
                    "\t\t\tbnc -- Catalunya\n" +
                    "\t\t\tnsk -- Croatia\n" +
                    "\t\t\tnkc -- Czech.\n" +
                    "\t\t\tdbc -- Denmark (dbc)\n" +
                    "\t\t\tegaxa -- Egypt\n" +
                    "\t\t\tbnf -- France (BNF) \n" +
                    "\t\t\tsudoc -- France (SUDOC)\n" +
                    "\t\t\tdnb -- Germany\n" +
                    "\t\t\tjpg -- Getty (ULAN)\n" +
                    "\t\t\tbnc+bne -- Hispanica\n" +
                    "\t\t\tnszl -- Hungary\n" +
                    "\t\t\tisni -- ISNI\n" +
                    "\t\t\tndl -- Japan (NDL) \n" +
                    "\t\t\tnli -- Israel \n" +
                    "\t\t\ticcu -- Italy \n" +
                    "\t\t\tLNB -- Latvia \n" +
                    "\t\t\tLNL -- Lebannon \n" +
                    "\t\t\tlc -- LC (NACO)\n" +
                    "\t\t\tnta -- Netherlands\n" +
                    "\t\t\tbibsys -- Norway\n" +
                    "\t\t\tperseus -- Perseus\n" +
                    "\t\t\tnlp -- Polish National Library\n" +
                    "\t\t\tnukat -- Poland (Nukat)\n" +
                    "\t\t\tptbnp -- Portugal\n" +
                    "\t\t\tnlb -- Singapore\n" +
                    "\t\t\tbne -- Spain\n" +
                    "\t\t\tselibr -- Sweden\n" +
                    "\t\t\tswnl -- Swiss National Library\n" +
                    "\t\t\tsrp -- Syriac\n" +
                    "\t\t\trero -- Swiss RERO\n" +
                    "\t\t\trsl -- Russian \n" +
                    "\t\t\tbav -- Vatican\n" +
                    "\t\t\twkp -- Wikipedia\n");
                
                Console.WriteLine("\t-help:\tReturns usage information");
                
                return;
            }
            // Covers the whole dispatch. Any exception from the engine, the file system or value
            // parsing inside a mode is printed with its full details, and Main then ends.
            try
            {
                Console.WriteLine("Beginning Process...");
                // Break mode turns binary MARC into mnemonic text through ReadMarc, or through
                // BatchProcess with BFUNC_BREAK when -batch is set.
                if (strDefault == "break")
                {
                   if (boolHelp)
                    {
                        Console.WriteLine("Usage: cmarcedit.exe -break\n\t-s: Required: File to break\n\t-d: Destination File\n\t-raw|-utf8|-marc8: [Optional] -- sets character encoding\n\t-batch: [Optional] -- sets batch option\n\t-pd: [Optional] -- stops process on marc error");
                        return;
                    }
                    dt1 = System.DateTime.Now;
                    // In batch mode the engine returns the number of files produced. A positive
                    // count is success; otherwise the errorcode from BatchProcess is shown. The
                    // encoding switches are not passed on in batch mode.
                    if (boolBatch)
                    {
                        errorcode = 0;
                        int i = objEngine.BatchProcess(ref strSource, ref strDest,mengine60.mengine60.BATCH_FUNCTIONS.BFUNC_BREAK,out errorcode,false,"");
                        dt2 = System.DateTime.Now;
                        if (i > 0)
                        {
                            ts = dt2.Subtract(dt1);
                            if (objEngine.COMOutput != "")
                            {
                                Console.WriteLine(objEngine.COMOutput);
                            }
                            Console.WriteLine(i.ToString() + " files have been generated in " + ts.TotalSeconds.ToString("0.000000") + " seconds.");
                        }
                        else
                        {
                            Console.WriteLine("An error occurred during the batch process.\nError Number: " + errorcode.ToString());
                            Console.WriteLine("You can use the -pd switch to force output of malformed data");
                        }
                    }
                    else
                    {
                        // Maps the switch value to the selector ReadMarc takes here: 3 from -marc8
                        // becomes 5, 4 from -utf8 stays 4, and both the default 1 and 2 from -raw
                        // become 1. So in break mode -raw behaves exactly like giving no encoding
                        // switch.
                        switch (intEncoding)
                        {
                            case 3:
                                intEncoding = 5;
                                break;
                            case 4:
                                intEncoding = 4;
                                break;
                            default:
                                intEncoding = 1;
                                break;
                        }

                        // A user-defined encoding is applied only on the -utf8 path and only when
                        // -encoding was given. A numeric value goes to GetEncoding(int), a name to
                        // GetEncoding(string). An unknown code page or name throws, and the branch
                        // prints a message and returns before any conversion.
                        if (intEncoding == 4)
                        {
                            if (strEncoding != "marc8")
                            {
                                try
                                {
                                    objEngine.UserDefined_Encoding = helpers.IsNumeric(strEncoding) ? System.Text.Encoding.GetEncoding(Convert.ToInt32(strEncoding)) : System.Text.Encoding.GetEncoding(strEncoding);
                                }
                                catch
                                {
                                    Console.WriteLine("Provided encoding: " + strEncoding + " is not valid.  Valid codepages are found in the Windows Knowledge-Base...stopping");
                                    return;
                                }
                            }
                        }
                        // The error code is checked before the count. Even with no error, a count
                        // of zero or less is reported as a failure. COMOutput is printed first
                        // whenever the engine left text in it.
                        int intReturned = objEngine.ReadMarc(ref strSource, ref strDest, out errorcode, intEncoding);
                        dt2 = System.DateTime.Now;
                        if (errorcode > 0)
                        {
                            Console.WriteLine("An error occurred during the breaking process.\nError Number: " + errorcode.ToString());
                            Console.WriteLine("You can use the -pd switch to force output of malformed data");
                        }
                        else
                        {
                            ts = dt2.Subtract(dt1);
                            if (objEngine.COMOutput != "")
                            {
                                Console.WriteLine(objEngine.COMOutput);
                            }
                            if (intReturned > 0)
                            {
                                Console.WriteLine(intReturned.ToString() + " records have been processed in " + ts.TotalSeconds.ToString("0.000000") + " seconds.");
                            }
                            else
                            {
                                Console.WriteLine("An error has occurred while processing your file.\nYou can use the -pd switch to force output of malformed data");
                            }

                        }
                    }
                }
                else if (strDefault == "marcxml")
                {
                    // Converts a MARC source, or mnemonic text compiled to MARC first, into
                    // MARCXML with ReadMARCXML. Unlike break, it applies -encoding whether or not
                    // -utf8 was given.
                    if (boolHelp)
                    {
                        Console.WriteLine("Usage: cmarcedit.exe -marcxml\n\t-s: Required: File to break\n\t-d: Destination File\n\t-raw|-utf8|-marc8: [Optional] -- sets character encoding\n\t-batch: [Optional] -- sets batch option\n\t-pd: [Optional] -- stops process on marc error");
                        return;
                    }
                    dt1 = System.DateTime.Now;
                    if (boolBatch)
                    {
                        // In batch mode the encoding is resolved first, so an invalid -encoding
                        // stops the run before BatchProcess walks any files.
                        if (strEncoding != "marc8")
                        {
                            try
                            {
                                objEngine.UserDefined_Encoding = helpers.IsNumeric(strEncoding) ? System.Text.Encoding.GetEncoding(Convert.ToInt32(strEncoding)) : System.Text.Encoding.GetEncoding(strEncoding);
                                
                            }
                            catch
                            {
                                Console.WriteLine("Provided encoding: " + strEncoding + " is not valid.  Valid codepages are found in the Windows Knowledge-Base...stopping");
                                return;
                            }
                        }
                        errorcode = 0;
                        int i = objEngine.BatchProcess(ref strSource, ref strDest,mengine60.mengine60.BATCH_FUNCTIONS.BFUNC_MARCXML,out errorcode,false,"");
                        dt2 = System.DateTime.Now;
                        if (i > 0)
                        {
                            ts = dt2.Subtract(dt1);
                            Console.WriteLine(i.ToString() + " files have been generated in " + ts.TotalSeconds.ToString("0.000000") + " seconds.");
                        }
                        else
                        {
                            Console.WriteLine("An error occurred during the batch process.\nError Number: " + errorcode.ToString());
                        }
                    }
                    else
                    {
                        if (strEncoding != "marc8")
                        {
                            try
                            {
                                objEngine.UserDefined_Encoding = helpers.IsNumeric(strEncoding) ? System.Text.Encoding.GetEncoding(Convert.ToInt32(strEncoding)) : System.Text.Encoding.GetEncoding(strEncoding);
                                
                            }
                            catch
                            {
                                Console.WriteLine("Provided encoding: " + strEncoding + " is not valid.  Valid codepages are found in the Windows Knowledge-Base...stopping");
                                return;
                            }
                        }
                        // A source that fails IsMARC is taken as mnemonic text. It is compiled
                        // into a temporary binary file, and strSource is pointed at that file, so
                        // ReadMARCXML always receives binary MARC. When compiling fails, the
                        // temporary file is removed and the branch returns without converting.
                        string strM = "";
                        if (IsMARC(strSource) == false)
                        {
                            strM = Path.GetTempFileName();
                            intReturn = objEngine.ReadMnemonic(ref strSource, ref strM, out errorcode);
                            if (errorcode != 0)
                            {
                                Console.WriteLine("An error occurred while processing mnemonic file. Error number: " + errorcode.ToString());
                                try
                                {
                                    if (!string.IsNullOrEmpty(strM))
                                    {
                                        File.Delete(strM);
                                    }
                                }
                                catch
                                { }
                                return;
                            }

                            errorcode = 0;
                            strSource = strM;
                        }


                        // Reached both for a binary source and for the compiled temporary file.
                        // errorcode is overwritten by this call, so the check below reflects only
                        // the XML conversion.
                        intReturn = objEngine.ReadMARCXML(ref strSource, ref strDest,true, out errorcode);

                        // The temporary file is removed whether or not the conversion succeeded.
                        // strM stays empty for a binary source, so nothing is deleted in that
                        // case.
                        try
                        {
                            if (!string.IsNullOrEmpty(strM))
                            {
                                File.Delete(strM);
                            }
                        }
                        catch
                        { }

                        dt2 = System.DateTime.Now;
                        if (errorcode > 0)
                        {
                            Console.WriteLine("An error occurred during the breaking process.\nError Number: " + errorcode.ToString());
                        }
                        else
                        {
                            ts = dt2.Subtract(dt1);
                            if (objEngine.COMOutput != "")
                            {
                                Console.WriteLine(objEngine.COMOutput);
                            }

                            Console.WriteLine(intReturn.ToString() + " records have been processed in " + ts.TotalSeconds.ToString("0.000000") + " seconds.");
                        }
                    }


                }
                else if (strDefault == "xmlmarc")
                {
                     // Turns MARCXML back into binary MARC through the -mxslt stylesheet. The
                     // batch form passes that stylesheet to the BatchProcess overload that takes
                     // an extra path.
                     if (boolHelp)
                    {
                        Console.WriteLine("Usage: cmarcedit.exe -xmlmarc\n\t-s: Required: File to break\n\t-d: Destination File\n\t-xslt: XSLT path of transformation\n\t-raw|-utf8|-marc8: [Optional] -- sets character encoding\n\t-batch: [Optional] -- sets batch option\n\t-pd: [Optional] -- stops process on marc error");
                        return;
                    }
                    dt1 = System.DateTime.Now;
                    if (boolBatch)
                    {
                        errorcode = 0;
                        int i = objEngine.BatchProcess(ref strSource, ref strDest, ref strMXSLT,mengine60.mengine60.BATCH_FUNCTIONS.BFUNC_MARCXML, out errorcode,false,"");
                        dt2 = System.DateTime.Now;
                        if (i > 0)
                        {
                            ts = dt2.Subtract(dt1);
                            Console.WriteLine(i.ToString() + " files have been generated in " + ts.TotalSeconds.ToString("0.000000") + " seconds.");
                        }
                        else
                        {
                            Console.WriteLine("An error occurred during the batch process.\nError Number: " + errorcode.ToString());
                        }
                    }
                    else
                    {
                        // Selector mapping used by xmlmarc, marctoxml, xmltomarc and make: 3 stays
                        // 3, 4 from -utf8 becomes 2, and the default 1 and 2 from -raw both become
                        // 1.
                        switch (intEncoding)
                        {
                            case 3:
                                intEncoding = 3;
                                break;
                            case 4:
                                intEncoding = 2;
                                break;
                            default:
                                intEncoding = 1;
                                break;
                        }

                        intReturn = objEngine.ReadMARCXMLtoMARC(ref strSource, ref strDest, ref strMXSLT, false, out errorcode,intEncoding);
                        dt2 = System.DateTime.Now;
                        if (errorcode > 0)
                        {
                            Console.WriteLine("An error occurred during the breaking process.\nError Number: " + errorcode.ToString());
                        }
                        else
                        {
                            ts = dt2.Subtract(dt1);
                            Console.WriteLine(intReturn.ToString() + " records have been processed in " + ts.TotalSeconds.ToString("0.000000") + " seconds.");
                        }
                    }
                }
                else if (strDefault == "xml")
                {
                     if (boolHelp)
                    {
                        Console.WriteLine("Usage: cmarcedit.exe -xml\n\t-s: Required: File to break\n\t-d: Destination File\n\t-xslt: Path to xslt translation\n\t-pd: [Optional] -- stops process on marc error");
                        return;
                    }
                    dt1 = System.DateTime.Now;
                    // Applies the -xslt stylesheet to an XML file with no stylesheet parameters
                    // (null). There is no batch or encoding handling in this mode.
                    intReturn = objEngine.ReadXMLtoXML(ref strSource, ref strDest, ref strXSLT, out errorcode, null);
                    dt2 = System.DateTime.Now;
                    if (errorcode > 0)
                    {
                        Console.WriteLine("An error occurred during the breaking process.\nError Number: " + errorcode.ToString());
                    }
                    else
                    {
                        ts = dt2.Subtract(dt1);
                        Console.WriteLine(intReturn.ToString() + " records have been processed in " + ts.TotalSeconds.ToString("0.000000") + " seconds.");
                    }
                }
                else if (strDefault == "marctoxml")
                {
                    if (boolHelp)
                    {
                        Console.WriteLine("Usage: cmarcedit.exe -marctoxml\n\t-s: Required: File to break\n\t-d: Destination File\n\t-mxslt: [Optional] Path to translation from mnemonic MARCXML to mnemonic\n\t-raw|-utf8|-marc8: [Optional] -- sets character encoding\n\t-batch: [Optional] -- sets batch option\n\t-pd: [Optional] -- stops process on marc error");
                        return;
                    }

                    dt1 = System.DateTime.Now;

                    // The selector is mapped here, but ReadMARCtoXML is called without it; only
                    // UserDefined_Encoding, set just below, reaches the engine.
                    switch (intEncoding)
                    {
                        case 3:
                            intEncoding = 3;
                            break;
                        case 4:
                            intEncoding = 2;
                            break;
                        default:
                            intEncoding = 1;
                            break;
                    }
                    if (strEncoding != "marc8")
                    {
                        try
                        {
                            
                            objEngine.UserDefined_Encoding = helpers.IsNumeric(strEncoding) ? System.Text.Encoding.GetEncoding(Convert.ToInt32(strEncoding)) : System.Text.Encoding.GetEncoding(strEncoding);
                        }
                        catch
                        {
                            Console.WriteLine("Provided encoding: " + strEncoding + " is not valid.  Valid codepages are found in the Windows Knowledge-Base...stopping");
                            return;
                        }
                    }

                    // Batch form. -s names a directory, every output goes into a "processed_files"
                    // subfolder beneath it, and -d is reused as a semicolon-separated list of
                    // extensions. For example, with -s in and -d ".mrc;.dat", "a.MRC" matches
                    // case-insensitively and is written as in/processed_files/a.xml, while "b.txt"
                    // is skipped.
                    if (boolBatch)
                    {
                        intReturn = 0;
                        string[] strExtensions;
                        string strTarget = "";
                        errorcode = 0;
                        if (!Directory.Exists(strSource))
                        {
                            intReturn = -1;
                        }

                        // A trailing separator is added so that the subfolder name and the output
                        // paths can be built by plain string concatenation.
                        try
                        {
                            if (!strSource.EndsWith(Path.DirectorySeparatorChar.ToString()))
                            {
                                strSource += Path.DirectorySeparatorChar.ToString();
                            }
                            Directory.CreateDirectory(strSource + "processed_files");
                        }
                        catch (Exception exc)
                        {
                            intReturn = -1;
                            Console.WriteLine(exc.ToString());
                            return;
                        }

                        // An empty -d splits into a single empty string, and the check below then
                        // selects every file. Directory.GetFiles is not recursive, so files in
                        // subfolders are not processed.
                        strExtensions = strDest.Split(";".ToCharArray());
                        foreach (string strFile in Directory.GetFiles(strSource))
                        {
                            strTarget = "";
                            if (strExtensions.Length == 1)
                            {
                                if (strExtensions[0] == "")
                                {
                                        strTarget = strFile;
                                }
                            }

                            if (strTarget.Length == 0)
                            {
                                foreach (string str in strExtensions)
                                {
                                    if (strFile.ToLower().EndsWith(str.ToLower()))
                                    {
                                        strTarget = strFile;
                                        break;
                                    }
                                }
                            }

                            if (strTarget != "")
                            {
                                string strDestFile = (strSource + "processed_files" + Path.DirectorySeparatorChar.ToString() + Path.GetFileNameWithoutExtension(strFile) + ".xml");
                                // Record counts are summed across files. errorcode is overwritten
                                // by each call, so the check after the loop sees only the last
                                // file's result.
                                intReturn += objEngine.ReadMARCtoXML(ref strTarget, ref strDestFile, ref strXSLT, false, out errorcode);
                            }
                        }
                    }
                    else
                    {
                        // Single-file form. It uses the -xslt path, not -mxslt.
                        intReturn = objEngine.ReadMARCtoXML(ref strSource, ref strDest, ref strXSLT, false, out errorcode);
                    }
                    dt2 = System.DateTime.Now;
                    if (errorcode > 0)
                    {
                        Console.WriteLine("An error occurred during the breaking process.\nError Number: " + errorcode.ToString());
                    }
                    else
                    {
                        ts = dt2.Subtract(dt1);
                        Console.WriteLine(intReturn.ToString() + " records have been processed in " + ts.TotalSeconds.ToString("0.000000") + " seconds.");
                    }
                }
                else if (strDefault == "xmltomarc")
                {
                    if (boolHelp)
                    {
                        Console.WriteLine("Usage: cmarcedit.exe -xmltomarc\n\t-s: Required: File to break\n\t-d: Destination File\n\t-mxslt: Path to MARCXML to mnemonic transformation\n\t-xslt: Path from XML to MARCXML\n\t-raw|-utf8|-marc8: [Optional] -- sets character encoding\n\t-batch: [Optional] -- sets batch option\n\t-pd: [Optional] -- stops process on marc error");
                        return;
                    }
                    // XML to binary MARC. It takes both stylesheets: -xslt for XML to MARCXML and
                    // -mxslt for MARCXML onward, plus the mapped encoding selector.
                    string[] strExtensions;
                    string strTarget = "";
                    dt1 = System.DateTime.Now;
                    switch (intEncoding)
                    {
                        case 3:
                            intEncoding = 3;
                            break;
                        case 4:
                            intEncoding = 2;
                            break;
                        default:
                            intEncoding = 1;
                            break;
                    }
                    // Uses the same directory and extension-list scheme as batch marctoxml, with
                    // ".mrc" outputs. A source directory that does not exist makes this branch
                    // return without any message.
                    if (boolBatch)
                    {
                        intReturn = 0;
                        strExtensions = strDest.Split(";".ToCharArray());
                        errorcode = 0;
                        if (!Directory.Exists(strSource))
                        {
                            intReturn = -1;
                            return;
                        }
                        try
                        {
                            if (!strSource.EndsWith(Path.DirectorySeparatorChar.ToString()))
                            {
                                strSource += Path.DirectorySeparatorChar.ToString();
                            }
                            Directory.CreateDirectory(strSource + "processed_files");
                        }
                        catch (Exception exc)
                        {
                            intReturn = -1;
                            Console.WriteLine(exc.ToString());
                            return;
                        }

                        foreach (string strFile in Directory.GetFiles(strSource))
                        {

                            strTarget = "";

                            if (strExtensions.Length == 1)
                            {
                                if (strExtensions[0] == "")
                                {
                                    strTarget = strFile;
                                }
                            }

                            if (strTarget.Length == 0)
                            {
                                foreach (string str in strExtensions)
                                {
                                    if (strFile.ToLower().EndsWith(str.ToLower()))
                                    {
                                        strTarget = strFile;
                                        break;
                                    }
                                }
                            }

                            if (strTarget != "")
                            {
                                string strDestFile = (strSource + "processed_files" + Path.DirectorySeparatorChar.ToString() + Path.GetFileNameWithoutExtension(strFile) + ".mrc");
                                intReturn += objEngine.ReadXMLtoMARC(ref strTarget, ref strDestFile, ref strXSLT, ref  strMXSLT, false, out errorcode,intEncoding);
                            }
                        }
                    }
                    else
                    {
                        intReturn = objEngine.ReadXMLtoMARC(ref strSource, ref strDest, ref strXSLT, ref strMXSLT, false, out errorcode,intEncoding);
                    }
                    dt2 = System.DateTime.Now;
                    if (errorcode > 0)
                    {
                        Console.WriteLine("An error occurred during the breaking process.\nError Number: " + errorcode.ToString());
                    }
                    else
                    {
                        ts = dt2.Subtract(dt1);
                        Console.WriteLine(intReturn.ToString() + " records have been processed in " + ts.TotalSeconds.ToString("0.000000") + " seconds.");
                    }
                }

                else if (strDefault == "make")
                {
                    // Make mode compiles mnemonic text into binary MARC through ReadMnemonic, or
                    // BatchProcess with BFUNC_MAKE when -batch is set. It uses the same selector
                    // mapping as xmlmarc.
                    if (boolHelp)
                    {
                        Console.WriteLine("Usage: cmarcedit.exe -make\n\t-s: Required: Source File\n\t-d: Destination File\n\t-raw|-utf8|-marc8: [Optional] -- sets character encoding\n\t-batch: [Optional] -- sets batch option\n\t-pd: [Optional] -- stops process on marc error");
                        return;
                    }
                    dt1 = System.DateTime.Now;
                    if (boolBatch)
                    {
                        errorcode = 0;
                        int i = objEngine.BatchProcess(ref strSource, ref strDest,mengine60.mengine60.BATCH_FUNCTIONS.BFUNC_MAKE,out errorcode,false,"");
                        dt2 = System.DateTime.Now;
                        if (i > 0)
                        {
                            ts = dt2.Subtract(dt1);
                            Console.WriteLine(i.ToString() + " files have been generated in " + ts.TotalSeconds.ToString("0.000000") + " seconds.");
                        }
                        else
                        {
                            Console.WriteLine("An error occurred during the batch process.\nError Number: " + errorcode.ToString());
                        }
                    }
                    else
                    {
                        switch (intEncoding)
                        {
                            case 3:
                                intEncoding = 3;
                                break;
                            case 4:
                                intEncoding = 2;
                                break;
                            default:
                                intEncoding = 1;
                                break;
                        }

                        intReturn = objEngine.ReadMnemonic(ref strSource, ref strDest, out errorcode, intEncoding);
                        dt2 = System.DateTime.Now;
                        if (errorcode > 0)
                        {
                            Console.WriteLine("An error occurred during the breaking process.\nError Number: " + errorcode.ToString());
                        }
                        else
                        {
                            ts = dt2.Subtract(dt1);
                            Console.WriteLine(intReturn.ToString() + " records have been processed in " + ts.TotalSeconds.ToString("0.000000") + " seconds.");
                        }
                    }
                }
                else if (strDefault == "xml2json")
                {
                    if (boolHelp)
                    {
                        Console.WriteLine("Usage: cmarcedit.exe -xml2json\n\t-s: Required: Source file\n\t-d: Required: Destination file");
                        return;
                    }
                    // The record count is not captured in this mode. The test is errorcode != 0,
                    // so a negative code also counts as failure, whereas most other branches only
                    // test for values above zero.
                    dt1 = System.DateTime.Now;
                    objEngine.ReadXMLtoJSON(ref strSource, ref strDest, out errorcode);
                    dt2 = System.DateTime.Now;
                    if (errorcode != 0)
                    {
                        Console.WriteLine("An error occurred during the process.\nError Number: " + errorcode.ToString());
                    }
                    else
                    {
                        ts = dt2.Subtract(dt1);
                        Console.WriteLine("Records have been processed in " + ts.TotalSeconds.ToString("0.000000") + " seconds.");
                    }
                }
                else if (strDefault == "json2marc")
                {
                   if (boolHelp)
                    {
                        Console.WriteLine("Usage: cmarcedit.exe -json2marc\n\t-s: Required: Source File\n\t-d: Destination File\n\t-pd: [Optional] -- stops process on marc error");
                        return;
                    }
                    dt1 = System.DateTime.Now;
                    // JSON to binary MARC. There is no encoding or batch handling, and failure
                    // means errorcode above zero.
                    intReturn = objEngine.ReadJSONtoMARC(ref strSource, ref strDest, out errorcode);
                    dt2 = System.DateTime.Now;
                    if (errorcode > 0)
                    {
                        Console.WriteLine("An error occurred during the breaking process.\nError Number: " + errorcode.ToString());
                    }
                    else
                    {
                        ts = dt2.Subtract(dt1);
                        Console.WriteLine(intReturn.ToString() + " records have been processed in " + ts.TotalSeconds.ToString("0.000000") + " seconds.");
                    }
                }
                else if (strDefault == "marc2json")
                {
                    if (boolHelp)
                    {
                        Console.WriteLine("Usage: cmarcedit.exe -marc2json\n\t-s: Required: Source File\n\t-d: Destination File\n\t-pd: [Optional] -- stops process on marc error");
                        return;
                    }
                    dt1 = System.DateTime.Now;
                    // Binary MARC to JSON, with the same reporting as json2marc.
                    intReturn = objEngine.ReadMARCtoJSON(ref strSource, ref strDest, out errorcode);
                    dt2 = System.DateTime.Now;
                    if (errorcode > 0)
                    {
                        Console.WriteLine("An error occurred during the breaking process.\nError Number: " + errorcode.ToString());
                    }
                    else
                    {
                        ts = dt2.Subtract(dt1);
                        Console.WriteLine(intReturn.ToString() + " records have been processed in " + ts.TotalSeconds.ToString("0.000000") + " seconds.");
                    }

                }
                else if (strDefault == "split")
                {
                    if (boolHelp)
                    {
                        Console.WriteLine("Usage: cmarcedit.exe -split\n\t-s: Required: Source File\n\t-d: Destination Directory\n");
                        return;
                    }
                    dt1 = System.DateTime.Now;
                    // The settings are echoed before splitting so that the chosen record count per
                    // file is visible. The file count printed is the engine's return value plus
                    // one: a return of 4 prints 5.
                    Console.WriteLine("Source: " + strSource + "\nDest: " + strDest + "\nrecords: " + intRecs.ToString());
                    intReturn = objEngine.Split_MARCFile(ref strSource, ref strDest, intRecs);
                    dt2 = System.DateTime.Now;
                    ts = dt2.Subtract(dt1);
                    Console.WriteLine(Convert.ToString(intReturn + 1) + " files have been generated in " +
                        ts.TotalSeconds.ToString("0.000000") + " seconds");
                }
                else if (strDefault == "join")
                {
                    if (boolHelp)
                    {
                        Console.WriteLine("Usage: cmarcedit.exe -join\n\t-s: Required: Source File [Can be a file or directory]\n\t-d: Destination File\n\t-filter: [Optional] Extension to process if used in batch mode\n\t-recursive: [Optional] If a directory is in the source, this will join all subdirectory");
                        return;
                    }
                    dt1 = System.DateTime.Now;
                    // With -recursive, helpers.ProcessDirectory expands the source directory using
                    // the extension filter. Semicolons in a hand-written list become the '|'
                    // separator that Join_MARCFile receives: "a.mrc;b.mrc" becomes "a.mrc|b.mrc".
                    if (boolRecursive)
                    {
                        strSource = helpers.ProcessDirectory(strSource, strFilter.Split(";".ToCharArray()));
                    }

                    strSource = strSource.Replace(";", "|");
                    // The count returned by Join_MARCFile is not checked, so the completion
                    // message is printed whatever the engine reports.
                    int files = objEngine.Join_MARCFile(ref strSource, ref strDest);
                    dt2 = System.DateTime.Now;
                    ts = dt2.Subtract(dt1);
                    Console.WriteLine("Files have been joined in " + ts.TotalSeconds.ToString("0.000000") + " seconds");
                }
                else if (strDefault == "task")
                {
                    // Runs a saved task file against the -s and -d paths. Exceptions are caught
                    // here, so the final newline after the dispatch is still written.
                    dt1 = System.DateTime.Now;
                    try
                    {
                        TaskClass.RunTask(strSource, strDest, strJobParams, false,null, false);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("Error processing Task.  Error Information:\n" + e.ToString());
                    }
                }
                else if (strDefault == "dups?")
                {
                    // A quick duplicate test on a binary or mnemonic file, chosen by IsMARC.
                    // Output appears only when duplicates are likely; when they are not, nothing
                    // is printed.
                    if (!File.Exists(strSource))
                    {
                        Console.WriteLine("Source File does not exist...Stopping.");
                        return;
                    }
                    
                    bool bmarc = IsMARC(strSource);
                    marcvalidator.Validator objValidator = new marcvalidator.Validator();
                    if (objValidator.Quick_Dup_Test(strSource, bmarc) == true)
                    {
                        Console.WriteLine("This file likely has duplicate records. Duplicates determined by using the following criteria: " + objValidator.CONTROL_FIELDS + " as match points.");
                        return;
                    }
                }
                else if (strDefault == "marccount") 
                {
                    // Counts records by converting the source into a throwaway temporary file with
                    // a new engine instance: binary MARC is broken with ReadMarc, mnemonic text is
                    // compiled with ReadMnemonic. The count returned by that conversion is
                    // printed, and any negative value prints as "-1".
                    if (boolHelp)
                    {
                        Console.WriteLine("Usage: cmarcedit.exe -s [source] -marccount");
                        return;
                    }
                    if (!File.Exists(strSource))
                    {
                        Console.WriteLine("Source File does not exist...Stopping.");
                        return;
                    }

                    string strTemp = Path.GetTempFileName();

                    bool bmarc = IsMARC(strSource);
                    int ret = 0;

                    if (bmarc == true)
                    {
                        ret = new mengine60.mengine60().ReadMarc(ref strSource, ref strTemp, out errorcode);
                    }
                    else
                    {
                        ret = new mengine60.mengine60().ReadMnemonic(ref strSource, ref strTemp, out errorcode);
                    }

                    if (ret > -1)
                    {
                        Console.WriteLine(ret.ToString());
                    }
                    else
                    {
                        Console.WriteLine("-1");
                    }

                    try
                    {
                        System.IO.File.Delete(strTemp);
                    }
                    catch { }
                    return;
                }
                else if (strDefault == "fieldcount")
                {
                    if (boolHelp)
                    {
                        Console.WriteLine("Usage: cmarcedit.exe -s [source] -d [dest] -fieldcount [tab|xml|html]");
                        return;
                    }
                    // The field report is built from mnemonic text. A binary source is first
                    // broken into a temporary mnemonic file, and strSource is redirected to it. A
                    // mnemonic source is passed as it is.
                    if (!File.Exists(strSource))
                    {
                        Console.WriteLine("Source File does not exist...Stopping.");
                        return;
                    }

                    string strTemp = "";
                    if (IsMARC(strSource) == true)
                    {
                        mengine60.mengine60 obj = new mengine60.mengine60();
                        strTemp = Path.GetTempFileName();

                        if (obj.ReadMarc(ref strSource, ref strTemp, out errorcode) > -1)
                        {
                            strSource = strTemp;
                        }
                        else
                        {
                            Console.WriteLine("Error processing MARC file");
                            Console.WriteLine("ErrorCode: " + errorcode.ToString());
                            return;
                        }
                    }

                    // The report format defaults to TAB. Only the exact words "xml" and "html"
                    // switch it, so any other value gives a tab report.
                    meedit60.meedit60.ReportType xType = meedit60.meedit60.ReportType.TAB;

                    if (strReportType == "xml")
                    {
                        xType = meedit60.meedit60.ReportType.XML;
                    }
                    else if (strReportType == "html") 
                    {
                        xType = meedit60.meedit60.ReportType.HTML;

                    }
                    meedit60.meedit60 objEdit = new meedit60.meedit60("");
                    try
                    {
                        Console.WriteLine(strSource);
                        objEdit.GenerateFieldCountReport(strSource, strDest, xType);
                        Console.WriteLine("Field Report Process has completed.");
                        Console.WriteLine("Report saved to: " + strDest);
                        if (!string.IsNullOrEmpty(strTemp)) 
                        {
                            if (File.Exists(strTemp))
                            {
                                try
                                {
                                    File.Delete(strTemp);
                                }
                                catch
                                { }
                            }
                        }
                    }
                    catch (Exception exc)
                    {
                        Console.WriteLine("Field Report Process encountered an error");
                        Console.WriteLine("Error Information: \n" + exc.ToString());
                    }
                    return;
                }
                else if (strDefault == "validate")
                {
                    // With a rules file, validation runs against the rules and the report is
                    // copied over -d. Without one, only the record structure is checked. A rules
                    // path that was given but does not exist stops the branch.
                    if (!File.Exists(strSource))
                    {
                        Console.WriteLine("Source File does not exist...Stopping.");
                        return;
                    }

                    if (!string.IsNullOrEmpty(strRules) && !File.Exists(strRules))
                    {
                        Console.WriteLine("Rules file cannot be left blank....Stopping.");
                        return;
                    }

                    if (!string.IsNullOrEmpty(strRules))
                    {
                        bool bmarc = IsMARC(strSource);
                        marcvalidator.Validator objRule = new marcvalidator.Validator();
                        int intcount = 0;
                        // Validate_Tags returns the path of the report it wrote and fills
                        // intcount. When that file does not exist, nothing is printed.
                        string newfile = objRule.Validate_Tags(strRules, strSource, bmarc, ref intcount);
                        if (File.Exists(newfile))
                        {
                            try
                            {
                                File.Copy(newfile, strDest, true);
                                Console.WriteLine("Validation has been completed.  Report has been saved to: " + strDest);
                                return;
                            }
                            catch
                            {
                                Console.WriteLine("Validation could not be completed...stopping.");
                                return;
                            }
                        }
                    }
                    else
                    {
                        //Need to figure out if mnemonic or MARC file
                        if (IsMARC(strSource) == true)
                        {
                            // CheckFile returns file paths: [0] is the report. When cleaning
                            // produced output, the array has three entries, with [1] the error
                            // file and [2] the cleaned file. The element count is printed before
                            // the report text.
                            string[] results = new marcvalidator.Validator().CheckFile(strSource, boolClean);
                            Console.WriteLine(results.Length);
                            if (File.Exists(results[0]))
                            {
                                if (results.Length == 3)
                                {
                                    Console.WriteLine("File has been cleaned." + System.Environment.NewLine + "Cleaned File: " + results[2] + System.Environment.NewLine + "Error File: " + results[1] + System.Environment.NewLine + System.Environment.NewLine);
                                }

                                StreamReader sr = new StreamReader(results[0], System.Text.Encoding.GetEncoding(1252), false);
                                Console.WriteLine(sr.ReadToEnd());
                                sr.Close();
                            }
                        }
                        else
                        {
                            // Mnemonic sources go through ReadMnemonicFile, which uses a separate
                            // validator call and handles large logs differently.
                            ReadMnemonicFile(strSource, boolClean);
                        }
                    }
                }
                else if (strDefault == "character")
                {
                    // A fixed marker line is printed before anything else in this mode. chelp is
                    // shared by -help and by the error path for a malformed -encoding value.
                    Console.WriteLine("in the right function");
                    string chelp = "Usage: cmarcedit.exe -character\n\t-s: Required: Source File [Can be a file or directory]\n\t-d: Required: Destination File[Can be a file or directory]\n\t\t: *NOTE* if recursion is used, -s and -d must be directories\n\t-recursive: [Optional] If a directory is in the source, \n\t\t this will process all files in a directory with extension .mrc.\n\t\t Use -filter to process other extensions\n\t-filter: [Optional] semi-colon delimited list of file extensions\n\t\t to process.  [Example: -filter .out;.mrc]";
                    if (boolHelp)
                    {

                        Console.WriteLine(chelp);
                        return;
                    }

                    // Source and destination are compared as exact strings, so two different
                    // spellings of the same path are not treated as identical here.
                    if (strSource == strDest)
                    {
                        Console.WriteLine("The Source file and Destination file cannot be identical.");
                        return;
                    }

                    // Recursive runs need a source directory. A file that sits at the destination
                    // path is deleted so a directory of that name can be created, and a trailing
                    // separator is added before the directory is created.
                    if (boolRecursive)
                    {
                        if (!Directory.Exists(strSource))
                        {
                            Console.Write("Specified Directory: " + strSource + " for batch process doesn't appear to exist");
                            return;
                        }

                        if (File.Exists(strDest))
                        {
                            try
                            {
                                File.Delete(strDest);
                            }
                            catch { }
                        }

                        if (!Directory.Exists(strDest))
                        {
                            try
                            {
                                if (!strDest.EndsWith(Path.DirectorySeparatorChar.ToString()))
                                {
                                    strDest += Path.DirectorySeparatorChar.ToString();
                                }
                                Console.WriteLine(strDest);
                                Directory.CreateDirectory(strDest);
                            }
                            catch (Exception e)
                            {
                                Console.WriteLine("Unable to access/create directory: " + strDest + "...stopping");
                                Console.WriteLine(e.ToString());
                                return;
                            }
                        }
                    }
                    else
                    {
                        if (!File.Exists(strSource))
                        {
                            Console.WriteLine("Source File does not exist...Stopping.");
                            return;
                        }
                    }
                    if (String.IsNullOrEmpty(strDest))
                    {
                        Console.WriteLine("Destintation File/Folder must be defined");
                        return;
                    }

                    if (String.IsNullOrEmpty(strEncoding))
                    {
                        Console.WriteLine(chelp);
                        return;
                    }

                    // -encoding must be a "from,to" pair here. Because the default "marc8" has no
                    // comma, this mode prints its usage unless -encoding is given explicitly.
                    if (strEncoding.IndexOf(",") == -1)
                    {
                        Console.WriteLine(chelp);
                        return;
                    }

                    string[] strNames = strEncoding.Split(",".ToCharArray());

                    // Only the first two comma-separated parts are used, after trimming; further
                    // parts are ignored.
                    string sFrom = strNames[0].Trim();
                    string sTo = strNames[1].Trim();
                    int iFrom = 0;
                    int iTo = 0;

                    // The target name is mapped to a number: "marc8" or an empty value gives 0,
                    // "utf8" gives 1, and a numeric value is used as a Windows code page. Any
                    // other text is cut before the space that precedes "(": "1251 (Cyrillic)" has
                    // "(" at index 5, so Substring(0, 4) yields "1251". Text without "(" makes
                    // IndexOf return -1, Substring(0, -2) then throws, and the outer catch reports
                    // the exception.
                    if (sTo != "" && sTo.ToLower() != "marc8" && sTo.ToLower() != "utf8")
                    {
                        if (helpers.IsNumeric(sTo)==true)
                        {
                            iTo = Convert.ToInt32(sTo);
                        }
                        else
                        {
                            
                            sTo = sTo.Substring(0, sTo.IndexOf("(") - 1).Trim();
                            iTo = Convert.ToInt32(sTo);
                        }
                    }
                    else
                    {
                        switch (sTo.ToLower())
                        {
                            case "marc8":
                                iTo = 0;
                                break;
                            case "utf8":
                                iTo = 1;
                                break;
                            default:
                                iTo = 0;
                                break;
                        }
                    }

                    // The source name is parsed by the same rules as the target, so
                    // ConvertEncoding always receives 0 for MARC-8, 1 for UTF-8 or a real code
                    // page number.
                    if (sFrom != "" && sFrom.ToLower() != "marc8" && sFrom.ToLower() != "utf8")
                    {
                        if (helpers.IsNumeric(sFrom) == true)
                        {
                            iFrom = Convert.ToInt32(sFrom);
                        }
                        else
                        {
                            
                            sFrom = sFrom.Substring(0, sFrom.IndexOf("(") - 1).Trim();
                            iFrom = Convert.ToInt32(sFrom);
                        }
                    }
                    else
                    {
                        switch (sFrom.ToLower())
                        {
                            case "marc8":
                                iFrom = 0;
                                break;
                            case "utf8":
                                iFrom = 1;
                                break;
                            default:
                                iFrom = 0;
                                break;
                        }
                    }

                    // The recursive expansion is split on '|'. A single source has no '|' and
                    // yields a one-element array. Empty entries are skipped.
                    if (boolRecursive)
                    {
                        strSource = helpers.ProcessDirectory(strSource, strFilter.Split(";".ToCharArray()));
                    }

                    string[] files = strSource.Split("|".ToCharArray());
                    string sFinalTarget = strDest;
                    foreach (string sourceFile in files)
                    {
                        if (sourceFile.Trim().Length != 0)
                        {
                            // In recursive mode each output keeps only the source file name,
                            // placed directly in the destination directory: src/sub/x.mrc goes to
                            // dest/x.mrc. Otherwise -d is used as given.
                            if (boolRecursive)
                            {
                                sFinalTarget = strDest;
                                if (!strDest.EndsWith(Path.DirectorySeparatorChar.ToString()))
                                {
                                    sFinalTarget = strDest + Path.DirectorySeparatorChar.ToString();
                                }
                                sFinalTarget += Path.GetFileName(sourceFile);
                            }
                            Console.WriteLine("Starting to process " + sourceFile + "\nSaving to: " + sFinalTarget);
                            ConvertEncoding(sourceFile, sFinalTarget, iFrom, iTo);
                            Console.WriteLine("Completed processing file: " + sourceFile);
                        }
                    }

                    Console.WriteLine("\nProcess has been completed.");
                    return;
                }
                else if (strDefault == "export_delimited")
                {
                    // Tab-delimited export. The source and the rules file must both exist. The
                    // rules file lists the fields to export and can switch normalization on or
                    // off.
                    bool boolIsMarc = false;

                    if (!File.Exists(strSource))
                    {
                        Console.WriteLine("Source file not defined.  Usage: cmarcedit.exe -s [file] -d [file] -rules [file]-export_delimited -D [delimiter options]");
                        return;
                    }

                    if (!File.Exists(strRules))
                    {
                        Console.WriteLine("The rules file for exporting delimiter data must be defined.  Usage: cmarcedit.exe -s [file] -d [file] -rules [file]-export_delimited -D [delimiter options]");
                        return;
                    }

                    boolIsMarc = IsMARC(strSource);
                    string strTempFile = Path.GetTempFileName();
                    mengine60.mengine60 objDelimiter = new mengine60.mengine60();
                    string[] strMSchema = new string[4];

                    // Any spec that contains "tab" is replaced entirely by the two-character text
                    // \t, which the loop below turns into a real tab character.
                    if (strDelimiter.IndexOf("tab") > -1)
                    {
                        strDelimiter = "\\t";
                    }
                    
                    // Comma-separated parts fill the schema array: part 0 goes to slot 0, part 1
                    // to slot 2 and part 2 to slot 3, and parts after the third are ignored. Slot
                    // 1 is reserved for the normalize flag. For a spec of \t,; slot 0 becomes a
                    // real tab, slot 2 becomes ";" and slot 3 stays null.
                    string[] strMultiple = strDelimiter.Split(",".ToCharArray());
                    for (int i = 0; i < strMultiple.Length; i++)
                    {
                        if (strMultiple[i] == "\\t")
                        {
                            strMultiple[i] = "\t";
                        }
                        else if (strMultiple[i].Trim().Length == 0)
                        {
                            strMultiple[i] = ",";
                        }


                        switch (i)
                        {
                            case 0:
                                strMSchema[0] = strMultiple[i];
                                break;
                            case 1:
                                strMSchema[2] = strMultiple[i];
                                break;
                            case 2:
                                strMSchema[3] = strMultiple[i];
                                break;
                        }
                    }
                    
                    string strTempSchema = "";
                    string strT = "";

                    // Each non-blank line becomes one field entry, and "LDR" at the start is
                    // rewritten as "000". The lines "LDR/06" and "245$a" build "000/06,245$a". A
                    // "#NORMAL:#" line overrides -normalize: only the text "true" after the marker
                    // turns normalization on, any other value turns it off, and the last such line
                    // wins.
                    StreamReader sr = new StreamReader(strRules, System.Text.Encoding.UTF8);
                    string strLine = "";
                    while (sr.Peek() > -1)
                    {
                        strLine = sr.ReadLine();
                        if (strLine.IndexOf("#NORMAL:#") > -1)
                        {
                            strLine = strLine.Replace("#NORMAL:#", "").Trim();
                            if (strLine == "true")
                            {
                                boolNormalize = true;
                            }
                            else
                            {
                                boolNormalize = false;
                            }
                        }
                        else if (strLine.Trim().Length > 0)
                        {
                            strT = strLine;
                            if (strT.StartsWith("LDR"))
                            {
                                strT = ("000" + strT.Substring(3));
                            }
                            strTempSchema += strT + ",";
                        }
                    }
                    sr.Close();
                    // bool.ToString gives "True" or "False", and that string is what the engine
                    // receives in slot 1.
                    strMSchema[1] = boolNormalize.ToString();

                    if (strTempSchema.Length > 0)
                    {
                        // Drops the trailing comma that the loop appended after the last field.
                        strTempSchema = strTempSchema.Substring(0, strTempSchema.Length - 1);
                    }

                    // The count returned by Delimited_Output is not checked, so the completion
                    // message is printed whatever it returns.
                    Int32 intReturned = objDelimiter.Delimited_Output(ref strSource, ref strDest, ref strTempSchema, boolIsMarc, ref strMSchema, true);
                    Console.WriteLine("Items have been outputted to: " + strDest);
                }
                else if (strDefault == "view")
                {
                    // Prints the start of the source, or all of it, decoded as Windows-1252. With
                    // -pretty, a binary MARC file is first broken into a temporary mnemonic file,
                    // and that file is shown and then deleted.
                    bool boolOpened = false;
                    if (!File.Exists(strSource))
                    {
                        Console.WriteLine("Source file not defined.  Usage: cmarcedit.exe -s [file] -view [optional: -buffer all|#]");
                        return;
                    }

                    if (boolPretty == true 
                        && IsMARC(strSource) == true)
                    {
                        //open the file so you can output it in mnemonic format
                        string strT = Path.GetTempFileName();
                        mengine60.mengine60 objE = new mengine60.mengine60();
                        int intError = 0;
                        int intReturned = objE.ReadMarc(ref strSource, ref strT, out intError);
                        // The temporary file is used only when ReadMarc returned a non-zero count.
                        // boolOpened records this so that only a temporary file, never the user's
                        // source, is deleted at the end.
                        if (intReturned != 0)
                        {
                            strSource = strT;
                            boolOpened = true;
                        }
                    }

                    // A -buffer value that is neither numeric nor "all" falls back to 2000
                    // characters. "all" is matched case-insensitively.
                    if (!helpers.IsNumeric(strFileBuffer) && strFileBuffer.ToLower() != "all")
                    {
                        strFileBuffer = "2000";
                    }

                    if (strFileBuffer.Trim().Length > 0 && helpers.IsNumeric(strFileBuffer))
                    {
                        // ReadBlock tries to fill the whole buffer. With -buffer 500, up to 500
                        // characters are read and printed as one line.
                        int i = Convert.ToInt32(strFileBuffer);

                        StreamReader sr = new StreamReader(strSource, System.Text.Encoding.GetEncoding(1252), false);
                        char[] buffer = new char[i];
                        sr.ReadBlock(buffer, 0, buffer.Length);
                        Console.WriteLine(buffer);
                        sr.Close();
                    }
                    else if (strFileBuffer.ToLower() == "all")
                    {
                        StreamReader sr = new StreamReader(strSource, System.Text.Encoding.GetEncoding(1252), false);
                        Console.WriteLine(sr.ReadToEnd());
                        sr.Close();
                    }

                    if (boolPretty == true)
                    {
                        if (boolOpened == true)
                        {
                            try
                            {
                                File.Delete(strSource);
                            }
                            catch
                            { }
                        }
                    }
                }
                else if (strDefault == "collections")
                {
                    // When no -rules path was given, the default profile in the configuration data
                    // directory is read. If the file does not exist, this mode prints nothing.
                    if (strRules.Trim().Length == 0)
                    {
                        strRules = helpers.ConfigDataPath() + "linked_data_profile.xml";
                    }
                    if (File.Exists(strRules))
                    {
                        string newData = System.IO.File.ReadAllText(strRules, System.Text.Encoding.UTF8);
                        XmlDocument doc = new XmlDocument();
                        doc.LoadXml(newData);

                        // Each collection element prints its name and then one line per label
                        // element, followed by a blank line.
                        XmlNodeList nlist = doc.SelectNodes("/marcedit_linked_data_profile/collections/collection");
                        Console.WriteLine("Linked Data Resources Profiled:");
                        foreach (XmlNode node in nlist)
                        {
                            XmlNode name = node.SelectSingleNode("name");
                            XmlNodeList label = node.SelectNodes("label");
                            XmlNode collURI = node.SelectSingleNode("uri");
                            XmlNode path = node.SelectSingleNode("path");
                            XmlNode pattern = node.SelectSingleNode("pattern");

                            if (label != null)
                            {
                                Console.WriteLine("Collection Name: " + name.InnerText);
                                foreach (XmlNode labelNode in label)
                                {
                                    Console.WriteLine("Collection Identifier: " + labelNode.InnerText);
                                }
                            }
                            Console.WriteLine("");
                        }
                    }
                }
                else if (strDefault == "bibframe")
                {
                    // Converts a record file to BIBFRAME with a fixed stylesheet under the XSLT
                    // folder. Any -xslt value is replaced. A binary MARC source is first turned
                    // into MARCXML in a temporary file.
                    Hashtable ht = new Hashtable();
                    strXSLT = helpers.XSLTPath() + "bibframe2" + Path.DirectorySeparatorChar + "marc2bibframe2.xsl";

                    if (strSource.Trim().Length == 0 || !File.Exists(strSource))
                    {
                        Console.WriteLine("Source file must be valid and exist.\nUsage Example: >>cmarcedit.exe -s [your source] -d [your output] -bibframe [optional -idfield -baseuri -output]");
                        return;
                    }
                    if (strDest.Trim().Length == 0)
                    {
                        Console.WriteLine("Destination file must be valid.\nUsage Example: >>cmarcedit.exe -s [your source] -d [your output] -bibframe [optional -idfield -baseuri -output]");
                        return;
                    }

                    //Look at file...and determine if it can be read...
                    if (IsMARC(strSource) == true)
                    {
                        //convert the file
                        string sTemp = Path.GetTempFileName();
                        intReturn = objEngine.ReadMARCXML(ref strSource, ref sTemp, true, out errorcode);
                        // strSource is redirected only when the conversion returned at least one
                        // record. Otherwise the original binary file is handed to the stylesheet
                        // step.
                        if (intReturn > 0)
                        {
                            strSource = sTemp;
                        }
                    }

                    // The stylesheet parameters are baseuri and idfield from the command line or
                    // their defaults, plus a fixed "rdfxml" serialization.
                    ht["baseuri"] = strBaseURI;
                    ht["serialization"] = "rdfxml";
                    ht["idfield"] = strIDField;
                    Console.WriteLine("Starting Conversion Process....");
                    int outerror = 0;

                    // Success is any return above -1. On failure, the engine's XSLTError text is
                    // shown.
                    if (objEngine.ReadXMLtoXML(ref strSource, ref strDest, ref strXSLT, false, out outerror, ht) > -1)
                    {
                        Console.WriteLine("Process has been completed.");
                    }
                    else
                    {
                        Console.WriteLine("Transformation Error: " + objEngine.XSLTError);
                    }
                }
                else if (strDefault == "buildlinks")
                {
                    //options variable
                    string[] options = null;

                    //process param
                    if (!string.IsNullOrEmpty(strOptions))
                    {
                        // Options are split on commas only. A value like "viaf:lc" stays one token
                        // and is divided at ':' further down.
                        options = strOptions.Split(",".ToCharArray());
                    }
                    else
                    {
                        Console.WriteLine("Usage: cmarcedit.exe -s [source] -d [dest] -buildlinks -options [options]" + "\nYou must define linking options.  Type -help for linking option values.");
                        Console.WriteLine("\n");
                        return;
                    }


                    Hashtable ht = new Hashtable();
                    foreach (string option in options)
                    {
                        // The four bare tokens set their flags, and continue moves on to the next
                        // option of the foreach, skipping the prefix checks. A plain "oclcworkid"
                        // therefore defaults the field to "001".
                        switch (option)
                        {
                            case "lcid":
                                ht["LCID"] = true;
                                continue;
                            case "autodetect":
                                ht["AUTOSUBJECT"] = true;
                                continue;
                            case "oclcworkid":
                                ht["OCLCWORKID"] = true;
                                ht["OCLCFIELD"] = "001";
                                continue;
                            case "3xx":
                                ht["F3xx"] = true;
                                continue;
                            default:
                                break;
                        }
                        // Prefixed forms: "oclcworkid:035" sets the field to "035". "viaf" alone
                        // selects the LC NACO index constant, "viaf:all" an empty index and
                        // "viaf:dnb" the index "dnb". "limit:mesh" limits to "mesh". A prefixed
                        // token without a value after ':' makes Split()[1] throw, and the outer
                        // catch reports it.
                        if (option.StartsWith("oclcworkid"))
                        {
                            ht["OCLCWORKID"] = true;
                            string value = option.Split(":".ToCharArray())[1];
                            ht["OCLCFIELD"] = value;
                        }
                        if (option.StartsWith("viaf"))
                        {
                            ht["VIAF"] = true;
                            if (option.IndexOf(":") > -1)
                            {
                                string value = option.Split(":".ToCharArray())[1];
                                if (value == "all")
                                {
                                    ht["VIAFINDEX"] = "";
                                }
                                else
                                {
                                    ht["VIAFINDEX"] = value;
                                }
                            }
                            else
                            {
                                ht["VIAFINDEX"] = melinked_data.KnownValues.VIAF_INDEX_LC_NACO;
                            }
                        }

                        if (option.StartsWith("limit"))
                        {
                            ht["LIMITCOLLECTION"] = option.Split(":".ToCharArray())[1];
                        }
                    }

                    // An existing -rules path is used first, then the default profile if that
                    // exists. When neither exists, RULESFILE is left unset.
                    if (strRules != "")
                    {
                        if (System.IO.File.Exists(strRules))
                        {
                            ht["RULESFILE"] = strRules;
                        }
                        else if (System.IO.File.Exists(helpers.ConfigDataPath() + "linked_data_profile.xml"))
                        {
                            ht["RULESFILE"] = helpers.ConfigDataPath() + "linked_data_profile.xml";
                        }
                    }
                    else if (System.IO.File.Exists(helpers.ConfigDataPath() + "linked_data_profile.xml"))
                    {
                        ht["RULESFILE"] = helpers.ConfigDataPath() + "linked_data_profile.xml";
                    }

                    meedit60.meedit60 objEdit;
                    {
                        
                        mengine60.mengine60 objLinkEngine = new mengine60.mengine60();

                        
                        // Destination and source are checked after option parsing, so an empty
                        // option list is reported before a missing path.
                        if (strDest.Trim().Length == 0)
                        {
                            Console.WriteLine("Save File cannot be left blank.");
                            Console.WriteLine("\n");
                            return;
                        }
                        if (strSource.Trim().Length == 0)
                        {
                            Console.WriteLine("Source file cannot be left blank.");
                            Console.WriteLine("\n");
                            return;
                        }
                        if (!File.Exists(strSource))
                        {
                            Console.WriteLine("Source file doesn't appear to exist.");
                            Console.WriteLine("\n");
                            return;
                        }

                        // strTarget starts as the destination. A binary MARC source is broken into
                        // a temporary mnemonic file, and the target moves to a second temporary
                        // file, because the links are written as mnemonic text and compiled
                        // afterwards.
                        string strTarget = strDest;
                        {
                            bool boolFormat = false;
                            if (IsMARC(strSource) == true)
                            {
                                boolFormat = true;
                                string strTemp = Path.GetTempFileName();
                                strTarget = Path.GetTempFileName();
                                int intError = 0;
                                intReturn = objLinkEngine.ReadMarc(ref strSource, ref strTemp, out intError);
                                if (intReturn > 0)
                                {
                                    strSource = strTemp;
                                }
                             }

                            // Keeps the configured profile in step with the copy under the shadow
                            // path's configs folder. It is copied when missing, and overwritten
                            // when the two file sizes differ. An edited profile of the same size
                            // is kept. Any error, such as a missing shadow copy, is swallowed.
                            try
                            {
                                //if the profile doesn't exist or differs, copy it over
                                if (!System.IO.File.Exists(helpers.ConfigDataPath() + "linked_data_profile.xml"))
                                {
                                    if (File.Exists(helpers.ShadowPath() + "configs" + Path.DirectorySeparatorChar.ToString() + "linked_data_profile.xml"))
                                    {
                                        System.IO.File.Copy(helpers.ShadowPath() + "configs" + Path.DirectorySeparatorChar.ToString() + "linked_data_profile.xml", helpers.ConfigDataPath() + "linked_data_profile.xml", true);
                                    }
                                }
                                else
                                {
                                    Int64 size_data = new FileInfo(helpers.ConfigDataPath() + "linked_data_profile.xml").Length;
                                    if (size_data != new FileInfo(helpers.ShadowPath() + "configs" + Path.DirectorySeparatorChar.ToString() + "linked_data_profile.xml").Length)
                                    {
                                        System.IO.File.Copy(helpers.ShadowPath() + "configs" + Path.DirectorySeparatorChar.ToString() + "linked_data_profile.xml", helpers.ConfigDataPath() + "linked_data_profile.xml", true);
                                    }
                                }
                            }
                            catch
                            {
                            }

                            // The counter is reset before subscribing, so each run numbers its
                            // progress lines from 1.
                            icount = 0;
                            objEdit = new meedit60.meedit60("");
                            objEdit.UpdateStatus += new meedit60.ProcessedRecord(objEdit_UpdateStatus);
                            // BuildLinks returns the path it wrote, or an empty string on failure.
                            // In that case the branch ends without touching -d.
                            strTarget = objEdit.BuildLinks(strSource,strTarget,ht, true);
                            if (strTarget == "")
                            {
                                Console.WriteLine("Linked data process could not be completed..No changes were made.");
                                Console.WriteLine("\n");
                                return;
                            }

                            // For a binary source, a destination not ending in ".mrk" is compiled
                            // back to binary MARC from the mnemonic result. A ".mrk" destination
                            // receives the mnemonic file by copy, and the temporary file is then
                            // deleted.
                            if (boolFormat == true)
                            {
                                if (!strDest.ToLower().EndsWith(".mrk"))
                                {
                                    intReturn = objLinkEngine.ReadMnemonic(ref strTarget, ref strDest, out errorcode);
                                }
                                else
                                {
                                    try
                                    {
                                        System.IO.File.Copy(strTarget, strDest,true);
                                        System.IO.File.Delete(strTarget);
                                    }
                                    catch 
                                    {
                                    }
                                }
                            }
                            else
                            {
                                // For a mnemonic source, BuildLinks wrote straight into -d. When
                                // -d ends in ".mrc", that text is copied to a temporary file and
                                // compiled back over -d, so the extension matches the content.
                                if (strDest.ToLower().EndsWith(".mrc"))
                                {
                                    strTarget = Path.GetTempFileName();
                                    System.IO.File.Copy(strDest, strTarget,true);
                                    intReturn = objLinkEngine.ReadMnemonic(ref strTarget, ref strDest, out errorcode);
                                    try
                                    {
                                        System.IO.File.Delete(strTarget);
                                    }
                                    catch 
                                    {
                                    }
                                }
                            }

                            Console.WriteLine("Linked Data Process has been completed.");
                        }
                    }
                }
                else
                {
                    // Reached when the mode string matches no branch, for example when only value
                    // switches were given.
                    Console.WriteLine("Error: Couldn't discern break type.\n\n");

                }
                Console.Write("\n");
            }
            catch (Exception e)
            {
                Console.WriteLine("Unhandled Exception:\n\n" + e.ToString());
                Console.Write("\n");
            }
		}

        /// <summary>
        /// Converts one file between character sets. codepage and destcodepage are 0 for MARC-8, 1
        /// for UTF-8, or a Windows code page. The input is brought to mnemonic text, converted, and
        /// compiled into d as binary MARC. When the input was mnemonic and d does not end in "mrc",
        /// the result is broken back into mnemonic text at the end. Each stage writes to a new
        /// temporary file.
        /// </summary>
        static private void ConvertEncoding(string s,string d, int codepage, int destcodepage)
        {
            string strSource = s;
            string strDest = d;
            string strC = "";
            string strT = Path.GetTempFileName();
            string strJ = Path.GetTempFileName();
            bool isMnemonic = false;
            int errorcode = 0;
            mengine60.mengine60 objE = new mengine60.mengine60();

            // Mnemonic input is compiled to binary MARC first so that the same break step below
            // handles both formats. isMnemonic decides whether the final output is turned back
            // into text.
            if (IsMARC(strSource) == false)
            {
                isMnemonic = true;
                if (d.ToLower().EndsWith("mrc"))
                {
                    isMnemonic = false;
                }
                objE.ReadMnemonic(ref strSource, ref strT, out errorcode);
                strSource = strT;
                strT = Path.GetTempFileName();
            }
            else
            {
                strSource = s;
            }

            // After the step above this always sees binary MARC: the original file or the compiled
            // temporary file. The MARC is then broken into mnemonic text with a selector chosen
            // from the source set: 4 for 0, the default overload for 1, and 2 for any code page.
            if (IsMARC(strSource) == true)
            {
                if (codepage == 0)
                {
                    objE.ReadMarc(ref strSource, ref strT, out errorcode, 4);
                }
                else if (codepage == 1)
                {
                    objE.ReadMarc(ref strSource, ref strT, out errorcode);
                }
                else
                {
                    objE.ReadMarc(ref strSource, ref strT, out errorcode, 2);
                }

                strSource = strT;
                strT = Path.GetTempFileName();

                // A failure while breaking stops the method before any output is written. The
                // temporary files are left in place.
                if (errorcode != 0)
                {
                    Console.WriteLine("An Error occurred while attempting to process the records.  Generally, these kinds of errors are related to data formatting issues.  Please use the MarcValidator to Identify Record Structure Errors to determine if the problem is format related.");
                    return;
                }
            }

            errorcode = 0;
            // Picks the conversion route from the pair. 0 to 1: the text is compiled straight into
            // d. 0 to a code page: compile with selector 2, break again, ConvertCustomEncoding to
            // the target, then compile. A code page to 0: ConvertCustomEncodingEx to 1, then
            // compile with selector 3. A code page to 1, or 1 to a non-zero target:
            // ConvertCustomEncodingEx, then compile. 1 to 0: compile with selector 3. All
            // remaining pairs, such as 1251 to 1252, use ConvertCustomEncodingEx and compile.
            if (codepage == 0 && destcodepage == 1)
            {
                objE.ReadMnemonic(ref strSource, ref strDest, out errorcode);
            }
            //handle marc8 to ? encoding conversion....
            else if (codepage == 0 && destcodepage != 1)
            {
                objE.ReadMnemonic(ref strSource, ref strT, out errorcode, 2);
                objE.ReadMarc(ref strT, ref strJ, out errorcode);
                // ConvertCustomEncoding returns the path of its converted copy. strC holds that
                // path, so it can be compiled next and deleted at the end.
                strC = objE.ConvertCustomEncoding(ref strJ, destcodepage);
                objE.ReadMnemonic(ref strC, ref strDest, out errorcode);
            }
            //handle custom to marc8 encoding
            else if (codepage != 0 && codepage != 1 && destcodepage == 0)
            {
                strC = objE.ConvertCustomEncodingEx(ref strSource, codepage, 1);
                objE.ReadMnemonic(ref strC, ref strDest, out errorcode, 3);
            }
            //handle custom to unicode encoding
            else if (codepage != 0 && codepage != 1 && destcodepage == 1)
            {
                strC = objE.ConvertCustomEncodingEx(ref strSource, codepage, destcodepage);
                objE.ReadMnemonic(ref strC, ref strDest, out errorcode);
            }
            //handle unicode to MARC conversions
            else if (codepage == 1 && destcodepage == 0)
            {
                objE.ReadMnemonic(ref strSource, ref strDest, out errorcode, 3);
            }
            else if (codepage == 1 && destcodepage != 0)
            {
                strC = objE.ConvertCustomEncodingEx(ref strSource, codepage, destcodepage);
                objE.ReadMnemonic(ref strC, ref strDest, out errorcode);
            }
            else
            {
                strC = objE.ConvertCustomEncodingEx(ref strSource, codepage, destcodepage);
                objE.ReadMnemonic(ref strC, ref strDest, out errorcode);
            }

            // The routes above leave d as binary MARC. For mnemonic input it is broken into a
            // temporary file, and that file replaces d, but only when the break reported no error.
            if (isMnemonic == true)
            {
                string strTargetTemp = Path.GetTempFileName();
                objE.ReadMarc(ref strDest, ref strTargetTemp, out errorcode);
                if (errorcode == 0)
                {
                    try
                    {
                        File.Delete(strDest);
                        File.Move(strTargetTemp, strDest);
                    }
                    catch { }
                }
            }

            // Temporary files are deleted only when the last step reported no error. Earlier
            // temporary files whose paths were replaced by a new GetTempFileName are no longer
            // held in any variable.
            if (errorcode == 0)
            {
                try
                {
                    if (System.IO.File.Exists(strT))
                    {
                        System.IO.File.Delete(strT);
                    }
                    if (System.IO.File.Exists(strJ))
                    {
                        System.IO.File.Delete(strJ);
                    }
                    if (System.IO.File.Exists(strC))
                    {
                        System.IO.File.Delete(strC);
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Validates a mnemonic file and shows the log, or where to find it. With bClean, it also
        /// prints the names the cleaned and error files are reported under: the source path plus
        /// "_clean_rev.mrk" and "_errors_rev.mrk".
        /// </summary>
        static private void ReadMnemonicFile(string sSource, bool bClean = false)
        {
            if (!System.IO.File.Exists(sSource))
            {
                System.Console.WriteLine("Unable to check file.");
                return;
            }

            // ValidateMnemonic returns the path of the log it wrote. That file must exist, because
            // FileInfo.Length below throws FileNotFoundException otherwise.
            string strLogFile = new marcvalidator.Validator().ValidateMnemonic(sSource, bClean);
            
            string strCleaned = "";
            
            if (bClean)
            {
                strCleaned = "File has been cleaned." + System.Environment.NewLine + "Cleaned File: " + sSource + "_clean_rev.mrk" + System.Environment.NewLine + "Error File: " + sSource + "_errors_rev.mrk" + System.Environment.NewLine + System.Environment.NewLine;
            }
            
            FileInfo fi = new FileInfo(strLogFile);

            // Logs larger than 10260 bytes are moved instead of printed. The new name ends with
            // the current millisecond: 42 gives "valiatorlog42.log". A file already at that name
            // is deleted first. If the move fails, the original log path is shown instead.
            if (fi.Length > 10260)
            {
                string strError = helpers.UserDataPath() + "valiatorlog" + System.DateTime.Now.Millisecond.ToString() + ".log";
                if (System.IO.File.Exists(strError))
                {
                    try
                    {
                        System.IO.File.Delete(strError);
                        System.IO.File.Move(strLogFile, strError);
                        System.Console.WriteLine(strCleaned + "Log file generated is " + fi.Length.ToString() + "\nLog file can be found at: " + strError);
                    }
                    catch
                    {
                        System.Console.WriteLine(strCleaned + "Log file generated is " + fi.Length.ToString() + "\nLog file can be found at: " + strLogFile);
                    }
                }
                else
                {
                    try
                    {
                        System.IO.File.Move(strLogFile, strError);
                        System.Console.WriteLine(strCleaned + "Log file generated is " + fi.Length.ToString() + "\nLog file can be found at: " + strError);
                    }
                    catch
                    {
                        System.Console.WriteLine(strCleaned + "Log file generated is " + fi.Length.ToString() + "\nLog file can be found at: " + strLogFile);
                    }
                }
            }
            else
            {
                // Small logs are read whole as Windows-1252 and printed after the optional
                // cleaning notice.
                string strLine = "";
                StreamReader sr = new StreamReader(strLogFile, System.Text.Encoding.GetEncoding(1252), false);
                strLine = sr.ReadToEnd();
                sr.Close();
                System.Console.WriteLine(strCleaned + strLine);
            }
        }

        /// <summary>
        /// Runtime check: when the type Mono.Runtime can be loaded, the process is on Mono and this
        /// returns false; on any other runtime it returns true.
        /// </summary>
        static private bool IsWindows()
        {
            if (Type.GetType("Mono.Runtime") != null)
            {
                return false;
            }
            else
            {
                return true;
            }
        }
        /// <summary>
        /// Progress handler for BuildLinks. Each event adds one to the shared counter and prints
        /// it. The buildlinks branch resets icount to 0 before subscribing, so the numbers start at
        /// 1 on each run.
        /// </summary>
        static private void objEdit_UpdateStatus(object sender, EventArgs e)
        {
            icount++;
            System.Console.WriteLine("Processing Record #: " + icount.ToString() + "...Please Wait.");
        }
	}
    
}
