/*
 * Builds the object that owns every panel model. It first fills the console model with the
 * colours, names and PC maker for the given console type, then creates the network, system
 * information, system settings and developer models. SystemSettingsViewModel and
 * DeveloperSettingsModel receive this instance, and the system settings model reads the console
 * colours through it when it shows an error. The console model therefore has to be complete before
 * those two constructors run.
 */
using System;
using System.Management;
using static SolvaVex.Common.ConsoleDefines;

namespace SolvaVex.ViewModel
{
    /// <summary>
    /// The home model every panel binds to. The console model is filled for the console type
    /// before the models that read it are built.
    /// </summary>
    public class SolvaVexModel
    {
        public SolvaVexModel(ConsoleType console_type)
        {
            ConsoleModel = new ConsoleModel(this);
            ConsoleModel.ConsoleColour = GetConsoleColour(console_type, false);
            ConsoleModel.ConsoleColourSemiTransparent = GetConsoleColour(console_type, true);
            ConsoleModel.ConsoleButtonOverColour = GetConsoleButtonBackgroundColour(console_type, 64);
            ConsoleModel.ConsoleButtonFocusColour = GetConsoleButtonBackgroundColour(console_type, 128);
            ConsoleModel.ConsoleDisplayName = GetConsoleDisplayName(console_type);
            ConsoleModel.ConsoleShortName = GetConsoleShortName(console_type);
            ConsoleModel.ConsoleIDName = GetConsoleIDName(console_type);
            ConsoleModel.ConsoleExeName = GetConsoleExeName(console_type);
            // Runs a WMI query during construction, so building the model waits on it; a failed
            // query still yields Unknown rather than an exception.
            ConsoleModel.ConsolePcManufacturer = ReadPcManufacturer();

            NetworkSettingsModel = new NetworkSettingsModel();
            SystemInformationModel = new SystemInformationModel();
            SystemSettingsViewModel = new SystemSettingsViewModel(this);
            DeveloperSettingsModel = new DeveloperSettingsModel(this);
        }

        public ConsoleModel ConsoleModel { get; }
        public NetworkSettingsModel NetworkSettingsModel { get; }
        public SystemSettingsViewModel SystemSettingsViewModel { get; }
        public SystemInformationModel SystemInformationModel { get; }
        public DeveloperSettingsModel DeveloperSettingsModel { get; }

        /// <summary>
        /// Reads the board's maker from WMI. Anything not recognised, or a failed query, is
        /// Unknown.
        /// </summary>
        private static ConsolePcManufacturerType ReadPcManufacturer()
        {
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT Manufacturer FROM Win32_BaseBoard"))
                {
                    // Boards are checked in the order WMI returns them, and the first one matching
                    // either prefix decides the result; boards matching neither are skipped.
                    foreach (ManagementBaseObject board in searcher.Get())
                    {
                        string manufacturer = (board["Manufacturer"] as string) ?? "";
                        // This prefix test is case-sensitive and culture-sensitive, while the next
                        // one ignores case. So "CONGATEC AG" maps to Congatec, but "ADVANTECH"
                        // matches neither and, with no other board, ends as Unknown.
                        if (manufacturer.StartsWith("Advantech"))
                        {
                            return ConsolePcManufacturerType.Advantech;
                        }
                        if (manufacturer.StartsWith("congatec", StringComparison.OrdinalIgnoreCase))
                        {
                            return ConsolePcManufacturerType.Congatec;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return ConsolePcManufacturerType.Unknown;
        }
    }
}
