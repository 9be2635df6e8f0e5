/*
 * Runs the command-line program end to end: each test writes input files into a temporary folder
 * and calls the program's entry point through Run with the arguments a user would type. It then
 * checks the captured console text or the bytes of the files written. Run swaps the process-wide
 * Console.Out, and one test also swaps Console.In, so the assembly attribute turns off parallel
 * tests to keep outputs from mixing. Mrc builds in.mrk and in.mrc from the MRK constant, and most
 * tests start from those two files. The link test starts an HTTP service on port 8089 in a
 * background thread and waits for it before running the program.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace cmarcedit.Tests
{
    //each job run through Main as the program runs it, on files made here
    public class CommandTests
    {
        //a MARC-8 record (diacritic, literal $) and a UTF-8 record (leader/09 a)
        const string MRK = "=LDR  00000nam\\\\2200000\\\\\\4500\n=001  ocm00000001\n=020  \\\\$a0123456789\n=100  1\\$aTwain, Mark,$d1835-1910.\n" +
            "=245  10$aCaf{acute}e society /$cby A. Writer {dollar}5.\n=650  \\0$aCats$xBehavior.\n=650  \\0$aDogs.\n\n" +
            "=LDR  00000nam\\a2200000\\\\\\4500\n=001  ocm00000002\n=245  00$aS\u00e3o Paulo \u0141\u00f3d\u017a.\n=650  \\2$aCats.\n\n";
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own empty folder. The
        /// trailing separator lets F join a name by plain concatenation.
        /// </summary>
        private string strDir = Directory.CreateTempSubdirectory("cmarcedit").FullName + Path.DirectorySeparatorChar;

        /// <summary>
        /// Names may hold subfolders such as "parts/..." because the result is just the folder plus
        /// the name.
        /// </summary>
        private string F(string sName)
        {
            return strDir + sName;
        }

        private string Text(string sName)
        {
            return File.ReadAllText(F(sName));
        }

        /// <summary>
        /// Runs the program's Main in this process and returns what it printed. An exception thrown
        /// by Main still reaches the test after the console is put back.
        /// </summary>
        private static string Run(params string[] args)
        {
            // Everything Main writes through Console goes here instead of to the terminal.
            StringWriter objOut = new StringWriter();
            TextWriter objConsole = Console.Out;
            Console.SetOut(objOut);
            try
            {
                // The args array is wrapped in an object array so that reflection passes it as
                // Main's single string[] parameter, not as a list of separate arguments.
                typeof(helpers).Assembly.EntryPoint.Invoke(null, new object[] { args });
            }
            finally
            {
                // This is in finally so a failing job cannot leave later tests writing into a dead
                // StringWriter.
                Console.SetOut(objConsole);
            }
            return objOut.ToString();
        }

        /// <summary>
        /// Leaves in.mrk and in.mrc in the folder. Later steps in many tests read F("in.mrk") or
        /// F("in.mrc") directly, so they depend on this having run first.
        /// </summary>
        private string Mrc()
        {
            File.WriteAllText(F("in.mrk"), MRK);
            Run("-s", F("in.mrk"), "-d", F("in.mrc"), "-make");
            return F("in.mrc");
        }

        [Fact]
        public void AsksForTheJobWithoutArguments()
        {
            Mrc();
            // The input lines answer the prompts in turn: source path, destination path, then
            // "copy". That answer is neither make nor break and draws the message. The final
            // "break" then runs the job.
            Console.SetIn(new StringReader(F("in.mrc") + "\n" + F("i.mrk") + "\ncopy\nbreak\n"));
            Assert.Contains("You must enter \"make\" or \"break\"", Run());
            // The first record is MARC-8, so breaking keeps its diacritic and literal dollar as
            // mnemonics.
            Assert.Contains("=245  10$aCaf{acute}e society /$cby A. Writer {dollar}5.", Text("i.mrk"));
        }

        [Fact]
        public void PrintsUsage()
        {
            // Help with no job lists every job, including -buildlinks. Help after a job prints
            // that job's usage.
            Assert.Contains("-buildlinks:", Run("-help"));
            Assert.Contains("Usage: cmarcedit.exe -break", Run("-break", "-help"));
        }

        [Fact]
        public void BreakWritesEachCharacterSet()
        {
            string strMrc = Mrc();
            // With no character-set option, each record keeps its own set: mnemonics for the
            // MARC-8 record and plain Unicode for the UTF-8 one.
            Run("-s", strMrc, "-d", F("b.mrk"), "-break");
            Assert.Contains("$aCaf{acute}e society", Text("b.mrk"));
            Assert.Contains("$aS\u00e3o Paulo", Text("b.mrk"));
            // -utf8 converts the MARC-8 record too, and its leader gains 'a' at position 09. The
            // mnemonic form shows blanks as backslashes.
            Run("-s", strMrc, "-d", F("u.mrk"), "-break", "-utf8");
            Assert.Contains("=LDR  00222nam\\a2200097\\\\\\4500", Text("u.mrk"));
            Assert.Contains("$aCaf\u00e9 society", Text("u.mrk"));
            Run("-s", strMrc, "-d", F("m.mrk"), "-break", "-marc8");
            // Going the other way, each Unicode letter becomes mnemonics with the mark first: ã
            // becomes {tilde}a and ź becomes {acute}z.
            Assert.Contains("$aS{tilde}ao Paulo {Lstrok}{acute}od{acute}z.", Text("m.mrk"));

            // Written as Latin1 so é and è are single bytes, with a blank at leader/09. Make
            // stores those bytes unchanged.
            File.WriteAllText(F("w.mrk"), "=LDR  00000nam\\\\2200000\\\\\\4500\n=245  10$aCaf\u00e9 cr\u00e8me.\n", Encoding.Latin1);
            Run("-s", F("w.mrk"), "-d", F("w.mrc"), "-make");
            // -encoding 1252 tells the UTF-8 conversion to read the non-UTF-8 bytes as that code
            // page. Latin1 and 1252 agree on é and è, so they come back as Unicode.
            Run("-s", F("w.mrc"), "-d", F("w.mrk"), "-break", "-utf8", "-encoding", "1252");
            Assert.Contains("$aCaf\u00e9 cr\u00e8me.", Text("w.mrk"));
            // An unknown code page name is rejected with a message rather than an exception.
            Assert.Contains("bogus is not valid", Run("-s", strMrc, "-d", F("x.mrk"), "-break", "-utf8", "-encoding", "bogus"));
        }

        [Fact]
        public void MalformedRecordStopsTheBreakUnlessPanicDump()
        {
            byte[] bytData = File.ReadAllBytes(Mrc());
            // Cutting the last ten bytes leaves record 2 shorter than its leader claims.
            File.WriteAllBytes(F("t.mrc"), new ArraySegment<byte>(bytData, 0, bytData.Length - 10).ToArray());
            // Without -pd the break stops at the bad record and reports Error Number 1.
            Assert.Contains("Error Number: 1", Run("-s", F("t.mrc"), "-d", F("t.mrk"), "-break"));
            // With -pd the break writes the good record and a note for the bad one, and counts
            // only the good one as processed.
            string strOut = Run("-s", F("t.mrc"), "-d", F("t.mrk"), "-break", "-pd");
            Assert.Contains("Record #2 is malformed: record length", strOut);
            Assert.Contains("1 records have been processed", strOut);
            Assert.Contains("Record #2 is malformed", Text("t.mrk"));
            Assert.Contains("=001  ocm00000001", Text("t.mrk"));
        }

        [Fact]
        public void MalformedRecordsAreNamedByTheirFault()
        {
            // Takes the first record: everything before the first 0x1D record terminator, with the
            // terminator put back.
            string strRecord = Encoding.Latin1.GetString(File.ReadAllBytes(Mrc())).Split('\x1D')[0] + "\x1D";
            // Three faults, each in a field of the leader or record that the MARC layout fixes.
            // The first replaces leader positions 12 to 16, the base address of data. The second
            // puts X at byte 30, inside the first directory entry. The third replaces the byte
            // just before the record terminator.
            string[] strBroken = {
                strRecord.Substring(0, 12) + "00030" + strRecord.Substring(17),
                strRecord.Substring(0, 30) + "X" + strRecord.Substring(31),
                strRecord.Substring(0, strRecord.Length - 2) + "X\x1D" };
            for (int i = 0; i < strBroken.Length; i++)
            {
                File.WriteAllText(F("e.mrc"), strBroken[i], Encoding.Latin1);
                // The faults map to error numbers 2, 3 and 4 in array order, hence i + 2.
                Assert.Contains("Error Number: " + (i + 2).ToString(), Run("-s", F("e.mrc"), "-d", F("e.mrk"), "-break"));
            }
        }

        [Fact]
        public void MakeGivesBackTheBytesThatBreakRead()
        {
            string strMrc = Mrc();
            // Break followed by make must give back the same bytes, so mnemonics, indicators and
            // leader survive the round trip.
            Run("-s", strMrc, "-d", F("b.mrk"), "-break");
            Run("-s", F("b.mrk"), "-d", F("b.mrc"), "-make");
            Assert.Equal(File.ReadAllBytes(strMrc), File.ReadAllBytes(F("b.mrc")));
            Run("-s", F("in.mrk"), "-d", F("u.mrc"), "-make", "-utf8");
            // -utf8 on make sets leader/09 to 'a'. The backslash there in the mnemonic leader is
            // written as a space, and é is stored as UTF-8.
            Assert.Contains("nam a22", File.ReadAllText(F("u.mrc")));
            Assert.Contains("Caf\u00e9 society", File.ReadAllText(F("u.mrc")));
            Run("-s", F("in.mrk"), "-d", F("m.mrc"), "-make", "-marc8");
            // Read through Latin1 so each MARC-8 byte shows as one character. The assertion
            // expects each mark's byte ahead of its base letter.
            Assert.Contains("S\u00e4ao Paulo \u00a1\u00e2od\u00e2z", File.ReadAllText(F("m.mrc"), Encoding.Latin1));
        }

        [Fact]
        public void Marc8PutsMarksBeforeTheLetterAndKeepsOtherCharactersAsEntities()
        {
            // ệ carries two marks, Ω has no MARC-8 form and Å has one mark.
            File.WriteAllText(F("g.mrk"), "=LDR  00000nam\\a2200000\\\\\\4500\n=245  00$a\u1EC7 \u03A9 \u00C5.\n");
            Run("-s", F("g.mrk"), "-d", F("g.mrc"), "-make", "-marc8");
            Run("-s", F("g.mrc"), "-d", F("g8.mrk"), "-break");
            // The marks come before the letter, lower mark first. Ω is kept as a hexadecimal
            // numeric entity.
            Assert.Contains("$a{dotb}{circ}e &#x03A9; {ring}A.", Text("g8.mrk"));
            Run("-s", F("g.mrc"), "-d", F("gu.mrk"), "-break", "-utf8");
            // Breaking to UTF-8 rebuilds the composed characters, so nothing is lost either way.
            Assert.Contains("$a\u1EC7 \u03A9 \u00C5.", Text("gu.mrk"));
        }

        [Fact]
        public void CountsRecords()
        {
            // The count is the last line printed, and it works on both binary and mnemonic files.
            Assert.EndsWith("\n2\n", Run("-s", Mrc(), "-marccount"));
            Assert.EndsWith("\n2\n", Run("-s", F("in.mrk"), "-marccount"));
            Assert.Contains("does not exist", Run("-s", F("none.mrc"), "-marccount"));
            //a source that may only be read (chattr +i, as root passes the file mode)
            File.SetUnixFileMode(F("in.mrc"), UnixFileMode.UserRead);
            Chattr("+i");
            try
            {
                Assert.EndsWith("\n2\n", Run("-s", F("in.mrc"), "-marccount"));
            }
            finally
            {
                // In finally so the immutable flag does not stay on the temp file after a failed
                // assertion.
                Chattr("-i");
            }
        }

        /// <summary>
        /// Any failure to start chattr is swallowed, so the test then relies on the file mode
        /// alone. WaitForExit makes the flag change land before the next step.
        /// </summary>
        private void Chattr(string sFlag)
        {
            try
            {
                Process.Start("chattr", sFlag + " " + F("in.mrc")).WaitForExit();
            }
            catch { }
        }

        [Fact]
        public void ViewPrintsTheStartOrTheWholeFile()
        {
            string strRecords = File.ReadAllText(Mrc(), Encoding.Latin1);
            // Seven copies of the two records give a fourteen-record file, far larger than a
            // 100-byte buffer.
            File.WriteAllText(F("big.mrc"), strRecords + strRecords + strRecords + strRecords + strRecords + strRecords + strRecords, Encoding.Latin1);
            // With -buffer 100 only the start of the file is shown, which never reaches the second
            // record's 001.
            Assert.DoesNotContain("ocm00000002", Run("-s", F("big.mrc"), "-view", "-buffer", "100"));
            // "all" prints every record, so the text passes 2300 characters.
            Assert.True(Run("-s", F("big.mrc"), "-view", "-buffer", "all").Length > 2300);
            Assert.Contains("=245  10$aCaf{acute}e", Run("-s", F("in.mrc"), "-view", "-pretty"));
        }

        [Fact]
        public void SplitThenJoinGivesTheFileBack()
        {
            string strMrc = Mrc();
            // One record per file splits two records into two numbered files under parts.
            Assert.Contains("2 files have been generated", Run("-s", strMrc, "-d", F("parts"), "-split", "-records", "1"));
            // The source list is separated by semicolons and joined in the order given, so the
            // original bytes come back.
            Run("-s", F("parts/msplit00000000.mrc") + ";" + F("parts/msplit00000001.mrc"), "-d", F("j.mrc"), "-join");
            Assert.Equal(File.ReadAllBytes(strMrc), File.ReadAllBytes(F("j.mrc")));
            // Joining a folder picks up the split files through the filter and gives the same
            // bytes.
            Run("-s", F("parts"), "-d", F("j2.mrc"), "-join", "-recursive", "-filter", ".mrc");
            Assert.Equal(File.ReadAllBytes(strMrc), File.ReadAllBytes(F("j2.mrc")));
        }

        [Fact]
        public void BatchBreaksAndMakesEveryFile()
        {
            Directory.CreateDirectory(F("bd"));
            File.Copy(Mrc(), F("bd/a.mrc"));
            File.Copy(F("in.mrk"), F("bd/skip.mrk"));
            // Only a.mrc matches -ext .mrc, so one file is generated and skip.mrk is left alone.
            // Output goes to bd/processed_files.
            Assert.Contains("1 files have been generated", Run("-s", F("bd"), "-ext", ".mrc", "-break", "-batch"));
            // A batch on that folder writes into its own processed_files, hence the doubled path
            // below.
            Run("-s", F("bd/processed_files"), "-ext", ".mrk", "-make", "-batch");
            Assert.Equal(File.ReadAllBytes(F("in.mrc")), File.ReadAllBytes(F("bd/processed_files/processed_files/a.mrc")));
        }

        [Fact]
        public void MarcxmlRoundTripKeepsEveryField()
        {
            string strMrc = Mrc();
            Run("-s", strMrc, "-d", F("o.xml"), "-marcxml");
            // The MARC-8 mnemonic is written to MARCXML as Unicode é.
            Assert.Contains("<subfield code=\"a\">Caf\u00e9 society /</subfield>", Text("o.xml"));
            Run("-s", F("in.mrk"), "-d", F("o2.xml"), "-marcxml");
            // Binary and mnemonic sources of the same records must give identical XML.
            Assert.Equal(Text("o.xml"), Text("o2.xml"));
            Run("-s", F("o.xml"), "-d", F("x.mrc"), "-xmlmarc", "-marc8");
            Run("-s", F("in.mrk"), "-d", F("m.mrc"), "-make", "-marc8");
            // -xmlmarc with -marc8 must match make -marc8, and without it must match make -utf8,
            // so XML converts to UTF-8 by default.
            Assert.Equal(File.ReadAllBytes(F("m.mrc")), File.ReadAllBytes(F("x.mrc")));
            Run("-s", F("o.xml"), "-d", F("u.mrc"), "-xmlmarc");
            Run("-s", F("in.mrk"), "-d", F("mu.mrc"), "-make", "-utf8");
            Assert.Equal(File.ReadAllBytes(F("mu.mrc")), File.ReadAllBytes(F("u.mrc")));

            File.WriteAllText(F("w.mrk"), "=LDR  00000nam\\\\2200000\\\\\\4500\n=245  10$aCaf\u00e9.\n", Encoding.Latin1);
            Run("-s", F("w.mrk"), "-d", F("w.mrc"), "-make");
            // The code page tells the XML conversion how to read the non-UTF-8 bytes.
            Run("-s", F("w.mrc"), "-d", F("w.xml"), "-marcxml", "-encoding", "1252");
            Assert.Contains(">Caf\u00e9.<", Text("w.xml"));
        }

        const string BOOKS = "<books><book id=\"b1\"><title>First</title><author>Smith, Ann</author></book><book id=\"b2\"><title>Second</title></book></books>";
        /// <summary>
        /// Maps each book to a record with a fixed leader, 001 from the id attribute and 245 $a
        /// from the title. The author is not mapped.
        /// </summary>
        const string TO_MARCXML = "<xsl:stylesheet version=\"1.0\" xmlns:xsl=\"http://www.w3.org/1999/XSL/Transform\" xmlns=\"http://www.loc.gov/MARC21/slim\">" +
            "<xsl:template match=\"/\"><collection><xsl:for-each select=\"//book\"><record><leader>00000nam a2200000   4500</leader>" +
            "<controlfield tag=\"001\"><xsl:value-of select=\"@id\"/></controlfield><datafield tag=\"245\" ind1=\"0\" ind2=\"0\"><subfield code=\"a\">" +
            "<xsl:value-of select=\"title\"/></subfield></datafield></record></xsl:for-each></collection></xsl:template></xsl:stylesheet>";
        /// <summary>
        /// Prints each 245 as bracketed text. value-of on the subfield node set gives only its
        /// first subfield in XSLT 1.0, so $a shows and $c does not.
        /// </summary>
        const string TITLES = "<xsl:stylesheet version=\"1.0\" xmlns:xsl=\"http://www.w3.org/1999/XSL/Transform\" xmlns:m=\"http://www.loc.gov/MARC21/slim\">" +
            "<xsl:output method=\"text\"/><xsl:template match=\"/\"><xsl:for-each select=\"//m:datafield[@tag='245']\">[<xsl:value-of select=\"m:subfield\"/>]</xsl:for-each></xsl:template></xsl:stylesheet>";

        [Fact]
        public void StylesheetsTurnXmlAndMarcIntoEachOther()
        {
            Mrc();
            File.WriteAllText(F("books.xml"), BOOKS);
            File.WriteAllText(F("tomarc.xsl"), TO_MARCXML);
            File.WriteAllText(F("titles.xsl"), TITLES);
            Run("-s", F("books.xml"), "-d", F("bk.mrc"), "-xslt", F("tomarc.xsl"), "-xmltomarc");
            Run("-s", F("bk.mrc"), "-d", F("bk.mrk"), "-break");
            // The second book has no author, and its id and title land in 001 and 245.
            Assert.Contains("=001  b2\n=245  00$aSecond", Text("bk.mrk"));
            Run("-s", F("books.xml"), "-d", F("bk2.mrc"), "-mxslt", F("tomarc.xsl"), "-xmlmarc");
            // The two option spellings, -xslt with -xmltomarc and -mxslt with -xmlmarc, must write
            // the same bytes.
            Assert.Equal(File.ReadAllBytes(F("bk.mrc")), File.ReadAllBytes(F("bk2.mrc")));
            Run("-s", F("in.mrc"), "-d", F("t.txt"), "-xslt", F("titles.xsl"), "-marctoxml");
            Assert.Contains("[Caf\u00e9 society /][S\u00e3o Paulo \u0141\u00f3d\u017a.]", Text("t.txt"));
            Run("-s", F("in.mrc"), "-d", F("o.xml"), "-marcxml");
            // Applying the stylesheet to MARCXML from -marcxml must match applying it straight to
            // the MARC file.
            Run("-s", F("o.xml"), "-d", F("t2.txt"), "-xslt", F("titles.xsl"), "-xml");
            Assert.Equal(Text("t.txt"), Text("t2.txt"));
        }

        [Fact]
        public void XmlBatchesConvertEveryFile()
        {
            Directory.CreateDirectory(F("bd"));
            File.Copy(Mrc(), F("bd/a.mrc"));
            File.WriteAllText(F("titles.xsl"), TITLES);
            File.WriteAllText(F("tomarc.xsl"), TO_MARCXML);
            // Each .mrc in bd becomes an XML file in bd/processed_files, which the next batch
            // turns back into UTF-8 MARC.
            Run("-s", F("bd"), "-ext", ".mrc", "-marcxml", "-batch");
            Run("-s", F("bd/processed_files"), "-ext", ".xml", "-xmlmarc", "-batch");
            Run("-s", F("in.mrk"), "-d", F("u.mrc"), "-make", "-utf8");
            Assert.Equal(File.ReadAllBytes(F("u.mrc")), File.ReadAllBytes(F("bd/processed_files/processed_files/a.mrc")));
            // This batch writes the same output name a.xml, so the assertion reads the newer text
            // file.
            Run("-s", F("bd"), "-ext", ".mrc", "-xslt", F("titles.xsl"), "-marctoxml", "-batch");
            Assert.StartsWith("[Caf\u00e9 society /]", File.ReadAllText(F("bd/processed_files/a.xml")));
            Directory.CreateDirectory(F("xd"));
            File.WriteAllText(F("xd/books.xml"), BOOKS);
            // The stylesheet batch on plain XML writes books.mrc under xd/processed_files.
            Run("-s", F("xd"), "-ext", ".xml", "-xslt", F("tomarc.xsl"), "-xmltomarc", "-batch");
            Assert.Contains("First", File.ReadAllText(F("xd/processed_files/books.mrc")));
        }

        [Fact]
        public void JsonRoundTripGivesTheRecordsBack()
        {
            Mrc();
            Run("-s", F("in.mrk"), "-d", F("u.mrc"), "-make", "-utf8");
            Run("-s", F("u.mrc"), "-d", F("o.json"), "-marc2json");
            // Line endings are folded to \n so the check holds on any platform. The indentation
            // shows the field's nested object.
            Assert.Contains("\"245\": {\n          \"ind1\": \"1\"", Text("o.json").Replace("\r\n", "\n"));
            Run("-s", F("o.json"), "-d", F("back.mrc"), "-json2marc");
            // Going through JSON and back must reproduce the UTF-8 MARC bytes exactly.
            Assert.Equal(File.ReadAllBytes(F("u.mrc")), File.ReadAllBytes(F("back.mrc")));
            File.WriteAllText(F("books.xml"), BOOKS);
            Run("-s", F("books.xml"), "-d", F("b.json"), "-xml2json");
            // Generic XML attributes become keys with an @ prefix.
            Assert.Contains("\"@id\": \"b2\"", Text("b.json"));
        }

        [Fact]
        public void BibframeHasAWorkAndAnInstancePerRecord()
        {
            // Only the first record has a 020, so only it gains the 035.
            File.WriteAllText(F("in.mrk"), MRK.Replace("=020", "=035  \\\\$a(OCoLC)123\n=020"));
            Run("-s", F("in.mrk"), "-d", F("in.mrc"), "-make");
            // With -idfield 001 each record's URIs are the base plus its 001, with #Work or
            // #Instance appended.
            Run("-s", F("in.mrc"), "-d", F("o.rdf"), "-bibframe", "-baseuri", "http://example.org/", "-idfield", "001");
            Assert.Contains("<bf:Work rdf:about=\"http://example.org/ocm00000002#Work\">", Text("o.rdf"));
            // Each Instance points back to the Work of the same record.
            Assert.Contains("<bf:instanceOf rdf:resource=\"http://example.org/ocm00000001#Work\" />", Text("o.rdf"));
            Run("-s", F("in.mrc"), "-d", F("o2.rdf"), "-bibframe", "-baseuri", "http://example.org/", "-idfield", "035$a");
            // Taking the id from 035 $a drops the parentheses from its value.
            Assert.Contains("<bf:Instance rdf:about=\"http://example.org/OCoLC123#Instance\">", Text("o2.rdf"));
            Assert.Contains("Source file must be valid", Run("-s", F("none.mrc"), "-d", F("o3.rdf"), "-bibframe"));
        }

        [Fact]
        public void CharacterConvertsMarc8AndUtf8BothWays()
        {
            // The encoding pair reads source,target. The MARC-8 record is rewritten as UTF-8 and
            // its leader/09 becomes 'a'.
            Run("-s", Mrc(), "-d", F("u.mrc"), "-character", "-encoding", "marc8,utf8");
            Run("-s", F("u.mrc"), "-d", F("u.mrk"), "-break");
            Assert.Contains("=LDR  00222nam\\a22", Text("u.mrk"));
            Assert.Contains("$aCaf\u00e9 society", Text("u.mrk"));
            Run("-s", F("u.mrc"), "-d", F("m.mrc"), "-character", "-encoding", "utf8,marc8");
            Run("-s", F("m.mrc"), "-d", F("m.mrk"), "-break");
            // Converting back clears leader/09 and turns ã into mnemonics again.
            Assert.Contains("=LDR  00107nam\\\\22", Text("m.mrk"));
            Assert.Contains("$aS{tilde}ao Paulo", Text("m.mrk"));
        }

        [Fact]
        public void CharacterConvertsCodePages()
        {
            File.WriteAllText(F("w.mrk"), "=LDR  00000nam\\\\2200000\\\\\\4500\n=245  10$aCaf\u00e9.\n", Encoding.Latin1);
            Run("-s", F("w.mrk"), "-d", F("w.mrc"), "-make");
            Run("-s", F("w.mrc"), "-d", F("wu.mrc"), "-character", "-encoding", "1252,utf8");
            Assert.Contains("nam a22", File.ReadAllText(F("wu.mrc")));
            Assert.Contains("Caf\u00e9.", File.ReadAllText(F("wu.mrc")));
            Run("-s", F("wu.mrc"), "-d", F("w2.mrc"), "-character", "-encoding", "utf8,1252");
            // 1252 to UTF-8 and back must restore the original bytes.
            Assert.Equal(File.ReadAllBytes(F("w.mrc")), File.ReadAllBytes(F("w2.mrc")));
            Run("-s", Mrc(), "-d", F("m.mrc"), "-character", "-encoding", "marc8,1252");
            // MARC-8 to 1252 stores é as one byte, which Latin1 reads back as é.
            Assert.Contains("Caf\u00e9 society", File.ReadAllText(F("m.mrc"), Encoding.Latin1));
            // These six bytes are written through Latin1 so that code page 1251 reads them as the
            // Cyrillic word in the assertion below.
            File.WriteAllText(F("c.mrk"), "=LDR  00000nam\\\\2200000\\\\\\4500\n=245  10$a\u00cf\u00f0\u00e8\u00e2\u00e5\u00f2.\n", Encoding.Latin1);
            Run("-s", F("c.mrk"), "-d", F("c.mrc"), "-make");
            // A code page given with a description in parentheses is accepted.
            Run("-s", F("c.mrc"), "-d", F("cu.mrc"), "-character", "-encoding", "1251 (Cyrillic),utf8");
            Assert.Contains("\u041f\u0440\u0438\u0432\u0435\u0442.", File.ReadAllText(F("cu.mrc")));
        }

        [Fact]
        public void CharacterKeepsMnemonicsAndConvertsFolders()
        {
            Mrc();
            // On a mnemonic file the conversion also resolves mnemonics such as {acute}e into the
            // target set.
            Run("-s", F("in.mrk"), "-d", F("u.mrk"), "-character", "-encoding", "marc8,utf8");
            Assert.Contains("=245  10$aCaf\u00e9 society", Text("u.mrk"));
            Directory.CreateDirectory(F("cin/sub"));
            File.Copy(F("in.mrc"), F("cin/sub/a.mrc"));
            // The recursive folder job finds cin/sub/a.mrc but writes cout/a.mrc, without the
            // subfolder.
            Run("-s", F("cin"), "-d", F("cout"), "-character", "-recursive", "-filter", ".mrc", "-encoding", "marc8,utf8");
            Assert.Contains("Caf\u00e9 society", File.ReadAllText(F("cout/a.mrc")));
            // A source that is also the destination is refused.
            Assert.Contains("cannot be identical", Run("-s", F("in.mrc"), "-d", F("in.mrc"), "-character", "-encoding", "marc8,utf8"));
            // A single encoding with no target makes the job print its usage.
            Assert.Contains("Usage: cmarcedit.exe -character", Run("-s", F("in.mrk"), "-d", F("x.mrc"), "-character", "-encoding", "utf8"));
        }

        [Fact]
        public void ValidateReportsAndCleansBrokenMarcRecords()
        {
            string strMrc = Mrc();
            Assert.Contains("No errors were found in 2 records.", Run("-s", strMrc, "-validate"));
            byte[] bytData = File.ReadAllBytes(strMrc);
            // Byte 30 lies in the first record's directory, so only record 1 is broken.
            bytData[30] = (byte)'X';
            File.WriteAllBytes(F("bad.mrc"), bytData);
            // -clean writes the good records and the bad ones to two files named from the source
            // plus _clean_rev and _errors_rev.
            string strOut = Run("-s", F("bad.mrc"), "-validate", "-clean");
            Assert.Contains("Record #1 is malformed: directory", strOut);
            Assert.Contains("Cleaned File: " + F("bad.mrc_clean_rev.mrc"), strOut);
            // The clean file keeps only the second record.
            Assert.EndsWith("\n1\n", Run("-s", F("bad.mrc_clean_rev.mrc"), "-marccount"));
            Assert.Equal(bytData.Length - 108, new FileInfo(F("bad.mrc_errors_rev.mrc")).Length);
        }

        [Fact]
        public void ValidateChecksMnemonicStructure()
        {
            // A third record is appended with a short leader, a 245 lacking the $ before its first
            // subfield, and a line that is no field.
            File.WriteAllText(F("in.mrk"), MRK + "=LDR  00000nam\n=245  10aNo subfield\nnot a field\n");
            string strOut = Run("-s", F("in.mrk"), "-validate", "-clean");
            Assert.Contains("Record #3: the leader is missing or is not 24 characters", strOut);
            Assert.Contains("Record #3: field 245 lacks its indicators or first subfield", strOut);
            Assert.Contains("Record #3: line is not a field", strOut);
            // The two good records report nothing, and the clean file equals MRK exactly.
            Assert.DoesNotContain("Record #1", strOut);
            Assert.Equal(MRK, Text("in.mrk_clean_rev.mrk"));
            Assert.StartsWith("=LDR  00000nam\n", Text("in.mrk_errors_rev.mrk"));
            // Two hundred copies of a broken record, separated by blank lines.
            File.WriteAllText(F("long.mrk"), new StringBuilder().Insert(0, "=LDR  00000nam\n=245  10aNo subfield\n\n", 200).ToString());
            // For this file the report goes to a log, and the console names its path after that
            // text.
            string strLog = Run("-s", F("long.mrk"), "-validate").Split("Log file can be found at: ")[1].Trim();
            Assert.Contains("Record #200: field 245", File.ReadAllText(strLog));
        }

        [Fact]
        public void ValidateChecksRecordsAgainstRules()
        {
            // Rules are tab-separated: a tag line with NR or R and a name, then ind1 and ind2
            // lines listing allowed values, then one line per subfield. A blank line ends a tag.
            // The 650 passes with a blank first indicator, which the 'b' allows.
            File.WriteAllText(F("rules.txt"), "001\tNR\tControl Number\n\n245\tNR\tTitle\nind1\t01\nind2\t0123456789\na\tNR\tTitle\nc\tNR\tResponsibility\n\n" +
                "650\tR\tSubject\nind1\tb\nind2\t0\na\tNR\tTopic\nx\tR\tGeneral\n");
            File.WriteAllText(F("r.mrk"), "=LDR  00000nam\\\\2200000\\\\\\4500\n=001  1\n=245  30$aOne$aTwo$hmedium\n=245  10$aAgain\n=650  \\0$aCats\n=999  \\\\$aLocal\n");
            Run("-s", F("r.mrk"), "-d", F("report.txt"), "-validate", "-rules", F("rules.txt"));
            // The expected order follows the record: the indicator, the repeated $a, the undefined
            // $h, the repeated 245, then the unknown 999.
            Assert.Equal("Record #1: 245: indicator 1 value '3' is not allowed\nRecord #1: 245: subfield $a is not repeatable (NR) but is repeated\n" +
                "Record #1: 245: subfield $h is not defined\nRecord #1: 245: field is not repeatable (NR) but is repeated\nRecord #1: 999: tag is not defined\n", Text("report.txt"));
        }

        [Fact]
        public void DupsFindsRecordsThatShareAMatchPoint()
        {
            string strRecords = File.ReadAllText(Mrc(), Encoding.Latin1);
            // Two distinct records share no match point, so nothing is flagged.
            Assert.DoesNotContain("duplicate", Run("-s", F("in.mrc"), "-dups?"));
            // Appending a copy of the first record makes a third record that matches it.
            File.WriteAllText(F("dup.mrc"), strRecords + strRecords.Split('\x1D')[0] + "\x1D", Encoding.Latin1);
            Assert.Contains("likely has duplicate records", Run("-s", F("dup.mrc"), "-dups?"));
            Assert.Contains("does not exist", Run("-s", F("none.mrc"), "-dups?"));
        }

        [Fact]
        public void FieldCountReportsRecordsAndOccurrences()
        {
            Run("-s", Mrc(), "-d", F("fc.txt"), "-fieldcount");
            // Each line is tag, records holding it, then occurrences. 650 is in 2 records but
            // occurs 3 times because the first record has two.
            Assert.Contains("245\t2\t2\n650\t2\t3\n", Text("fc.txt"));
            Run("-s", F("in.mrk"), "-d", F("fc.xml"), "-fieldcount", "xml");
            // The same counts come from a mnemonic source, written as XML and HTML.
            Assert.Contains("<field tag=\"650\" records=\"2\" occurrences=\"3\" />", Text("fc.xml"));
            Run("-s", F("in.mrc"), "-d", F("fc.html"), "-fieldcount", "html");
            Assert.Contains("<tr><td>100</td><td>1</td><td>1</td></tr>", Text("fc.html"));
        }

        [Fact]
        public void ExportDelimitedWritesALinePerRecord()
        {
            // One column per line: leader position 06, the 001, 245 $a and 650 $a.
            File.WriteAllText(F("export.txt"), "LDR/06\n001\n245$a\n650$a\n");
            Run("-s", Mrc(), "-d", F("out.txt"), "-rules", F("export.txt"), "-export_delimited", "-D", "tab");
            // Repeated subfields share a column joined by ';'. For example, the first record's two
            // 650s give "Cats;Dogs.".
            Assert.Equal("a\tocm00000001\tCaf\u00e9 society /\tCats;Dogs.\na\tocm00000002\tS\u00e3o Paulo \u0141\u00f3d\u017a.\tCats.\n", Text("out.txt"));
            Run("-s", F("in.mrk"), "-d", F("out2.txt"), "-rules", F("export.txt"), "-export_delimited", "-D", "|,;", "-normalize");
            // With -normalize, trailing punctuation such as " /" and the final period is stripped.
            Assert.StartsWith("a|ocm00000001|Caf\u00e9 society|Cats;Dogs\n", Text("out2.txt"));
            // A #NORMAL:#true line in the rules file turns on the same normalizing.
            File.WriteAllText(F("normal.txt"), "#NORMAL:#true\n245$a\n");
            Run("-s", F("in.mrc"), "-d", F("out4.txt"), "-rules", F("normal.txt"), "-export_delimited");
            Assert.Equal("Caf\u00e9 society\nS\u00e3o Paulo \u0141\u00f3d\u017a\n", Text("out4.txt"));
            Assert.Contains("must be defined", Run("-s", F("in.mrc"), "-d", F("out3.txt"), "-export_delimited"));
        }

        [Fact]
        public void TaskEditsEveryRecord()
        {
            // REPLACE swaps text, ADDFIELD inserts a whole mnemonic field and DELETEFIELD drops a
            // tag.
            File.WriteAllText(F("edits.txt"), "REPLACE\tCats\tFelines\nADDFIELD\t=500  \\\\$aA note.\nDELETEFIELD\t020\n");
            Run("-s", Mrc(), "-d", F("out.mrc"), "-task", F("edits.txt"));
            Run("-s", F("out.mrc"), "-d", F("out.mrk"), "-break");
            // The new 500 is placed in tag order, between 245 and 650.
            Assert.Contains("=245  10$aCaf{acute}e society /$cby A. Writer {dollar}5.\n=500  \\\\$aA note.\n=650  \\0$aFelines$xBehavior.", Text("out.mrk"));
            Assert.DoesNotContain("=020", Text("out.mrk"));
            Run("-s", F("in.mrc"), "-d", F("out2.mrk"), "-task", F("edits.txt"));
            Assert.Contains("=650  \\2$aFelines.", Text("out2.mrk"));
            // A missing task file shows up as the exception's name in the printed output.
            Assert.Contains("FileNotFoundException", Run("-s", F("in.mrc"), "-d", F("x.mrc"), "-task", F("none.txt")));
        }

        [Fact]
        public void CollectionsListsTheProfile()
        {
            Assert.Contains("Collection Name: Library of Congress Subject Headings\nCollection Identifier: lcsh", Run("-collections"));
            // A profile given with -rules replaces the default list.
            Assert.Contains("Collection Identifier: rdacarrier", Run("-collections", "-rules", AppContext.BaseDirectory + "linked_data_profile.xml"));
        }

        [Fact]
        public void BuildLinksAddsTheUrisThatTheServiceFinds()
        {
            // The service answers a GET whose unescaped path equals a row's first column with a
            // 302 carrying the row's URI. Any other path gets a 404.
            File.WriteAllText(F("links.tsv"), "/authorities/names/label/Twain, Mark, 1835-1910\thttp://id.loc.gov/authorities/names/n1\n" +
                "/authorities/subjects/label/Cats--Behavior\thttp://id.loc.gov/authorities/subjects/sh1\n/authorities/subjects/label/Dogs\thttp://id.loc.gov/authorities/subjects/sh3\n/mesh/label/Cats\thttp://id.nlm.nih.gov/mesh/D1\n" +
                "/viaf/label/lc/Twain, Mark, 1835-1910\thttp://viaf.org/viaf/1\n/worldcat/work/lookup/123\thttps://id.oclc.org/worldcat/entity/W1\n" +
                "/vocabulary/contentTypes/label/text\thttp://id.loc.gov/vocabulary/contentTypes/txt\n");
            // The assembly's Main loops forever, so it runs on a background thread that does not
            // keep the test process alive.
            Thread objService = new Thread(delegate() { Assembly.Load("LinkedDataService").EntryPoint.Invoke(null, new object[] { new string[] { "8089", F("links.tsv") } }); });
            objService.IsBackground = true;
            objService.Start();
            // Waits up to 50 tries of 100 ms, five seconds, for the port to accept connections
            // before the program calls it.
            for (int i = 0; i < 50 && !Listening(); i++)
            {
                Thread.Sleep(100);
            }
            // A third record is added with a 035, a 336 and a 650 that already has a $0 pointing
            // elsewhere than the table's Dogs row.
            File.WriteAllText(F("in.mrk"), MRK + "=LDR  00000nam\\\\2200000\\\\\\4500\n=035  \\\\$a(OCoLC)123\n=336  \\\\$atext$btxt$2rdacontent\n=650  \\0$aDogs.$0http://id.loc.gov/authorities/subjects/sh2\n");
            Run("-s", F("in.mrk"), "-d", F("in.mrc"), "-make");
            string strRules = AppContext.BaseDirectory + "linked_data_profile.xml";

            // lcid with autodetect links names and subjects by heading. A 650 with second
            // indicator 2 is looked up under the mesh rows.
            string strOut = Run("-s", F("in.mrc"), "-d", F("out.mrc"), "-buildlinks", "-options", "lcid,autodetect", "-rules", strRules);
            Assert.Contains("Processing Record #: 3...", strOut);
            Run("-s", F("out.mrc"), "-d", F("out.mrk"), "-break");
            Assert.Contains("=100  1\\$aTwain, Mark,$d1835-1910.$0http://id.loc.gov/authorities/names/n1\n", Text("out.mrk"));
            Assert.Contains("=650  \\0$aCats$xBehavior.$0http://id.loc.gov/authorities/subjects/sh1\n=650  \\0$aDogs.$0http://id.loc.gov/authorities/subjects/sh3\n", Text("out.mrk"));
            Assert.Contains("=650  \\2$aCats.$0http://id.nlm.nih.gov/mesh/D1\n", Text("out.mrk"));
            // The third record's Dogs keeps its existing $0, while the first record's Dogs gets
            // the table's URI.
            Assert.Contains("=650  \\0$aDogs.$0http://id.loc.gov/authorities/subjects/sh2\n", Text("out.mrk"));

            // limit:mesh restricts lookups to the mesh rows, so no subject URI is added.
            Run("-s", F("in.mrc"), "-d", F("out2.mrk"), "-buildlinks", "-options", "autodetect,limit:mesh", "-rules", strRules);
            Assert.Contains("=650  \\2$aCats.$0http://id.nlm.nih.gov/mesh/D1\n", Text("out2.mrk"));
            Assert.DoesNotContain("subjects/sh1", Text("out2.mrk"));
            // viaf:lc adds the viaf row's URI to the name, 3xx links the 336 term, and
            // oclcworkid:035 looks up the 035 number.
            Run("-s", F("in.mrc"), "-d", F("out3.mrk"), "-buildlinks", "-options", "viaf:lc,oclcworkid:035,3xx", "-rules", strRules);
            Assert.Contains("$d1835-1910.$0http://viaf.org/viaf/1\n", Text("out3.mrk"));
            Assert.Contains("=336  \\\\$atext$btxt$2rdacontent$0http://id.loc.gov/vocabulary/contentTypes/txt\n", Text("out3.mrk"));
            // The work identifier is written as a new 758 with a $1.
            Assert.Contains("=758  \\\\$1https://id.oclc.org/worldcat/entity/W1\n", Text("out3.mrk"));
            Assert.Contains("You must define linking options", Run("-s", F("in.mrc"), "-d", F("x.mrc"), "-buildlinks"));
            Assert.Contains("Save File cannot be left blank", Run("-s", F("in.mrc"), "-d", "", "-buildlinks", "-options", "lcid"));
        }

        /// <summary>
        /// True once a TCP connection to port 8089 on the loopback address opens. Any exception,
        /// such as a refused connection, counts as not yet listening.
        /// </summary>
        private static bool Listening()
        {
            try
            {
                new TcpClient("127.0.0.1", 8089).Close();
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
