/*
 * Applies a tab-separated list of edits to every record of a MARC or mnemonic file and writes the
 * edited records out. RunTask reads the task lines once, loads all records through mengine60, then
 * runs every task line in order over each record, so a later edit sees the result of an earlier
 * one. The output format follows the destination's extension.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace cmarcedit
{
    public class TaskClass
    {
        //task file: one edit a line, tab-separated: REPLACE find replacement, ADDFIELD =TAG  data, DELETEFIELD TAG
        public static void RunTask(string sSource, string sDest, string sTaskFile, bool bUnused, object objUnused, bool bUnused2)
        {
            // Lines are split on LF only; each line's trailing CR is dropped below, so task files
            // with CRLF endings work too.
            string[] strTasks = mengine60.mengine60.ReadFile(sTaskFile).Split('\n');
            mengine60.mengine60 objEngine = new mengine60.mengine60();
            int intError = 0;
            // A source that does not begin with '=' is read as binary MARC, otherwise as mnemonic
            // text; a malformed MARC record makes LoadRecords return null and set the error code.
            List<List<string>> objRecords = objEngine.LoadRecords(sSource, !mengine60.mengine60.ReadFile(sSource).StartsWith("="), out intError, null);
            if (objRecords == null)
            {
                throw new Exception("The source file has a malformed record.  Error Number: " + intError.ToString());
            }
            StringBuilder sb = new StringBuilder();
            foreach (List<string> objRecord in objRecords)
            {
                // Leader position 9 set to 'a' marks UTF-8 data; any other value means high bytes
                // are handled as MARC-8 when going to and from mnemonic lines.
                bool boolUtf8 = objRecord[0][9] == 'a';
                foreach (string strTask in strTasks)
                {
                    string[] strParts = strTask.TrimEnd('\r').Split('\t');
                    if (strParts[0] == "REPLACE" && strParts.Length > 2)
                    {
                        for (int i = 1; i < objRecord.Count; i++)
                        {
                            // Each field is turned into its mnemonic line and the replacement is
                            // made only after the six-character '=TAG  ' prefix, so tags cannot
                            // change; the line is then parsed back. Index 0, the leader, is
                            // skipped.
                            string strLine = mengine60.mengine60.FieldToMnemonic(objRecord[i], !boolUtf8);
                            objRecord[i] = mengine60.mengine60.FieldFromMnemonic(strLine.Substring(0, 6) + strLine.Substring(6).Replace(strParts[1], strParts[2]), boolUtf8);
                        }
                    }
                    else if (strParts[0] == "ADDFIELD" && strParts.Length > 1)
                    {
                        // InsertField keeps tag order: the new field lands after the existing
                        // fields whose tags sort at or below its own.
                        mengine60.mengine60.InsertField(objRecord, mengine60.mengine60.FieldFromMnemonic(strParts[1], boolUtf8));
                    }
                    else if (strParts[0] == "DELETEFIELD" && strParts.Length > 1)
                    {
                        // Walking backwards means RemoveAt only shifts fields that were already
                        // checked; index 0, the leader, is never compared.
                        for (int i = objRecord.Count - 1; i > 0; i--)
                        {
                            if (objRecord[i].Substring(0, 3) == strParts[1].Trim())
                            {
                                objRecord.RemoveAt(i);
                            }
                        }
                    }
                }
                // A destination ending in .mrk, in any case, gets mnemonic text; any other
                // destination gets binary MARC with new lengths and a new directory.
                sb.Append(sDest.ToLower().EndsWith(".mrk") ? mengine60.mengine60.ToMnemonic(objRecord, true) : mengine60.mengine60.BuildMarc(objRecord));
            }
            mengine60.mengine60.WriteFile(sDest, sb.ToString());
            Console.WriteLine(objRecords.Count.ToString() + " records have been processed.");
        }
    }
}
