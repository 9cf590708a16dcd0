namespace SolvaVex.Core.Developer
{
    /// <summary>
    /// One build of the console app on the build server, as the builds list shows it.
    /// </summary>
    public class ConsoleAppBuildInfo
    {
        public ConsoleAppBuildInfo(string branch, int build_number, string package_url)
        {
            Branch = branch;
            BuildNumber = build_number;
            PackageUrl = package_url;
        }

        public string Branch { get; }
        public int BuildNumber { get; }

        /// <summary>
        /// The address of the build's zip package.
        /// </summary>
        public string PackageUrl { get; }
    }
}
