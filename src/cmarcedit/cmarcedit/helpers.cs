/*
 * Path and string helpers for the tool and its engine: the program folder, its xslt subfolder, a
 * per-user data folder and a configs folder filled from the program's own configs, a digits-only
 * test, and a recursive file lister that filters by suffix.
 */
using System;
using System.IO;

namespace cmarcedit
{
    public class helpers
    {
        public static string ShadowPath()
        {
            string strPath = AppContext.BaseDirectory;
            // A trailing separator is guaranteed, so callers can append a file or folder name
            // directly.
            if (!strPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                strPath += Path.DirectorySeparatorChar.ToString();
            }
            return strPath;
        }

        public static string XSLTPath()
        {
            return ShadowPath() + "xslt" + Path.DirectorySeparatorChar.ToString();
        }

        public static string UserDataPath()
        {
            string strPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + Path.DirectorySeparatorChar.ToString() + "marcedit" + Path.DirectorySeparatorChar.ToString();
            // CreateDirectory does nothing when the folder already exists, so repeated calls are
            // harmless.
            Directory.CreateDirectory(strPath);
            return strPath;
        }

        public static string ConfigDataPath()
        {
            string strPath = UserDataPath() + "configs" + Path.DirectorySeparatorChar.ToString();
            Directory.CreateDirectory(strPath);
            if (Directory.Exists(ShadowPath() + "configs"))
            {
                foreach (string strFile in Directory.GetFiles(ShadowPath() + "configs"))
                {
                    // Only files missing from the user folder are copied, so a user's edited
                    // config is never replaced by the program's copy.
                    if (!File.Exists(strPath + Path.GetFileName(strFile)))
                    {
                        File.Copy(strFile, strPath + Path.GetFileName(strFile));
                    }
                }
            }
            return strPath;
        }

        public static bool IsNumeric(string s)
        {
            // Null and empty give false; only ASCII '0'-'9' pass, so signs, spaces and other
            // Unicode digits fail.
            if (string.IsNullOrEmpty(s))
            {
                return false;
            }
            foreach (char c in s)
            {
                if (c < '0' || c > '9')
                {
                    return false;
                }
            }
            return true;
        }

        public static string ProcessDirectory(string sDirectory, string[] sFilters)
        {
            string strFiles = "";
            string[] strList = Directory.GetFiles(sDirectory, "*", SearchOption.AllDirectories);
            // Ordinal sorting gives the same order on every culture.
            Array.Sort(strList, StringComparer.Ordinal);
            foreach (string strFile in strList)
            {
                foreach (string strFilter in sFilters)
                {
                    // Filters match as case-insensitive suffixes and blank filters are skipped;
                    // break keeps a file from being added twice when several filters match. The
                    // result is the matching paths joined by '|', e.g. 'a.mrc|b.mrc', or an empty
                    // string when nothing matches.
                    if (strFilter.Trim().Length > 0 && strFile.ToLower().EndsWith(strFilter.Trim().ToLower()))
                    {
                        strFiles += strFile + "|";
                        break;
                    }
                }
            }
            return strFiles.TrimEnd('|');
        }
    }
}
