/*
 * Builds record-level reports and adds linked-data URIs to records parsed by mengine60.
 * GenerateFieldCountReport counts, for each tag, the records that have it and its total
 * occurrences, and writes that table as tab-separated text, XML or HTML. BuildLinks loads a
 * profile of collections, picks collection labels for each heading field from its tag, indicators
 * and the options, builds a query heading, asks the collection's service for a URI and appends it
 * as $0; it can also add a 758 work link with $1. LookUp uses the HttpClient that BuildLinks
 * creates.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Xml;

namespace melinked_data
{
    public class KnownValues
    {
        /// <summary>
        /// A value a caller can pass as the VIAFINDEX option; BuildLinks puts that option's value
        /// in place of {index} in a collection path.
        /// </summary>
        public const string VIAF_INDEX_LC_NACO = "lc";
    }
}

namespace meedit60
{
    public delegate void ProcessedRecord(object sender, EventArgs e);

    public class meedit60
    {
        public enum ReportType
        {
            TAB,
            XML,
            HTML
        }

        /// <summary>
        /// Raised once for each record in BuildLinks, before that record is processed, with empty
        /// event args.
        /// </summary>
        public event ProcessedRecord UpdateStatus;
        private HttpClient objClient = null;

        public meedit60(string sUnused)
        {
        }

        //per tag: the records that have it and its occurrences
        public void GenerateFieldCountReport(string sSource, string sDest, ReportType lType)
        {
            int intError = 0;
            // The source is always read as mnemonic text (bMarc false).
            List<List<string>> objRecords = new mengine60.mengine60().LoadRecords(sSource, false, out intError, null);
            // Ordinal sorting orders tags by character code, e.g. 001, 245, 650. Each value is
            // {records that contain the tag, total occurrences}.
            SortedDictionary<string, int[]> objCounts = new SortedDictionary<string, int[]>(StringComparer.Ordinal);
            foreach (List<string> objRecord in objRecords)
            {
                Hashtable objInRecord = new Hashtable();
                for (int i = 1; i < objRecord.Count; i++)
                {
                    string strTag = objRecord[i].Substring(0, 3);
                    if (!objCounts.ContainsKey(strTag))
                    {
                        objCounts[strTag] = new int[2];
                    }
                    objCounts[strTag][1]++;
                    // objInRecord is new for each record, so a tag that appears three times in one
                    // record adds 3 to occurrences but 1 to records.
                    if (!objInRecord.ContainsKey(strTag))
                    {
                        objCounts[strTag][0]++;
                        objInRecord[strTag] = true;
                    }
                }
            }

            // The tab layout is the default; XML and HTML replace both the row template and the
            // header.
            string strRow = "{0}\t{1}\t{2}";
            StringBuilder sb = new StringBuilder("Tag\tRecords\tOccurrences" + Environment.NewLine);
            if (lType == ReportType.XML)
            {
                strRow = "  <field tag=\"{0}\" records=\"{1}\" occurrences=\"{2}\" />";
                sb = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\"?>" + Environment.NewLine + "<fieldcount records=\"" + objRecords.Count.ToString() + "\">" + Environment.NewLine);
            }
            else if (lType == ReportType.HTML)
            {
                strRow = "<tr><td>{0}</td><td>{1}</td><td>{2}</td></tr>";
                sb = new StringBuilder("<html><body><table>" + Environment.NewLine + "<tr><th>Tag</th><th>Records</th><th>Occurrences</th></tr>" + Environment.NewLine);
            }
            foreach (KeyValuePair<string, int[]> objCount in objCounts)
            {
                sb.Append(string.Format(strRow, objCount.Key, objCount.Value[0], objCount.Value[1]) + Environment.NewLine);
            }
            sb.Append(lType == ReportType.XML ? "</fieldcount>" + Environment.NewLine : lType == ReportType.HTML ? "</table></body></html>" + Environment.NewLine : "");
            // Written as UTF-8 without a byte-order mark.
            File.WriteAllText(sDest, sb.ToString(), new UTF8Encoding(false));
        }

        //adds the URIs that the profile's label services give; writes the records (mnemonic) to sTarget
        public string BuildLinks(string sSource, string sTarget, Hashtable objOptions, bool bUnused)
        {
            try
            {
                // The profile defaults to linked_data_profile.xml in the user configs folder,
                // which ConfigDataPath fills from the program folder.
                string strRules = objOptions.ContainsKey("RULESFILE") ? (string)objOptions["RULESFILE"] : cmarcedit.helpers.ConfigDataPath() + "linked_data_profile.xml";
                XmlDocument doc = new XmlDocument();
                doc.Load(strRules);
                Hashtable objCollections = new Hashtable();
                foreach (XmlNode objNode in doc.SelectNodes("/marcedit_linked_data_profile/collections/collection"))
                {
                    // Labels are gathered as '|a|b|' so that LIMITCOLLECTION matches only whole
                    // labels; a collection without that label is left out.
                    string strLabels = "|";
                    foreach (XmlNode objLabel in objNode.SelectNodes("label"))
                    {
                        strLabels += objLabel.InnerText.Trim() + "|";
                    }
                    if (objOptions.ContainsKey("LIMITCOLLECTION") && strLabels.IndexOf("|" + (string)objOptions["LIMITCOLLECTION"] + "|") == -1)
                    {
                        continue;
                    }
                    // Every label maps to its collection node. Splitting on the outer '|' also
                    // maps the empty string, and a later collection with the same label replaces
                    // an earlier one.
                    foreach (string strLabel in strLabels.Split('|'))
                    {
                        objCollections[strLabel] = objNode;
                    }
                }

                HttpClientHandler objHandler = new HttpClientHandler();
                // Redirects are not followed, so a redirect's Location header can be read as the
                // found URI.
                objHandler.AllowAutoRedirect = false;
                objClient = new HttpClient(objHandler);
                string strIndex = objOptions.ContainsKey("VIAFINDEX") ? (string)objOptions["VIAFINDEX"] : "";
                mengine60.mengine60 objEngine = new mengine60.mengine60();
                int intError = 0;
                List<List<string>> objRecords = objEngine.LoadRecords(sSource, false, out intError, null);
                StringBuilder sb = new StringBuilder();
                foreach (List<string> objRecord in objRecords)
                {
                    if (UpdateStatus != null)
                    {
                        UpdateStatus(this, EventArgs.Empty);
                    }
                    bool boolUtf8 = objRecord[0][9] == 'a';
                    // The field count is taken once; the loop only appends to existing fields and
                    // never adds new ones.
                    int intFields = objRecord.Count;
                    for (int i = 1; i < intFields; i++)
                    {
                        string strTag = objRecord[i].Substring(0, 3);
                        // strText, the field as Unicode including its tag, is used for the tests
                        // and the heading, while the URI is appended to the stored field data as
                        // it is.
                        string strText = objEngine.ToUnicode(objRecord[i], boolUtf8);
                        // Control fields and fields shorter than five characters (tag plus two
                        // indicators) are skipped, so strText[4], the second indicator, always
                        // exists below.
                        if (strTag.StartsWith("00") || strText.Length < 5)
                        {
                            continue;
                        }
                        List<string> objLabels = new List<string>();
                        string strCodes = "abcdfgklmnpqrst";
                        // Tags 100, 110, 111, 130 and 700, 710, 711, 730 are looked up under
                        // 'lcnaf' and/or 'viaf', depending on the LCID and VIAF options.
                        if ((strTag[0] == '1' || strTag[0] == '7') && ",00,10,11,30,".IndexOf("," + strTag.Substring(1) + ",") > -1)
                        {
                            if (objOptions.ContainsKey("LCID"))
                            {
                                objLabels.Add("lcnaf");
                            }
                            if (objOptions.ContainsKey("VIAF"))
                            {
                                objLabels.Add("viaf");
                            }
                        }
                        else if (strTag[0] == '6' && objOptions.ContainsKey("AUTOSUBJECT"))
                        {
                            // The second indicator picks the label: 0 sends 600-630 to 'lcnaf' and
                            // higher 6xx tags to 'lcsh', 2 picks 'mesh', and 7 takes the label
                            // from $2.
                            if (strText[4] == '0')
                            {
                                objLabels.Add(string.CompareOrdinal(strTag, "630") <= 0 ? "lcnaf" : "lcsh");
                            }
                            else if (strText[4] == '2')
                            {
                                objLabels.Add("mesh");
                            }
                            else if (strText[4] == '7')
                            {
                                objLabels.Add(Subfield(strText, '2'));
                            }
                        }
                        else if ((strTag == "336" || strTag == "337" || strTag == "338") && objOptions.ContainsKey("F3xx"))
                        {
                            // 336, 337 and 338 use the label named in $2 and query on $a alone.
                            objLabels.Add(Subfield(strText, '2'));
                            // With a one-character code list, Heading also leaves out the $v$x$y$z
                            // subdivisions.
                            strCodes = "a";
                        }

                        foreach (string strLabel in objLabels)
                        {
                            XmlNode objCollection = (XmlNode)objCollections[strLabel];
                            // An unknown label, or a field that already has a $0 starting with the
                            // collection's pattern, is skipped, so running again does not add the
                            // same link twice.
                            if (objCollection == null || HasLink(strText, '0', objCollection))
                            {
                                continue;
                            }
                            string strUri = LookUp(objCollection, Heading(strText, strCodes), strIndex);
                            if (strUri.Length > 0)
                            {
                                // The URI is also added to strText so that the HasLink check for a
                                // second label on the same field sees it.
                                objRecord[i] += "\x1F" + "0" + strUri;
                                strText += "\x1F" + "0" + strUri;
                            }
                        }
                    }

                    // Work links need the OCLCWORKID option, an 'oclcwork' collection in the
                    // profile, and a number taken from the field spec in OCLCFIELD.
                    XmlNode objWork = (XmlNode)objCollections["oclcwork"];
                    if (objOptions.ContainsKey("OCLCWORKID") && objWork != null)
                    {
                        bool boolLinked = false;
                        for (int i = 1; i < objRecord.Count; i++)
                        {
                            // An existing 758 with a $1 that starts with the work collection's
                            // pattern stops the lookup.
                            boolLinked = boolLinked || objRecord[i].StartsWith("758") && HasLink(objRecord[i], '1', objWork);
                        }
                        string strNumber = "";
                        // Only the digits of the first value that has any are kept, e.g.
                        // '(ABC)0042' gives '0042'.
                        foreach (string strValue in mengine60.mengine60.GetValues(objRecord, (string)objOptions["OCLCFIELD"]))
                        {
                            foreach (char c in strValue)
                            {
                                if (Char.IsDigit(c))
                                {
                                    strNumber += c;
                                }
                            }
                            if (strNumber.Length > 0)
                            {
                                break;
                            }
                        }
                        string strUri = boolLinked || strNumber.Length == 0 ? "" : LookUp(objWork, strNumber, strIndex);
                        if (strUri.Length > 0)
                        {
                            // The new 758 has blank indicators and a single $1, and is placed in
                            // tag order.
                            mengine60.mengine60.InsertField(objRecord, "758  " + "\x1F" + "1" + strUri);
                        }
                    }
                    // Output is always mnemonic text, with {name} escapes for records that are not
                    // UTF-8.
                    sb.Append(mengine60.mengine60.ToMnemonic(objRecord, true));
                }
                mengine60.mengine60.WriteFile(sTarget, sb.ToString());
                return sTarget;
            }
            catch
            {
                // Any failure in loading the profile, reading the source or writing the target
                // returns an empty string instead of the target path.
                return "";
            }
        }

        private static string Subfield(string sField, char cCode)
        {
            // Returns the trimmed text of the first subfield with the code, or an empty string
            // when there is none.
            foreach (string strSubfield in sField.Split('\x1F'))
            {
                if (strSubfield.Length > 0 && strSubfield[0] == cCode)
                {
                    return strSubfield.Substring(1).Trim();
                }
            }
            return "";
        }

        //true when a subfield cCode of the field already starts with the collection's pattern
        private static bool HasLink(string sField, char cCode, XmlNode objCollection)
        {
            // A collection without a pattern element never counts as linked; the search starts
            // after the first 0x1F, skipping the tag and indicators.
            XmlNode objPattern = objCollection.SelectSingleNode("pattern");
            string[] strSubfields = sField.Split('\x1F');
            for (int i = 1; i < strSubfields.Length; i++)
            {
                if (objPattern != null && strSubfields[i].Length > 0 && strSubfields[i][0] == cCode && strSubfields[i].Substring(1).StartsWith(objPattern.InnerText.Trim()))
                {
                    return true;
                }
            }
            return false;
        }

        //name and title parts joined by spaces, subdivisions $v$x$y$z by --, ending punctuation trimmed
        private static string Heading(string sField, string sCodes)
        {
            string strName = "", strSubdivisions = "";
            string[] strSubfields = sField.Split('\x1F');
            // Subfields with nothing after their code are ignored.
            for (int i = 1; i < strSubfields.Length; i++)
            {
                if (strSubfields[i].Length < 2)
                {
                    continue;
                }
                // Example with the default codes: '$aCats$xBehavior.' gives 'Cats--Behavior'; the
                // name parts are joined with spaces and each subdivision has its ending
                // punctuation trimmed.
                if ("vxyz".IndexOf(strSubfields[i][0]) > -1 && sCodes.Length > 1)
                {
                    strSubdivisions += "--" + mengine60.mengine60.TrimPunctuation(strSubfields[i].Substring(1));
                }
                else if (sCodes.IndexOf(strSubfields[i][0]) > -1)
                {
                    strName += (strName.Length > 0 ? " " : "") + strSubfields[i].Substring(1).Trim();
                }
            }
            return mengine60.mengine60.TrimPunctuation(strName) + strSubdivisions;
        }

        //GET uri + path + escaped heading, redirects not followed: the URI is in X-Uri, else Location
        private string LookUp(XmlNode objCollection, string sHeading, string sIndex)
        {
            try
            {
                // The URL is the collection's uri, then its path with {index} replaced, then the
                // escaped heading; a missing uri or path element throws, is caught, and gives an
                // empty string.
                string strUrl = objCollection.SelectSingleNode("uri").InnerText.Trim() + objCollection.SelectSingleNode("path").InnerText.Trim().Replace("{index}", sIndex) + Uri.EscapeDataString(sHeading);
                // The async request is waited on synchronously, using the client BuildLinks
                // created.
                HttpResponseMessage objResponse = objClient.GetAsync(strUrl).Result;
                IEnumerable<string> objValues = null;
                // The first X-Uri header value takes precedence over a redirect's Location; a
                // response with neither gives an empty string.
                if (objResponse.Headers.TryGetValues("X-Uri", out objValues))
                {
                    foreach (string strValue in objValues)
                    {
                        return strValue;
                    }
                }
                if (objResponse.Headers.Location != null)
                {
                    return objResponse.Headers.Location.OriginalString;
                }
            }
            catch
            {
            }
            return "";
        }
    }
}
