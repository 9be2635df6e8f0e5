/*
 * The record engine: reads and writes binary MARC, mnemonic text, MARCXML and JSON, and converts
 * between MARC-8 and UTF-8. Files are held as Latin-1 strings, so each char is one byte, and a
 * record is a list whose first entry is the leader and whose other entries are tag plus field
 * data, with 0x1F marking subfields. ParseMarc, ParseMnemonic and LoadRecords build that list,
 * InsertField and GetValues work on it, and BuildMarc, ToMnemonic and the XML and JSON writers
 * serialise it, with ConvertRecord changing the character set in between. Public methods report
 * failure as -1 plus an error code, with the message in COMOutput or XSLTError.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Xsl;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace mengine60
{
    public class mengine60
    {
        public enum BATCH_FUNCTIONS
        {
            BFUNC_BREAK,
            BFUNC_MAKE,
            BFUNC_MARCXML
        }

        public bool IsCOM = false;
        /// <summary>
        /// When set, LoadRecords reads past malformed MARC records instead of stopping at the first
        /// one.
        /// </summary>
        public bool PanicDump = false;
        /// <summary>
        /// LoadRecords appends a note here for each malformed record; the public methods overwrite
        /// it with an exception's message.
        /// </summary>
        public string COMOutput = "";
        /// <summary>
        /// When set, ToUnicode decodes records that are not UTF-8 with this encoding instead of
        /// MARC-8.
        /// </summary>
        public Encoding UserDefined_Encoding = null;
        public string XSLTError = "";

        internal const string MARCXML_NS = "http://www.loc.gov/MARC21/slim";
        /// <summary>
        /// Indexed by ParseMarc's intError values 1-4; index 0 is the no-error slot.
        /// </summary>
        internal static readonly string[] ERRORS = { "", "record length", "base address", "directory", "field or record terminator" };

        //MARC-8 extended Latin (ANSEL): byte, Unicode code point, mnemonic
        private const string MARC8_TABLE = "A1 0141 Lstrok|A2 00D8 Ostrok|A3 0110 Dstrok|A4 00DE THORN|A5 00C6 AElig|A6 0152 OElig|A7 02B9 softsign|" +
            "A8 00B7 middot|A9 266D flat|AA 00AE reg|AB 00B1 plusmn|AC 01A0 Ohorn|AD 01AF Uhorn|AE 02BC mlrhring|B0 02BB mllhring|" +
            "B1 0142 lstrok|B2 00F8 ostrok|B3 0111 dstrok|B4 00FE thorn|B5 00E6 aelig|B6 0153 oelig|B7 02BA hardsign|B8 0131 inodot|" +
            "B9 00A3 pound|BA 00F0 eth|BC 01A1 ohorn|BD 01B0 uhorn|C0 00B0 deg|C1 2113 scriptl|C2 2117 phono|C3 00A9 copy|C4 266F sharp|" +
            "C5 00BF iquest|C6 00A1 iexcl|C7 00DF eszett|C8 20AC euro|E0 0309 hooka|E1 0300 grave|E2 0301 acute|E3 0302 circ|E4 0303 tilde|" +
            "E5 0304 macr|E6 0306 breve|E7 0307 dot|E8 0308 uml|E9 030C caron|EA 030A ring|EB FE20 llig|EC FE21 rlig|ED 0315 rcommaa|" +
            "EE 030B dblac|EF 0310 candra|F0 0327 cedil|F1 0328 ogon|F2 0323 dotb|F3 0324 dbldotb|F4 0325 ringb|F5 0333 dblunder|" +
            "F6 0332 under|F7 0326 commab|F8 031C rcedil|F9 032E breveb|FA FE22 ldbltil|FB FE23 rdbltil|FE 0313 commaa";
        /// <summary>
        /// The four maps are filled once by the static constructor from MARC8_TABLE and after that
        /// are only read.
        /// </summary>
        private static Dictionary<char, char> objToUnicode = new Dictionary<char, char>();
        private static Dictionary<char, char> objToMarc8 = new Dictionary<char, char>();
        private static Dictionary<char, string> objByteToName = new Dictionary<char, string>();
        private static Dictionary<string, char> objNameToByte = new Dictionary<string, char>();

        static mengine60()
        {
            // Each entry is 'byte unicode name', with the first two in hex; if a key appeared
            // twice, the later entry would win.
            foreach (string strEntry in MARC8_TABLE.Split('|'))
            {
                string[] strParts = strEntry.Split(' ');
                char cByte = (char)Convert.ToInt32(strParts[0], 16);
                char cUnicode = (char)Convert.ToInt32(strParts[1], 16);
                objToUnicode[cByte] = cUnicode;
                objToMarc8[cUnicode] = cByte;
                objByteToName[cByte] = strParts[2];
                objNameToByte[strParts[2]] = cByte;
            }
        }

        #region Bytes, records and mnemonics

        //MARC and mnemonic files are read and written as Latin-1 so that one char is one byte
        internal static string ReadFile(string sFile)
        {
            // Latin-1 maps bytes 0-255 to chars 0-255 one to one, so reading and then writing
            // returns the same bytes.
            return Encoding.Latin1.GetString(File.ReadAllBytes(sFile));
        }

        internal static void WriteFile(string sFile, string sText)
        {
            File.WriteAllBytes(sFile, Encoding.Latin1.GetBytes(sText));
        }

        internal static string DecodeUtf8(string sBytes)
        {
            // Decodes the bytes held in a byte-per-char string as UTF-8; EncodeUtf8 goes the other
            // way, so field data stays in byte form until text is needed.
            return Encoding.UTF8.GetString(Encoding.Latin1.GetBytes(sBytes));
        }

        internal static string EncodeUtf8(string sText)
        {
            return Encoding.Latin1.GetString(Encoding.UTF8.GetBytes(sText));
        }

        internal static string MalformedNote(int intRecord, int intError)
        {
            // intError indexes ERRORS, so it must be between 0 and 4.
            return "Record #" + intRecord.ToString() + " is malformed: " + ERRORS[intError] + " is invalid. Error Number: " + intError.ToString();
        }

        //each record of a MARC file, with its 0x1D terminator
        internal static List<string> SplitMarc(string sFile)
        {
            List<string> objRecords = new List<string>();
            // Whitespace-only pieces, such as a newline after the last record, are dropped, and
            // the terminator is put back on each record.
            foreach (string strRecord in ReadFile(sFile).Split('\x1D'))
            {
                if (strRecord.Trim().Length > 0)
                {
                    objRecords.Add(strRecord + "\x1D");
                }
            }
            return objRecords;
        }

        //a record is a list: the leader, then each field as tag + data
        internal static List<string> ParseMarc(string sRecord, out int intError)
        {
            // intError is set before each group of checks, so an early null names the failing
            // part: 1 length, 2 base address, 3 directory, 4 terminator.
            intError = 1;
            // Positions 0-4 hold the record length, which must equal the string's length exactly.
            if (sRecord.Length < 24 || !cmarcedit.helpers.IsNumeric(sRecord.Substring(0, 5)) || Convert.ToInt32(sRecord.Substring(0, 5)) != sRecord.Length)
            {
                return null;
            }
            intError = 2;
            if (!cmarcedit.helpers.IsNumeric(sRecord.Substring(12, 5)))
            {
                return null;
            }
            int intBase = Convert.ToInt32(sRecord.Substring(12, 5));
            // Positions 12-16 hold the base address of the data. The byte before it must be the
            // 0x1E that ends the directory, and 25 is the smallest value: the 24-byte leader plus
            // that 0x1E.
            if (intBase < 25 || intBase > sRecord.Length || sRecord[intBase - 1] != '\x1E')
            {
                return null;
            }
            intError = 3;
            // The directory runs from position 24 up to that 0x1E in 12-byte entries: tag (3),
            // length (4), offset (5).
            string strDirectory = sRecord.Substring(24, intBase - 25);
            if (strDirectory.Length % 12 != 0)
            {
                return null;
            }
            List<string> objRecord = new List<string>();
            objRecord.Add(sRecord.Substring(0, 24));
            for (int i = 0; i < strDirectory.Length; i += 12)
            {
                if (!cmarcedit.helpers.IsNumeric(strDirectory.Substring(i + 3, 9)))
                {
                    intError = 3;
                    return null;
                }
                // Example: the entry '245002100042' with base 100 gives length 21 at position 142,
                // which is 20 data bytes plus the field's 0x1E.
                int intLength = Convert.ToInt32(strDirectory.Substring(i + 3, 4));
                int intStart = intBase + Convert.ToInt32(strDirectory.Substring(i + 7, 5));
                // A field must end before the final record terminator, so its last byte can be at
                // Length-2 at most.
                if (intLength < 1 || intStart + intLength > sRecord.Length - 1)
                {
                    intError = 3;
                    return null;
                }
                if (sRecord[intStart + intLength - 1] != '\x1E')
                {
                    intError = 4;
                    return null;
                }
                // The stored field leaves out its 0x1E; the tag comes from the directory, so
                // fields keep the directory's order.
                objRecord.Add(strDirectory.Substring(i, 3) + sRecord.Substring(intStart, intLength - 1));
            }
            // The last byte must be the 0x1D record terminator.
            intError = 4;
            if (sRecord[sRecord.Length - 1] != '\x1D')
            {
                return null;
            }
            intError = 0;
            return objRecord;
        }

        internal static string BuildMarc(List<string> objRecord)
        {
            // Each field gets its 0x1E back; its directory entry is the tag, a 4-digit length that
            // counts that byte, and a 5-digit offset into the data.
            StringBuilder sbDirectory = new StringBuilder();
            StringBuilder sbData = new StringBuilder();
            for (int i = 1; i < objRecord.Count; i++)
            {
                string strData = objRecord[i].Substring(3) + "\x1E";
                sbDirectory.Append(objRecord[i].Substring(0, 3) + strData.Length.ToString("0000") + sbData.Length.ToString("00000"));
                sbData.Append(strData);
            }
            // Base address = 24-byte leader + directory + its 0x1E; e.g. two fields give 24 + 24 +
            // 1 = 49.
            int intBase = 24 + sbDirectory.Length + 1;
            string strLeader = objRecord[0].PadRight(24);
            // The leader is rebuilt: record length (base + data + the final 0x1D) at 0-4,
            // positions 5-9 kept, '22' at 10-11, base address at 12-16, positions 17-19 kept and
            // '4500' at 20-23. A leader shorter than 24 is first padded with spaces.
            strLeader = (intBase + sbData.Length + 1).ToString("00000") + strLeader.Substring(5, 5) + "22" + intBase.ToString("00000") + strLeader.Substring(17, 3) + "4500";
            return strLeader + sbDirectory.ToString() + "\x1E" + sbData.ToString() + "\x1D";
        }

        internal static string FieldToMnemonic(string sField, bool bMnemonics)
        {
            // The output is '=TAG  ' followed by the data; the leader is passed in as 'LDR' plus
            // the leader.
            string strTag = sField.Substring(0, 3);
            bool boolControl = strTag.StartsWith("00") || strTag == "LDR";
            StringBuilder sb = new StringBuilder("=" + strTag + "  ");
            for (int i = 3; i < sField.Length; i++)
            {
                char c = sField[i];
                // Spaces become backslashes everywhere in control fields and the leader, but in
                // data fields only at the indicator positions 3 and 4.
                if (c == ' ' && (boolControl || i < 5))
                {
                    sb.Append('\\');
                }
                else if (c == '\x1F')
                {
                    // 0x1F becomes '$', so a literal '$' is written as {dollar} to survive the way
                    // back.
                    sb.Append('$');
                }
                else if (c == '$')
                {
                    sb.Append("{dollar}");
                }
                else if (bMnemonics && (c < ' ' || c > '~'))
                {
                    // With bMnemonics, control characters and bytes above '~' are written as
                    // {name} from the table or as {XX} in hex, e.g. a line feed byte becomes {0A}.
                    sb.Append("{" + (objByteToName.ContainsKey(c) ? objByteToName[c] : ((int)c).ToString("X2")) + "}");
                }
                else
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }

        internal static string FieldFromMnemonic(string sLine, bool bUtf8)
        {
            // The line is read as '=', a 3-character tag and two separator characters, with the
            // data from position 6.
            string strTag = sLine.Substring(1, 3);
            string strData = sLine.Length > 6 ? sLine.Substring(6) : "";
            if (strTag.StartsWith("00") || strTag == "LDR")
            {
                // In control fields and the leader every backslash becomes a space; in data fields
                // this happens only in the two indicators, and '$' after them becomes 0x1F.
                strData = strData.Replace('\\', ' ');
            }
            else if (strData.Length >= 2)
            {
                strData = strData.Substring(0, 2).Replace('\\', ' ') + strData.Substring(2).Replace('$', '\x1F');
            }
            StringBuilder sb = new StringBuilder(strTag);
            for (int i = 0; i < strData.Length; i++)
            {
                // A {name} group is decoded only when its closing brace exists and the name is
                // 'dollar', a table name or two hex digits; otherwise the '{' is copied as it is
                // and the scan moves on one character.
                int intEnd = strData[i] == '{' ? strData.IndexOf('}', i) : -1;
                if (intEnd > i)
                {
                    string strName = strData.Substring(i + 1, intEnd - i - 1);
                    int intByte = -1;
                    if (strName == "dollar")
                    {
                        intByte = '$';
                    }
                    else if (objNameToByte.ContainsKey(strName))
                    {
                        intByte = objNameToByte[strName];
                    }
                    else if (strName.Length == 2)
                    {
                        int.TryParse(strName, NumberStyles.HexNumber, null, out intByte);
                    }
                    // A result of zero, from an unknown name or {00}, leaves the group as written.
                    if (intByte > 0)
                    {
                        string strByte = ((char)intByte).ToString();
                        // In a UTF-8 record a high byte is taken as MARC-8, mapped to Unicode and
                        // stored as its UTF-8 bytes; in a MARC-8 record the byte is stored
                        // unchanged.
                        sb.Append(bUtf8 && intByte > '~' ? EncodeUtf8(Marc8ToUnicode(strByte)) : strByte);
                        i = intEnd;
                        continue;
                    }
                }
                sb.Append(strData[i]);
            }
            return sb.ToString();
        }

        internal static string ToMnemonic(List<string> objRecord, bool bMnemonics)
        {
            // UTF-8 records (leader position 9 'a') are never escaped; their high bytes are
            // written raw.
            bool boolMnemonics = bMnemonics && objRecord[0][9] != 'a';
            StringBuilder sb = new StringBuilder();
            // The leader is never escaped; only its spaces are shown as backslashes.
            sb.Append(FieldToMnemonic("LDR" + objRecord[0], false) + Environment.NewLine);
            for (int i = 1; i < objRecord.Count; i++)
            {
                sb.Append(FieldToMnemonic(objRecord[i], boolMnemonics) + Environment.NewLine);
            }
            // The extra newline leaves a blank line after each record.
            return sb.ToString() + Environment.NewLine;
        }

        //each =LDR line starts a record; lines that are not fields are passed over
        internal static List<List<string>> ParseMnemonic(string sText)
        {
            List<List<string>> objRecords = new List<List<string>>();
            List<string> objRecord = null;
            bool boolUtf8 = false;
            foreach (string strRaw in sText.Split('\n'))
            {
                string strLine = strRaw.TrimEnd('\r');
                // Each =LDR line starts a new record; the leader is padded to 24 so that position
                // 9 can always be read.
                if (strLine.StartsWith("=LDR"))
                {
                    objRecord = new List<string>();
                    objRecord.Add(FieldFromMnemonic(strLine, false).Substring(3).PadRight(24));
                    objRecords.Add(objRecord);
                    // This record's leader flag decides how {name} groups in its later lines are
                    // stored.
                    boolUtf8 = objRecord[0][9] == 'a';
                }
                else if (objRecord != null && strLine.Length > 4 && strLine[0] == '=')
                {
                    // Lines before the first =LDR, lines of four characters or fewer, and lines
                    // not starting with '=' are ignored.
                    objRecord.Add(FieldFromMnemonic(strLine, boolUtf8));
                }
            }
            return objRecords;
        }

        //the records of a MARC or mnemonic file; a malformed record stops the read (null), or with PanicDump is
        //noted in COMOutput and, when objNotes is given, stands as null in the list with its note in objNotes
        internal List<List<string>> LoadRecords(string sSource, bool bMarc, out int errorcode, List<string> objNotes)
        {
            // Mnemonic input cannot fail here, so errorcode stays 0.
            errorcode = 0;
            if (!bMarc)
            {
                return ParseMnemonic(ReadFile(sSource));
            }
            List<List<string>> objRecords = new List<List<string>>();
            List<string> objRaw = SplitMarc(sSource);
            for (int i = 0; i < objRaw.Count; i++)
            {
                int intError = 0;
                List<string> objRecord = ParseMarc(objRaw[i], out intError);
                if (objRecord == null)
                {
                    // Without PanicDump the first malformed record ends the read with null and its
                    // error code, and the records read so far are dropped.
                    if (!PanicDump)
                    {
                        errorcode = intError;
                        return null;
                    }
                    COMOutput += MalformedNote(i + 1, intError) + Environment.NewLine;
                    // With PanicDump and no objNotes, the bad record is left out; with objNotes a
                    // null placeholder is added, so notes and nulls line up in order.
                    if (objNotes == null)
                    {
                        continue;
                    }
                    objNotes.Add(MalformedNote(i + 1, intError));
                }
                objRecords.Add(objRecord);
            }
            return objRecords;
        }

        internal static void InsertField(List<string> objRecord, string sField)
        {
            // The insert point is after the fields whose tags sort at or below the new tag,
            // counting from the start; inserting 650 into 100, 245, 700 puts it before 700. The
            // scan stops at the first higher tag.
            int intAt = 1;
            while (intAt < objRecord.Count && string.CompareOrdinal(objRecord[intAt].Substring(0, 3), sField.Substring(0, 3)) <= 0)
            {
                intAt++;
            }
            objRecord.Insert(intAt, sField);
        }

        //values of TAG (whole field), TAG$x (each subfield x) or TAG/n, TAG/n-m (positions; 000 is the leader)
        internal static List<string> GetValues(List<string> objRecord, string sSpec)
        {
            List<string> objValues = new List<string>();
            // Spec forms: '245' for the whole field, '020$a' for subfield a, '008/35-37' for
            // positions 35 to 37, '000/5' for leader position 5; a single number n gives one
            // character.
            string strTag = sSpec.Substring(0, 3);
            string strCode = sSpec.IndexOf('$') == 3 ? sSpec.Substring(4, 1) : "";
            string[] strRange = sSpec.IndexOf('/') == 3 ? sSpec.Substring(4).Split('-') : null;
            for (int i = 0; i < objRecord.Count; i++)
            {
                string strData = objRecord[i].Substring(3);
                if (i == 0)
                {
                    if (strTag != "000")
                    {
                        continue;
                    }
                    // For 000 the whole leader is read, since it has no tag to drop.
                    strData = objRecord[0];
                }
                else if (objRecord[i].Substring(0, 3) != strTag)
                {
                    continue;
                }

                if (strRange != null)
                {
                    int intStart = Convert.ToInt32(strRange[0]);
                    int intEnd = Convert.ToInt32(strRange[strRange.Length - 1]);
                    // Padding lets a range reach past the end of short data, giving spaces instead
                    // of throwing.
                    objValues.Add(strData.PadRight(intEnd + 1).Substring(intStart, intEnd - intStart + 1));
                }
                else if (i == 0 || strTag.StartsWith("00"))
                {
                    // Control fields and the leader give their whole data as one value.
                    objValues.Add(strData);
                }
                else
                {
                    string strJoined = "";
                    string[] strSubfields = strData.Split('\x1F');
                    for (int j = 1; j < strSubfields.Length; j++)
                    {
                        if (strSubfields[j].Length == 0)
                        {
                            continue;
                        }
                        if (strCode.Length == 0)
                        {
                            // Without a code, every subfield text of a field is joined with single
                            // spaces into one value, without the indicators; with a code, each
                            // matching subfield is a separate value.
                            strJoined += (strJoined.Length > 0 ? " " : "") + strSubfields[j].Substring(1);
                        }
                        else if (strSubfields[j].Substring(0, 1) == strCode)
                        {
                            objValues.Add(strSubfields[j].Substring(1));
                        }
                    }
                    if (strCode.Length == 0)
                    {
                        objValues.Add(strJoined);
                    }
                }
            }
            return objValues;
        }

        internal static string TrimPunctuation(string sValue)
        {
            // Trims whitespace, removes at most one ending from the list (the first match wins)
            // and trims again; 'Title /' gives 'Title' and 'Smith, John,' gives 'Smith, John'.
            string strValue = sValue.Trim();
            foreach (string strEnd in new string[] { " /", " :", " ;", ",", "." })
            {
                if (strValue.EndsWith(strEnd))
                {
                    return strValue.Substring(0, strValue.Length - strEnd.Length).Trim();
                }
            }
            return strValue;
        }

        #endregion

        #region Character sets

        //MARC-8 puts a combining mark before its base letter, Unicode after it
        internal static string Marc8ToUnicode(string sData)
        {
            StringBuilder sb = new StringBuilder();
            string strMarks = "";
            foreach (char c in sData)
            {
                // Table bytes at or above 0xE0 are combining marks; they are held and written
                // after the next base character, so mark-then-letter becomes letter-then-mark.
                if (c >= '\xE0' && objToUnicode.ContainsKey(c))
                {
                    strMarks += objToUnicode[c];
                    continue;
                }
                sb.Append(objToUnicode.ContainsKey(c) ? objToUnicode[c] : c);
                sb.Append(strMarks);
                strMarks = "";
            }
            // Marks left at the end with no base character following are appended as they are.
            string strText = sb.ToString() + strMarks;
            // References of the form &#xHEX; with 1 to 6 hex digits become characters when they
            // name a valid code point outside the surrogate range; any others stay as text.
            int intPos = strText.IndexOf("&#x");
            while (intPos > -1)
            {
                int intEnd = strText.IndexOf(';', intPos);
                int intCode = 0;
                if (intEnd > intPos + 3 && intEnd < intPos + 10 && int.TryParse(strText.Substring(intPos + 3, intEnd - intPos - 3), NumberStyles.HexNumber, null, out intCode) && intCode < 0x110000 && (intCode < 0xD800 || intCode > 0xDFFF))
                {
                    strText = strText.Substring(0, intPos) + char.ConvertFromUtf32(intCode) + strText.Substring(intEnd + 1);
                }
                // The search resumes one character after the current position.
                intPos = strText.IndexOf("&#x", intPos + 1);
            }
            // NFC then joins base letters and marks into precomposed characters where Unicode has
            // them.
            return strText.Normalize(NormalizationForm.FormC);
        }

        internal static string UnicodeToMarc8(string sText)
        {
            StringBuilder sb = new StringBuilder();
            string strBase = "", strMarks = "";
            // NFD first splits precomposed letters into a base plus marks, so each mark can map to
            // its own MARC-8 byte.
            string strText = sText.Normalize(NormalizationForm.FormD);
            for (int i = 0; i < strText.Length; i++)
            {
                char c = strText[i];
                // Marks that follow a base are held until the next base arrives or the text ends,
                // and are then written before that base, which gives MARC-8's mark-first order.
                if (objToMarc8.ContainsKey(c) && objToMarc8[c] >= '\xE0')
                {
                    strMarks += objToMarc8[c];
                    continue;
                }
                // strBase lags one step behind, so the marks collected after it are written just
                // before it.
                sb.Append(strMarks + strBase);
                strMarks = "";
                if (c < '\x80')
                {
                    strBase = c.ToString();
                }
                else if (objToMarc8.ContainsKey(c))
                {
                    strBase = objToMarc8[c].ToString();
                }
                else
                {
                    // A character with no MARC-8 byte becomes a &#xHEX; reference with at least
                    // four digits, which Marc8ToUnicode turns back; a surrogate pair is read as
                    // one code point and both halves are used up.
                    strBase = "&#x" + char.ConvertToUtf32(strText, i).ToString("X4") + ";";
                    if (char.IsSurrogatePair(strText, i))
                    {
                        i++;
                    }
                }
            }
            // The last base, with its marks before it, is flushed.
            return sb.ToString() + strMarks + strBase;
        }

        //the text of a record's bytes: UTF-8, the user's code page, or MARC-8
        internal string ToUnicode(string sData, bool bUtf8)
        {
            // The UTF-8 flag is checked first, then a user-set encoding, and MARC-8 is the
            // fallback.
            if (bUtf8)
            {
                return DecodeUtf8(sData);
            }
            if (UserDefined_Encoding != null)
            {
                return UserDefined_Encoding.GetString(Encoding.Latin1.GetBytes(sData));
            }
            return Marc8ToUnicode(sData);
        }

        internal static string SetLeaderCharset(string sLeader, bool bUtf8)
        {
            string strLeader = sLeader.PadRight(24);
            // Sets leader position 9 to 'a' for UTF-8 or to a space otherwise, after padding the
            // leader to 24.
            return strLeader.Substring(0, 9) + (bUtf8 ? "a" : " ") + strLeader.Substring(10);
        }

        internal List<string> ConvertRecord(List<string> objRecord, bool bToUtf8)
        {
            bool boolUtf8 = objRecord[0][9] == 'a';
            // When the record is already in the requested set, the same list object is returned,
            // not a new one.
            if (boolUtf8 == bToUtf8)
            {
                return objRecord;
            }
            List<string> objNew = new List<string>();
            objNew.Add(SetLeaderCharset(objRecord[0], bToUtf8));
            for (int i = 1; i < objRecord.Count; i++)
            {
                // Tags are ASCII digits, which UTF-8 and MARC-8 conversion leave unchanged.
                string strText = ToUnicode(objRecord[i], boolUtf8);
                objNew.Add(bToUtf8 ? EncodeUtf8(strText) : UnicodeToMarc8(strText));
            }
            return objNew;
        }

        public string ConvertCustomEncoding(ref string sFile, int intTo)
        {
            // The source is read as UTF-8; intTo is 1 for UTF-8, otherwise a code page number.
            return ConvertCustomEncodingEx(ref sFile, 1, intTo);
        }

        public string ConvertCustomEncodingEx(ref string sFile, int intFrom, int intTo)
        {
            // The value 1 stands for UTF-8 without a byte-order mark; any other value is passed to
            // Encoding.GetEncoding as a code page.
            Encoding objFrom = intFrom == 1 ? new UTF8Encoding(false) : Encoding.GetEncoding(intFrom);
            Encoding objTo = intTo == 1 ? new UTF8Encoding(false) : Encoding.GetEncoding(intTo);
            string[] strLines = File.ReadAllText(sFile, objFrom).Split('\n');
            for (int i = 0; i < strLines.Length; i++)
            {
                // On each =LDR line, position 15 is leader position 9 (6 prefix characters + 9);
                // it is set to 'a' for UTF-8 output, otherwise to a backslash, which stands for a
                // blank.
                if (strLines[i].StartsWith("=LDR") && strLines[i].Length > 15)
                {
                    strLines[i] = strLines[i].Substring(0, 15) + (intTo == 1 ? "a" : "\\") + strLines[i].Substring(16);
                }
            }
            // The converted text goes to a new temp file whose path is returned; the file at sFile
            // is not changed.
            string strTemp = Path.GetTempFileName();
            File.WriteAllText(strTemp, string.Join("\n", strLines), objTo);
            return strTemp;
        }

        #endregion

        #region MARC and mnemonic

        public int ReadMarc(ref string sSource, ref string sDest, out int errorcode, int mode = 1)
        {
            try
            {
                List<string> objNotes = new List<string>();
                // Passing objNotes makes LoadRecords keep null placeholders for malformed records
                // when PanicDump is on; each one is replaced by its note in the output.
                List<List<string>> objRecords = LoadRecords(sSource, true, out errorcode, objNotes);
                if (objRecords == null)
                {
                    return -1;
                }
                StringBuilder sb = new StringBuilder();
                int intCount = 0, intNote = 0;
                foreach (List<string> objRecord in objRecords)
                {
                    if (objRecord == null)
                    {
                        // Notes are used in the same order the nulls appear, which is the order
                        // LoadRecords added them.
                        sb.Append(objNotes[intNote++] + Environment.NewLine + Environment.NewLine);
                        continue;
                    }
                    List<string> objOut = objRecord;
                    // Modes 4 and 5 convert to UTF-8 and MARC-8; mode 2 writes no {name} escapes.
                    if (mode == 4 || mode == 5)
                    {
                        objOut = ConvertRecord(objRecord, mode == 4);
                    }
                    sb.Append(ToMnemonic(objOut, mode != 2));
                    intCount++;
                }
                WriteFile(sDest, sb.ToString());
                // The count leaves out malformed records that were written as notes.
                return intCount;
            }
            catch (Exception e)
            {
                COMOutput = e.Message;
                errorcode = 9;
                return -1;
            }
        }

        public int ReadMnemonic(ref string sSource, ref string sDest, out int errorcode, int mode = 1)
        {
            errorcode = 0;
            try
            {
                StringBuilder sb = new StringBuilder();
                List<List<string>> objRecords = ParseMnemonic(ReadFile(sSource));
                foreach (List<string> objRecord in objRecords)
                {
                    List<string> objOut = objRecord;
                    // Modes 2 and 3 convert to UTF-8 and MARC-8 before building; BuildMarc works
                    // out all lengths and the directory, so mnemonic lines need no counts.
                    if (mode == 2 || mode == 3)
                    {
                        objOut = ConvertRecord(objRecord, mode == 2);
                    }
                    sb.Append(BuildMarc(objOut));
                }
                WriteFile(sDest, sb.ToString());
                return objRecords.Count;
            }
            catch (Exception e)
            {
                COMOutput = e.Message;
                errorcode = 9;
                return -1;
            }
        }

        public int BatchProcess(ref string sDirectory, ref string sExtensions, BATCH_FUNCTIONS lFunction, out int errorcode, bool bUnused, string sUnused)
        {
            return RunBatch(sDirectory, sExtensions, lFunction, null, out errorcode);
        }

        public int BatchProcess(ref string sDirectory, ref string sExtensions, ref string sXSLT, BATCH_FUNCTIONS lFunction, out int errorcode, bool bUnused, string sUnused)
        {
            return RunBatch(sDirectory, sExtensions, lFunction, sXSLT, out errorcode);
        }

        //sXSLT null: break, make or MARC to MARCXML; else MARCXML (through sXSLT when given) to MARC
        private int RunBatch(string sDirectory, string sExtensions, BATCH_FUNCTIONS lFunction, string sXSLT, out int errorcode)
        {
            errorcode = 0;
            if (!Directory.Exists(sDirectory))
            {
                errorcode = 1;
                return 0;
            }
            string strOut = Path.Combine(sDirectory, "processed_files") + Path.DirectorySeparatorChar.ToString();
            Directory.CreateDirectory(strOut);
            int intFiles = 0;
            foreach (string strFile in Directory.GetFiles(sDirectory))
            {
                // An empty extension list matches every file; otherwise the ';'-separated entries
                // are matched as case-insensitive suffixes. Subfolders are not searched.
                bool boolMatch = sExtensions.Trim().Length == 0;
                foreach (string strExtension in sExtensions.Split(';'))
                {
                    if (strExtension.Trim().Length > 0 && strFile.ToLower().EndsWith(strExtension.Trim().ToLower()))
                    {
                        boolMatch = true;
                    }
                }
                if (!boolMatch)
                {
                    continue;
                }
                string strSource = strFile;
                // Outputs go into processed_files under the source's name with a new extension,
                // replacing the files from any earlier run.
                string strDest = strOut + Path.GetFileNameWithoutExtension(strFile);
                int intError = 0;
                // Any non-null stylesheet path selects MARCXML to MARC, whatever lFunction is.
                if (sXSLT != null)
                {
                    strDest += ".mrc";
                    ReadMARCXMLtoMARC(ref strSource, ref strDest, ref sXSLT, false, out intError, 1);
                }
                else if (lFunction == BATCH_FUNCTIONS.BFUNC_BREAK)
                {
                    strDest += ".mrk";
                    ReadMarc(ref strSource, ref strDest, out intError);
                }
                else if (lFunction == BATCH_FUNCTIONS.BFUNC_MAKE)
                {
                    strDest += ".mrc";
                    ReadMnemonic(ref strSource, ref strDest, out intError);
                }
                else
                {
                    strDest += ".xml";
                    ReadMARCXML(ref strSource, ref strDest, false, out intError);
                }
                // Only files converted without error are counted; errorcode keeps the code of the
                // last file that failed.
                if (intError == 0)
                {
                    intFiles++;
                }
                else
                {
                    errorcode = intError;
                }
            }
            return intFiles;
        }

        public int Split_MARCFile(ref string sSource, ref string sDest, int intRecords)
        {
            // An empty file at the destination path is deleted so that a folder can be created
            // there.
            if (File.Exists(sDest) && new FileInfo(sDest).Length == 0)
            {
                File.Delete(sDest);
            }
            Directory.CreateDirectory(sDest);
            List<string> objRecords = SplitMarc(sSource);
            int intFile = 0;
            // Records go in chunks of intRecords to numbered files; 25 records with intRecords 10
            // give three files (10, 10 and 5) and a return value of 2, the index of the last file.
            for (int i = 0; i < objRecords.Count; i += intRecords)
            {
                string strFile = Path.Combine(sDest, "msplit" + intFile.ToString("00000000") + ".mrc");
                WriteFile(strFile, string.Concat(objRecords.GetRange(i, Math.Min(intRecords, objRecords.Count - i))));
                intFile++;
            }
            return intFile - 1;
        }

        public int Join_MARCFile(ref string sSources, ref string sDest)
        {
            int intFiles = 0;
            StringBuilder sb = new StringBuilder();
            // Sources are '|'-separated paths, the form ProcessDirectory returns, and the files
            // are joined byte for byte.
            foreach (string strFile in sSources.Split('|'))
            {
                if (strFile.Trim().Length > 0)
                {
                    sb.Append(ReadFile(strFile.Trim()));
                    intFiles++;
                }
            }
            WriteFile(sDest, sb.ToString());
            return intFiles;
        }

        public int Delimited_Output(ref string sSource, ref string sDest, ref string sFields, bool bMarc, ref string[] sSettings, bool bUnused)
        {
            int intError = 0;
            List<List<string>> objRecords = LoadRecords(sSource, bMarc, out intError, null);
            if (objRecords == null)
            {
                return -1;
            }
            // sSettings[0] is the column separator, [1] is 'True' to trim ending punctuation, and
            // [2] separates repeated values, with ';' when it is null.
            string strRepeat = sSettings[2] == null ? ";" : sSettings[2];
            string[] strFields = sFields.Split(',');
            StringBuilder sb = new StringBuilder();
            foreach (List<string> objRecord in objRecords)
            {
                // Records are converted to UTF-8 first, so every value can be decoded the same
                // way.
                List<string> objUnicode = ConvertRecord(objRecord, true);
                string strLine = "";
                for (int i = 0; i < strFields.Length; i++)
                {
                    string strColumn = "";
                    foreach (string strValue in GetValues(objUnicode, strFields[i].Trim()))
                    {
                        string strText = DecodeUtf8(strValue);
                        if (sSettings[1] == "True")
                        {
                            strText = TrimPunctuation(strText);
                        }
                        // Repeated values share one column; two 650$a values 'Cats' and 'Dogs'
                        // give 'Cats;Dogs'.
                        strColumn += (strColumn.Length > 0 ? strRepeat : "") + strText;
                    }
                    strLine += (i > 0 ? sSettings[0] : "") + strColumn;
                }
                // A record with none of the fields still gives a line of separators, so rows stay
                // aligned with records.
                sb.Append(strLine + Environment.NewLine);
            }
            File.WriteAllText(sDest, sb.ToString(), new UTF8Encoding(false));
            return objRecords.Count;
        }

        #endregion

        #region MARCXML, XSLT and JSON

        //the record as UTF-8 and its fields as tag, indicators and subfields (code + text)
        private List<string[]> FieldParts(List<string> objRecord, out string sLeader)
        {
            // Control fields (00x) give {tag, text}; data fields give {tag, ind1, ind2,
            // subfields...}, which has at least three elements, so the writers tell the two apart
            // by length.
            List<string> objUnicode = ConvertRecord(objRecord, true);
            sLeader = objUnicode[0];
            List<string[]> objFields = new List<string[]>();
            for (int i = 1; i < objUnicode.Count; i++)
            {
                string strText = DecodeUtf8(objUnicode[i].Substring(3));
                if (objUnicode[i].StartsWith("00"))
                {
                    objFields.Add(new string[] { objUnicode[i].Substring(0, 3), strText });
                    continue;
                }
                // Padding makes two indicators exist even for empty data.
                strText = strText.PadRight(2);
                List<string> objParts = new List<string>();
                objParts.Add(objUnicode[i].Substring(0, 3));
                objParts.Add(strText.Substring(0, 1));
                objParts.Add(strText.Substring(1, 1));
                foreach (string strSubfield in strText.Substring(2).Split('\x1F'))
                {
                    if (strSubfield.Length > 0)
                    {
                        objParts.Add(strSubfield);
                    }
                }
                objFields.Add(objParts.ToArray());
            }
            return objFields;
        }

        //the field (tag + UTF-8 data) from its tag, indicators and subfields (code + text)
        private static string FieldFromParts(string sTag, string sInd1, string sInd2, List<string> objSubfields)
        {
            // A missing or empty indicator becomes a space, and only the first character of each
            // is used.
            string strData = (sInd1 + " ").Substring(0, 1) + (sInd2 + " ").Substring(0, 1);
            foreach (string strSubfield in objSubfields)
            {
                strData += "\x1F" + strSubfield;
            }
            // The data is stored as UTF-8 bytes, so the leader of the record must mark UTF-8.
            return sTag + EncodeUtf8(strData);
        }

        private static int CountRecords(XmlDocument doc)
        {
            // Counts elements named record in any namespace.
            return doc.SelectNodes("//*[local-name()='record']").Count;
        }

        //the path of sSource after the stylesheet, or sSource when there is none
        private string ApplyXSLT(string sSource, string sXSLT, out int errorcode)
        {
            errorcode = 0;
            if (string.IsNullOrEmpty(sXSLT))
            {
                return sSource;
            }
            string strTemp = Path.GetTempFileName();
            // The stylesheet's output goes to a new temp file; failure comes back through
            // errorcode, which callers check.
            ReadXMLtoXML(ref sSource, ref strTemp, ref sXSLT, out errorcode, null);
            return strTemp;
        }

        public int ReadMARCXML(ref string sSource, ref string sDest, bool bUnused, out int errorcode)
        {
            try
            {
                // A malformed record makes this return -1, unless PanicDump is set, in which case
                // the record is skipped.
                List<List<string>> objRecords = LoadRecords(sSource, true, out errorcode, null);
                if (objRecords == null)
                {
                    return -1;
                }
                XmlWriterSettings objSettings = new XmlWriterSettings();
                objSettings.Indent = true;
                objSettings.Encoding = new UTF8Encoding(false);
                // Every element uses the MARC21 slim namespace, and field data is written as
                // decoded Unicode text.
                using (XmlWriter objWriter = XmlWriter.Create(sDest, objSettings))
                {
                    objWriter.WriteStartElement("collection", MARCXML_NS);
                    foreach (List<string> objRecord in objRecords)
                    {
                        string strLeader = "";
                        List<string[]> objFields = FieldParts(objRecord, out strLeader);
                        objWriter.WriteStartElement("record", MARCXML_NS);
                        objWriter.WriteElementString("leader", MARCXML_NS, strLeader);
                        foreach (string[] strParts in objFields)
                        {
                            // Two parts mean a control field.
                            objWriter.WriteStartElement(strParts.Length == 2 ? "controlfield" : "datafield", MARCXML_NS);
                            objWriter.WriteAttributeString("tag", strParts[0]);
                            if (strParts.Length == 2)
                            {
                                objWriter.WriteString(strParts[1]);
                            }
                            else
                            {
                                objWriter.WriteAttributeString("ind1", strParts[1]);
                                objWriter.WriteAttributeString("ind2", strParts[2]);
                                for (int i = 3; i < strParts.Length; i++)
                                {
                                    objWriter.WriteStartElement("subfield", MARCXML_NS);
                                    objWriter.WriteAttributeString("code", strParts[i].Substring(0, 1));
                                    objWriter.WriteString(strParts[i].Substring(1));
                                    objWriter.WriteEndElement();
                                }
                            }
                            objWriter.WriteEndElement();
                        }
                        objWriter.WriteEndElement();
                    }
                    objWriter.WriteEndElement();
                }
                return objRecords.Count;
            }
            catch (Exception e)
            {
                COMOutput = e.Message;
                errorcode = 9;
                return -1;
            }
        }

        public int ReadMARCXMLtoMARC(ref string sSource, ref string sDest, ref string sXSLT, bool bUnused, out int errorcode, int mode)
        {
            try
            {
                // An optional stylesheet first turns the input into MARCXML; without one the
                // source is read directly.
                string strXML = ApplyXSLT(sSource, sXSLT, out errorcode);
                if (errorcode != 0)
                {
                    return -1;
                }
                XmlDocument doc = new XmlDocument();
                doc.Load(strXML);
                StringBuilder sb = new StringBuilder();
                // Records, leaders, fields and subfields are matched by local name, so MARCXML
                // with or without a namespace loads.
                XmlNodeList objRecords = doc.SelectNodes("//*[local-name()='record']");
                foreach (XmlNode objNode in objRecords)
                {
                    List<string> objRecord = new List<string>();
                    XmlNode objLeader = objNode.SelectSingleNode("*[local-name()='leader']");
                    // The leader is marked UTF-8 because XML text is stored as UTF-8 bytes; a
                    // missing leader becomes 24 spaces with 'a' at position 9.
                    objRecord.Add(SetLeaderCharset(objLeader == null ? "" : objLeader.InnerText, true));
                    foreach (XmlElement objField in objNode.SelectNodes("*[local-name()='controlfield' or local-name()='datafield']"))
                    {
                        if (objField.LocalName == "controlfield")
                        {
                            objRecord.Add(objField.GetAttribute("tag") + EncodeUtf8(objField.InnerText));
                            continue;
                        }
                        List<string> objSubfields = new List<string>();
                        foreach (XmlElement objSubfield in objField.SelectNodes("*[local-name()='subfield']"))
                        {
                            objSubfields.Add(objSubfield.GetAttribute("code") + objSubfield.InnerText);
                        }
                        objRecord.Add(FieldFromParts(objField.GetAttribute("tag"), objField.GetAttribute("ind1"), objField.GetAttribute("ind2"), objSubfields));
                    }
                    // Mode 3 converts to MARC-8 before building; otherwise the output stays UTF-8.
                    sb.Append(BuildMarc(mode == 3 ? ConvertRecord(objRecord, false) : objRecord));
                }
                WriteFile(sDest, sb.ToString());
                return objRecords.Count;
            }
            catch (Exception e)
            {
                COMOutput = e.Message;
                errorcode = 9;
                return -1;
            }
        }

        public int ReadXMLtoXML(ref string sSource, ref string sDest, ref string sXSLT, out int errorcode, Hashtable objParameters)
        {
            return ReadXMLtoXML(ref sSource, ref sDest, ref sXSLT, false, out errorcode, objParameters);
        }

        public int ReadXMLtoXML(ref string sSource, ref string sDest, ref string sXSLT, bool bUnused, out int errorcode, Hashtable objParameters)
        {
            errorcode = 0;
            try
            {
                XslCompiledTransform objTransform = new XslCompiledTransform();
                objTransform.Load(sXSLT);
                XsltArgumentList objArguments = new XsltArgumentList();
                if (objParameters != null)
                {
                    foreach (DictionaryEntry objEntry in objParameters)
                    {
                        // Every parameter is passed with an empty namespace.
                        objArguments.AddParam(objEntry.Key.ToString(), "", objEntry.Value);
                    }
                }
                XmlDocument doc = new XmlDocument();
                doc.Load(sSource);
                using (FileStream objOut = new FileStream(sDest, FileMode.Create))
                {
                    objTransform.Transform(doc, objArguments, objOut);
                }
                // Returns the number of record elements in the input, not in the output.
                return CountRecords(doc);
            }
            catch (Exception e)
            {
                XSLTError = e.Message;
                errorcode = 9;
                return -1;
            }
        }

        public int ReadMARCtoXML(ref string sSource, ref string sDest, ref string sXSLT, bool bUnused, out int errorcode)
        {
            if (string.IsNullOrEmpty(sXSLT))
            {
                return ReadMARCXML(ref sSource, ref sDest, bUnused, out errorcode);
            }
            // Two steps through a temp file: MARC to MARCXML, then the stylesheet.
            string strTemp = Path.GetTempFileName();
            if (ReadMARCXML(ref sSource, ref strTemp, bUnused, out errorcode) < 0)
            {
                return -1;
            }
            return ReadXMLtoXML(ref strTemp, ref sDest, ref sXSLT, out errorcode, null);
        }

        public int ReadXMLtoMARC(ref string sSource, ref string sDest, ref string sXSLT, ref string sMXSLT, bool bUnused, out int errorcode, int mode)
        {
            // sXSLT turns any XML into MARCXML, and then sMXSLT, if given, is applied inside
            // ReadMARCXMLtoMARC.
            string strXML = ApplyXSLT(sSource, sXSLT, out errorcode);
            if (errorcode != 0)
            {
                return -1;
            }
            return ReadMARCXMLtoMARC(ref strXML, ref sDest, ref sMXSLT, bUnused, out errorcode, mode);
        }

        public int ReadMARCtoJSON(ref string sSource, ref string sDest, out int errorcode)
        {
            try
            {
                List<List<string>> objRecords = LoadRecords(sSource, true, out errorcode, null);
                if (objRecords == null)
                {
                    return -1;
                }
                JArray objJSON = new JArray();
                foreach (List<string> objRecord in objRecords)
                {
                    string strLeader = "";
                    JArray objFields = new JArray();
                    foreach (string[] strParts in FieldParts(objRecord, out strLeader))
                    {
                        if (strParts.Length == 2)
                        {
                            // Each record becomes {leader, fields:[{tag: text} or {tag: {ind1,
                            // ind2, subfields:[{code: text}]}}]}; fields is an array, so field
                            // order is kept.
                            objFields.Add(new JObject(new JProperty(strParts[0], strParts[1])));
                            continue;
                        }
                        JArray objSubfields = new JArray();
                        for (int i = 3; i < strParts.Length; i++)
                        {
                            objSubfields.Add(new JObject(new JProperty(strParts[i].Substring(0, 1), strParts[i].Substring(1))));
                        }
                        objFields.Add(new JObject(new JProperty(strParts[0], new JObject(new JProperty("ind1", strParts[1]), new JProperty("ind2", strParts[2]), new JProperty("subfields", objSubfields)))));
                    }
                    objJSON.Add(new JObject(new JProperty("leader", strLeader), new JProperty("fields", objFields)));
                }
                File.WriteAllText(sDest, objJSON.ToString(Newtonsoft.Json.Formatting.Indented), new UTF8Encoding(false));
                return objRecords.Count;
            }
            catch (Exception e)
            {
                COMOutput = e.Message;
                errorcode = 9;
                return -1;
            }
        }

        public int ReadJSONtoMARC(ref string sSource, ref string sDest, out int errorcode)
        {
            errorcode = 0;
            try
            {
                JArray objJSON = JArray.Parse(File.ReadAllText(sSource, Encoding.UTF8));
                StringBuilder sb = new StringBuilder();
                foreach (JObject objJRecord in objJSON)
                {
                    List<string> objRecord = new List<string>();
                    objRecord.Add(SetLeaderCharset((string)objJRecord["leader"], true));
                    foreach (JObject objJField in objJRecord["fields"])
                    {
                        foreach (JProperty objProperty in objJField.Properties())
                        {
                            // A string value is a control field; any other value is read as the
                            // object form with ind1, ind2 and subfields.
                            if (objProperty.Value.Type == JTokenType.String)
                            {
                                objRecord.Add(objProperty.Name + EncodeUtf8((string)objProperty.Value));
                                continue;
                            }
                            List<string> objSubfields = new List<string>();
                            foreach (JObject objJSubfield in objProperty.Value["subfields"])
                            {
                                foreach (JProperty objCode in objJSubfield.Properties())
                                {
                                    objSubfields.Add(objCode.Name + (string)objCode.Value);
                                }
                            }
                            objRecord.Add(FieldFromParts(objProperty.Name, (string)objProperty.Value["ind1"], (string)objProperty.Value["ind2"], objSubfields));
                        }
                    }
                    sb.Append(BuildMarc(objRecord));
                }
                WriteFile(sDest, sb.ToString());
                return objJSON.Count;
            }
            catch (Exception e)
            {
                COMOutput = e.Message;
                errorcode = 9;
                return -1;
            }
        }

        public int ReadXMLtoJSON(ref string sSource, ref string sDest, out int errorcode)
        {
            errorcode = 0;
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(sSource);
                // A general XML to JSON conversion by Json.NET, not the record shape
                // ReadMARCtoJSON writes; the count is of record elements in any namespace.
                File.WriteAllText(sDest, JsonConvert.SerializeXmlNode(doc, Newtonsoft.Json.Formatting.Indented), new UTF8Encoding(false));
                return CountRecords(doc);
            }
            catch (Exception e)
            {
                COMOutput = e.Message;
                errorcode = 9;
                return -1;
            }
        }

        #endregion
    }
}
