using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using SolvaVex.Properties;

namespace SolvaVex.Core.Developer
{
    /// <summary>
    /// Reads the console app's builds from the build server. One GET of
    /// "builds?count=N" under BuildServerUrl answers, newest first, with
    /// &lt;builds&gt;&lt;build branch="…" number="…" package="…"/&gt;…&lt;/builds&gt;.
    /// </summary>
    public static class BuildServerComs
    {
        /// <summary>
        /// Returns the newest count builds, or an empty list when the server cannot be read.
        /// </summary>
        public static List<ConsoleAppBuildInfo> ReadBuildInformation(int count)
        {
            List<ConsoleAppBuildInfo> builds = new List<ConsoleAppBuildInfo>();

            try
            {
                Uri list_url = new Uri(new Uri(Settings.Default.BuildServerUrl), "builds?count=" + count);
                using (WebClient client = new WebClient())
                {
                    XDocument reply = XDocument.Parse(client.DownloadString(list_url));
                    foreach (XElement build in reply.Root.Elements("build"))
                    {
                        builds.Add(new ConsoleAppBuildInfo((string)build.Attribute("branch"),
                            (int)build.Attribute("number"), (string)build.Attribute("package")));
                    }
                }
            }
            catch (Exception)
            {
                builds.Clear();
            }

            return builds;
        }

        /// <summary>
        /// Of the newest count builds, keeps those whose branch contains the filter, ignoring case.
        /// </summary>
        public static List<ConsoleAppBuildInfo> ReadAndFilterBuildInformation(int count, string filter)
        {
            return ReadBuildInformation(count)
                .Where(build => build.Branch.IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0)
                .ToList();
        }
    }
}
