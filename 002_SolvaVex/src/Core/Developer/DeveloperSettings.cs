namespace SolvaVex.Core.Developer
{
    public static class DeveloperSettings
    {
        /// <summary>
        /// Where developer updates come from and go to. The engineering share is mapped to X:
        /// while files are copied, and every local path ends with a separator because file names
        /// are appended to it.
        /// </summary>
        public static class DeveloperUpdateFilePaths
        {
            public const string ChessingtonNetworkEngineeringPath = @"X:\";
            public const string ChessingtonNetworkDmiPath = @"X:\DMI\";

            /// <summary>
            /// The console app's folder, e.g. C:\ProgramData\ZenbeNia\Quantum3\.
            /// </summary>
            public static string GetLocalRootPath(string console_short_name)
            {
                return @"C:\ProgramData\ZenbeNia\" + console_short_name + @"\";
            }

            public static string GetLocalDmiPath(string console_short_name)
            {
                return GetLocalRootPath(console_short_name) + @"Firmware\DMI\";
            }

            public static string GetLocalEnginePath(string console_short_name)
            {
                return GetLocalRootPath(console_short_name) + @"Firmware\Engine\";
            }

            public static string GetLocalHostPath(string console_short_name)
            {
                return GetLocalRootPath(console_short_name) + @"Firmware\Host\";
            }
        }
    }
}
