/*
 * Checks MARC and mnemonic files and writes its findings to a temporary report file. CheckFile
 * sorts binary records into well-formed and malformed using mengine60's structural parse;
 * ValidateMnemonic checks the line shape of mnemonic text; Validate_Tags checks loaded records
 * against a rules file of tags, indicators and subfield codes; Quick_Dup_Test looks for two
 * records sharing a control value. The first three return the path from WriteReport, and the first
 * two can also write clean and error copies next to the source.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace marcvalidator
{
    public class Validator
    {
        /// <summary>
        /// Comma-separated specs in GetValues syntax: a bare tag takes the whole field, while TAG$x
        /// takes each subfield x.
        /// </summary>
        public string CONTROL_FIELDS = "001,020$a,022$a,035$a";

        private static string WriteReport(StringBuilder sbReport, int intRecords)
        {
            // An empty report still produces a file, holding one line that gives the record count,
            // so callers can always open the returned path.
            if (sbReport.Length == 0)
            {
                sbReport.Append("No errors were found in " + intRecords.ToString() + " records." + Environment.NewLine);
            }
            string strReport = Path.GetTempFileName();
            // Each call creates a new temp file, and this method does not delete it.
            File.WriteAllText(strReport, sbReport.ToString(), Encoding.GetEncoding(1252));
            return strReport;
        }

        //structure of a MARC file: {report} or, when cleaning, {report, error records, clean records}
        public string[] CheckFile(string sFile, bool bClean)
        {
            StringBuilder sbReport = new StringBuilder();
            StringBuilder sbClean = new StringBuilder();
            StringBuilder sbErrors = new StringBuilder();
            // Records are split on the 0x1D terminator, which stays attached to each record, so
            // appending them unchanged builds valid files.
            List<string> objRecords = mengine60.mengine60.SplitMarc(sFile);
            for (int i = 0; i < objRecords.Count; i++)
            {
                int intError = 0;
                // ParseMarc returns null on a structural fault and sets intError to 1-4, which
                // MalformedNote turns into text; records are numbered from 1 in the report.
                if (mengine60.mengine60.ParseMarc(objRecords[i], out intError) == null)
                {
                    sbReport.Append(mengine60.mengine60.MalformedNote(i + 1, intError) + Environment.NewLine);
                    sbErrors.Append(objRecords[i]);
                }
                else
                {
                    sbClean.Append(objRecords[i]);
                }
            }
            string strReport = WriteReport(sbReport, objRecords.Count);
            // Without cleaning only the report path is returned. With cleaning the array holds the
            // report, the error file and the clean file, and both files are written even when
            // empty.
            if (!bClean)
            {
                return new string[] { strReport };
            }
            mengine60.mengine60.WriteFile(sFile + "_errors_rev.mrc", sbErrors.ToString());
            mengine60.mengine60.WriteFile(sFile + "_clean_rev.mrc", sbClean.ToString());
            return new string[] { strReport, sFile + "_errors_rev.mrc", sFile + "_clean_rev.mrc" };
        }

        //structure of a mnemonic file, record by record (blocks separated by a blank line)
        public string ValidateMnemonic(string sFile, bool bClean)
        {
            StringBuilder sbReport = new StringBuilder();
            StringBuilder sbClean = new StringBuilder();
            StringBuilder sbErrors = new StringBuilder();
            // CRLF is changed to LF first so that splitting on a blank line works for both line
            // endings; whitespace-only blocks are skipped below and not counted.
            string[] strBlocks = mengine60.mengine60.ReadFile(sFile).Replace("\r\n", "\n").Split(new string[] { "\n\n" }, StringSplitOptions.RemoveEmptyEntries);
            int intRecord = 0;
            foreach (string strBlock in strBlocks)
            {
                if (strBlock.Trim().Length == 0)
                {
                    continue;
                }
                intRecord++;
                string strProblems = "";
                string[] strLines = strBlock.Trim('\n').Split('\n');
                // A leader line is '=LDR  ' followed by 24 characters, so 6 + 24 = 30.
                if (!strLines[0].StartsWith("=LDR  ") || strLines[0].Length != 30)
                {
                    strProblems += "Record #" + intRecord.ToString() + ": the leader is missing or is not 24 characters" + Environment.NewLine;
                }
                foreach (string strLine in strLines)
                {
                    string strTag = strLine.Length > 3 ? strLine.Substring(1, 3) : "";
                    // A field line needs '=', a three-character tag, two spaces and at least one
                    // character of data, which makes 7 characters at minimum.
                    if (strLine.Length < 7 || strLine[0] != '=' || strLine.Substring(4, 2) != "  ")
                    {
                        strProblems += "Record #" + intRecord.ToString() + ": line is not a field (=TAG  data): " + strLine + Environment.NewLine;
                    }
                    else if (strTag != "LDR" && !strTag.StartsWith("00") && (strLine.Length < 10 || strLine[8] != '$' || strLine.Substring(6, 2).IndexOf('$') > -1))
                    {
                        // A data field (not LDR, not 00x) reaches this when positions 6-7 hold a
                        // '$' or position 8 is not the '$' that opens its first subfield; '=245
                        // 10$aTitle' passes, while '=245  $aTitle' does not.
                        strProblems += "Record #" + intRecord.ToString() + ": field " + strTag + " lacks its indicators or first subfield: " + strLine + Environment.NewLine;
                    }
                }
                // The block's problems go to the report, and the whole block goes to the error
                // copy when it has any problem, otherwise to the clean copy; blocks are joined
                // again with one blank line between them.
                sbReport.Append(strProblems);
                (strProblems.Length > 0 ? sbErrors : sbClean).Append(strBlock.Trim('\n') + "\n\n");
            }
            if (bClean)
            {
                mengine60.mengine60.WriteFile(sFile + "_clean_rev.mrk", sbClean.ToString());
                mengine60.mengine60.WriteFile(sFile + "_errors_rev.mrk", sbErrors.ToString());
            }
            // The count in the no-errors message is the number of non-blank blocks.
            return WriteReport(sbReport, intRecord);
        }

        //records against a rules file: blocks of TAG<TAB>NR|R, ind1/ind2<TAB>allowed values (b = blank), code<TAB>NR|R
        public string Validate_Tags(string sRules, string sSource, bool bMarc, ref int intCount)
        {
            // A rules block starts with a 'TAG<TAB>NR|R' line, followed by 'ind1'/'ind2' lines and
            // subfield-code lines, and a blank line closes it. Each tag's rules go into a
            // Hashtable with the keys 'repeat', 'ind1', 'ind2' and '$'+code.
            Hashtable objRules = new Hashtable();
            Hashtable objTag = null;
            foreach (string strLine in File.ReadAllLines(sRules))
            {
                // Two tabs are appended so that strParts[1] exists even on a line with no tab.
                string[] strParts = (strLine + "\t\t").Split('\t');
                if (strLine.Trim().Length == 0)
                {
                    objTag = null;
                }
                else if (objTag == null)
                {
                    objTag = new Hashtable();
                    objTag["repeat"] = strParts[1].Trim();
                    objRules[strParts[0].Trim()] = objTag;
                }
                else if (strParts[0] == "ind1" || strParts[0] == "ind2")
                {
                    // In indicator rules 'b' stands for blank, so 'b01' allows ' ', '0' and '1';
                    // the value is not trimmed, so a literal space in it still counts.
                    objTag[strParts[0]] = strParts[1].Replace('b', ' ');
                }
                else
                {
                    objTag["$" + strParts[0].Trim()] = strParts[1].Trim();
                }
            }

            int intError = 0;
            // If the source fails to load (null), the loop is skipped and a single error line is
            // reported instead.
            List<List<string>> objRecords = new mengine60.mengine60().LoadRecords(sSource, bMarc, out intError, null);
            StringBuilder sbReport = new StringBuilder();
            // intCount is reset here and ends as the total number of problems over all records.
            intCount = 0;
            for (int i = 0; objRecords != null && i < objRecords.Count; i++)
            {
                List<string> objProblems = new List<string>();
                Hashtable objSeen = new Hashtable();
                for (int f = 1; f < objRecords[i].Count; f++)
                {
                    string strTag = objRecords[i][f].Substring(0, 3);
                    // PadRight(2) makes sure two indicator positions exist even for very short
                    // fields.
                    string strData = objRecords[i][f].Substring(3).PadRight(2);
                    objTag = (Hashtable)objRules[strTag];
                    if (objTag == null)
                    {
                        objProblems.Add(strTag + ": tag is not defined");
                        continue;
                    }
                    // objSeen is new for each record, so a repeat is reported on the second and
                    // each later occurrence of an NR tag within one record.
                    if (objSeen.ContainsKey(strTag) && (string)objTag["repeat"] == "NR")
                    {
                        objProblems.Add(strTag + ": field is not repeatable (NR) but is repeated");
                    }
                    objSeen[strTag] = true;
                    // Control fields (00x) are checked only for being defined and for repetition,
                    // not for indicators or subfields.
                    if (strTag.StartsWith("00"))
                    {
                        continue;
                    }
                    for (int j = 0; j < 2; j++)
                    {
                        string strAllowed = (string)objTag["ind" + (j + 1).ToString()];
                        // A tag with no rule for an indicator allows any value; a blank that fails
                        // is shown as 'b', as in the rules file.
                        if (strAllowed != null && strAllowed.IndexOf(strData[j]) == -1)
                        {
                            objProblems.Add(strTag + ": indicator " + (j + 1).ToString() + " value '" + strData[j].ToString().Replace(' ', 'b') + "' is not allowed");
                        }
                    }
                    Hashtable objCodes = new Hashtable();
                    // Subfields are split on 0x1F after the two indicators; the empty piece before
                    // the first 0x1F is skipped.
                    foreach (string strSubfield in strData.Substring(2).Split('\x1F'))
                    {
                        if (strSubfield.Length == 0)
                        {
                            continue;
                        }
                        string strCode = strSubfield.Substring(0, 1);
                        // Codes are looked up as '$'+code, the same form the rule lines were
                        // stored in; objCodes is new for each field.
                        if (!objTag.ContainsKey("$" + strCode))
                        {
                            objProblems.Add(strTag + ": subfield $" + strCode + " is not defined");
                        }
                        else if (objCodes.ContainsKey(strCode) && (string)objTag["$" + strCode] == "NR")
                        {
                            objProblems.Add(strTag + ": subfield $" + strCode + " is not repeatable (NR) but is repeated");
                        }
                        objCodes[strCode] = true;
                    }
                }
                foreach (string strProblem in objProblems)
                {
                    sbReport.Append("Record #" + (i + 1).ToString() + ": " + strProblem + Environment.NewLine);
                }
                intCount += objProblems.Count;
            }
            // The error number from LoadRecords selects the failing part's name from ERRORS, and
            // the report then states 0 records.
            if (objRecords == null)
            {
                sbReport.Append(mengine60.mengine60.ERRORS[intError] + " is invalid. Error Number: " + intError.ToString() + Environment.NewLine);
            }
            return WriteReport(sbReport, objRecords == null ? 0 : objRecords.Count);
        }

        //true when two records share a value of one of the CONTROL_FIELDS
        public bool Quick_Dup_Test(string sSource, bool bMarc)
        {
            int intError = 0;
            List<List<string>> objRecords = new mengine60.mengine60().LoadRecords(sSource, bMarc, out intError, null);
            Hashtable objSeen = new Hashtable();
            // objSeen maps each 'spec:value' key to the index of the last record that held it, so
            // the same value twice in one record is not a match, but the same key in a different
            // record returns true at once.
            for (int i = 0; objRecords != null && i < objRecords.Count; i++)
            {
                foreach (string strField in CONTROL_FIELDS.Split(','))
                {
                    foreach (string strValue in mengine60.mengine60.GetValues(objRecords[i], strField))
                    {
                        // The spec is part of the key, so the same text in 020$a and 022$a does
                        // not match; values are trimmed first.
                        string strKey = strField + ":" + strValue.Trim();
                        if (objSeen.ContainsKey(strKey) && (int)objSeen[strKey] != i)
                        {
                            return true;
                        }
                        objSeen[strKey] = i;
                    }
                }
            }
            // A source that fails to load (null) also gives false.
            return false;
        }
    }
}
