// Stand-in for the id.loc.gov, VIAF and OCLC label services that -buildlinks asks (servers that can't be had here).
// dotnet run --project stubs/LinkedDataService -- PORT DATAFILE
// DATAFILE: one "request path<TAB>uri" row a line. A GET whose unescaped path (and query) is a row's path gets
// 302 with the uri in X-Uri and Location; any other gets 404. stubs/linked_data_profile.xml points at it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;

namespace LinkedDataService
{
    class Program
    {
        static void Main(string[] args)
        {
            Dictionary<string, string> objUris = new Dictionary<string, string>();
            foreach (string strLine in File.ReadAllLines(args[1]))
            {
                string[] strParts = strLine.Split('\t');
                if (strParts.Length > 1)
                {
                    objUris[strParts[0]] = strParts[1];
                }
            }

            HttpListener objListener = new HttpListener();
            objListener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
            objListener.Start();
            Console.WriteLine("Listening on http://127.0.0.1:" + args[0] + "/");
            while (true)
            {
                HttpListenerContext objContext = objListener.GetContext();
                string strPath = Uri.UnescapeDataString(objContext.Request.RawUrl);
                if (objUris.ContainsKey(strPath))
                {
                    objContext.Response.StatusCode = 302;
                    objContext.Response.Headers["X-Uri"] = objUris[strPath];
                    objContext.Response.RedirectLocation = objUris[strPath];
                }
                else
                {
                    objContext.Response.StatusCode = 404;
                }
                objContext.Response.Close();
            }
        }
    }
}
