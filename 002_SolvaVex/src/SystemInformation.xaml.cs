/*
 * Gathers system details for a settings page and drives BIOS, board firmware and Windows
 * activation updates from it. The constructor fills the shared SystemInformationModel with the
 * machine name, IP address, app and system versions, disk sizes and RAM, and the XAML binds to
 * that model. When the BIOS or firmware version is still empty, a one-second timer keeps trying to
 * open a board-specific coms object; once it initialises, the timer stops and the board's version
 * and identity data are copied into the model. Two BackgroundWorkers later use that same coms
 * object to flash a chosen file, and their completion handlers show the outcome and, on success,
 * raise RequestApplicationRestart.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using Microsoft.VisualBasic.Devices;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using Forms = System.Windows.Forms;

using SolvaVex.Core;
using SolvaVex.Core.Network;
using SolvaVex.Common;
using SolvaVex.Core.PcComs;
using SolvaVex.ViewModel;

namespace SolvaVex
{
    /// <summary>
    /// Interaction logic for SystemInformation.xaml
    /// </summary>
    public partial class SystemInformation : UserControl
    {
       
        private SolvaVexModel m_solvavex_model    = null;
        private WindowsActivator m_windows_activator     = null;
        private NetworkInterface m_network_interface     = null;
        /// <summary>
        /// Set only by the timer handler once a manufacturer-specific coms object initialises; both
        /// update workers call through it, so it stays null if the timer never ran or never
        /// succeeded.
        /// </summary>
        private IPcComs m_pc_coms                        = null;
        private CustomMessageBox.ButtonColour m_message_box_colour;

        /// <summary>
        /// Flashing runs on these workers so the UI thread stays free; each RunWorkerCompleted
        /// handler is raised back on the thread that called RunWorkerAsync, here the UI thread,
        /// which lets them show message boxes directly.
        /// </summary>
        private BackgroundWorker m_bios_update_background_worker         = new BackgroundWorker();
        private BackgroundWorker m_board_firmware_update_background_worker = new BackgroundWorker();

        /// <summary>
        /// Retry interval for opening the board coms; it is started only from the constructor and
        /// stopped by its own Elapsed handler on success.
        /// </summary>
        private System.Timers.Timer m_initialise_pc_coms_timer   = new System.Timers.Timer(1000); // 1 second
        /// <summary>
        /// Read by ReadSystemVersion to find the installed system image version.
        /// </summary>
        private string m_install_log_path = @"C:\Windows\Panther\zenbenia_install_log.txt";

        public SystemInformation(SolvaVexModel solvavex_model, string quantum_app_path)
        {
            m_solvavex_model = solvavex_model;
            this.DataContext     = m_solvavex_model;

            m_message_box_colour = new CustomMessageBox.ButtonColour
            (
               this.m_solvavex_model.ConsoleModel.ConsoleColour,
               this.m_solvavex_model.ConsoleModel.ConsoleButtonOverColour,
               this.m_solvavex_model.ConsoleModel.ConsoleButtonFocusColour
            );

            m_network_interface = new NetworkInterface
            (
               m_solvavex_model.ConsoleModel.ConsoleShortName,
               m_solvavex_model.ConsoleModel.ConsolePcManufacturer
            );

            m_windows_activator = new WindowsActivator(this.m_network_interface);

            // hook up all the background workers that will be used
            m_bios_update_background_worker.DoWork                    += new DoWorkEventHandler(StartBiosUpdate);
            m_bios_update_background_worker.RunWorkerCompleted        += new RunWorkerCompletedEventHandler(BiosUpdateFinished);
            m_board_firmware_update_background_worker.DoWork          += new DoWorkEventHandler(StartBoardFirmwareUpdate);
            m_board_firmware_update_background_worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(BoardFirmwareUpdateFinished);

            m_windows_activator.WindowsActivationFinished += OnWindowsActivationFinished;

            InitializeComponent();

            try
            {
                SystemInformationModel model = m_solvavex_model.SystemInformationModel;

                // Each read writes into the model as it goes; an exception in one read skips all
                // later ones, including the timer start, and the empty catch leaves the fields
                // already set.
                model.PCName        = System.Environment.MachineName;
                this.m_solvavex_model.NetworkSettingsModel.CurrentIPAddress = this.m_network_interface.GetEthernetIPAddress();
                model.QuantumAppVersion = ReadQuantumAppVersion(quantum_app_path);
                model.SystemVersion = ReadSystemVersion();

                model.DriveCTotalSpace = ReadDriveTotalSpace("C:");
                model.DriveCFreeSpace = ReadDriveAvailableFreeSpace("C:");

                model.DriveDTotalSpace = ReadDriveTotalSpace("D:");
                model.DriveDFreeSpace = ReadDriveAvailableFreeSpace("D:");

                model.TotalRAM = ReadTotalRAM();

                // The timer is started only when the model still lacks a BIOS or firmware version,
                // so if the model already holds both, no coms object is ever created on this
                // instance.
                if (String.IsNullOrEmpty(m_solvavex_model.SystemInformationModel.PcBiosVersion) || 
                    String.IsNullOrEmpty(m_solvavex_model.SystemInformationModel.PcFirmwareVersion))
                {
                    m_solvavex_model.SystemInformationModel.ProcessingBiosInformation = true;
                    // AutoReset keeps the timer firing every second until the handler stops it
                    // after a successful initialise.
                    this.m_initialise_pc_coms_timer.Elapsed += InitialisePcComsTimerElapsed;
                    this.m_initialise_pc_coms_timer.AutoReset = true;
                    this.m_initialise_pc_coms_timer.Start();
                }
            }
            catch (Exception)
            {

            }
        }
        public event EventHandler<RequestApplicationRestartArgs> RequestApplicationRestart;
        private string ReadQuantumAppVersion(String quantum_app_path)
        {
            if (File.Exists(quantum_app_path))
            {
                var versionInfo = FileVersionInfo.GetVersionInfo(quantum_app_path);
                return versionInfo.FileMajorPart.ToString() + "." +
                       versionInfo.FileMinorPart.ToString() + "." +
                       versionInfo.FilePrivatePart.ToString();
            }

            return "";
        }
        /// <summary>
        /// Scans the install log for the line naming this console and returns the text after the
        /// first dash with all spaces removed, so "ZenbeNia X Windows 10 IoT Enterprise - 1.4 b"
        /// becomes "1.4b". It returns an empty string when the log or line is absent.
        /// </summary>
        private string ReadSystemVersion()
        {
            if(File.Exists(m_install_log_path))
            {
                string line = "";
                using (StreamReader r = new StreamReader(m_install_log_path))
                {
                    while ((line = r.ReadLine()) != null)
                    {
                        // The search text combines the console ID name with the fixed image name,
                        // so only the line for this console matches.
                        string find_text = "ZenbeNia " + m_solvavex_model.ConsoleModel.ConsoleIDName + " Windows 10 IoT Enterprise";
                        if (line.Contains(find_text) && line.Contains("-"))
                        {
                            // Spaces are removed before the dash is located, so the index used
                            // below refers to the space-free line.
                            line = line.Replace(@" ", string.Empty);
                            if (line.Length > line.IndexOf("-"))
                            {
                                return line.Remove(0, line.IndexOf("-") + 1);
                            }
                        }
                    }
                }
            }

            return "";
        }

        /// <summary>
        /// Matches by substring of the drive root such as "C:\", taking the first match. A missing
        /// drive, or one that is not ready, gives 0.
        /// </summary>
        private float ReadDriveTotalSpace(string drive_name)
        {
            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                if (drive.Name.Contains(drive_name) && drive.IsReady)
                {
                    return this.ToGigaBytes(drive.TotalSize);
                }
            }

            return 0;
        }

        private float ReadDriveAvailableFreeSpace(string drive_name)
        {
            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                if (drive.Name.Contains(drive_name) && drive.IsReady)
                {
                    return this.ToGigaBytes(drive.AvailableFreeSpace);
                }
            }

            return 0;
        }

        /// <summary>
        /// Converts the byte count with ToGigaBytes and formats it with one decimal, so 8589934592
        /// bytes reads "8.0 GB (RAM)"; the ".0" pattern has no leading digit, so a value under 1
        /// shows as ".5".
        /// </summary>
        private string ReadTotalRAM()
        {
            ComputerInfo info = new ComputerInfo();
            return this.ToGigaBytes(info.TotalPhysicalMemory).ToString(".0") + " GB (RAM)";
        }

        /// <summary>
        /// Runs on a timer thread every second. Each tick builds a fresh coms object for the
        /// console's PC maker; for any other maker it returns at once and the timer fires again.
        /// </summary>
        private void InitialisePcComsTimerElapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                switch (m_solvavex_model.ConsoleModel.ConsolePcManufacturer)
                {
                    case ConsoleDefines.ConsolePcManufacturerType.Advantech:
                    {
                        m_pc_coms = new SusiComs();
                        break;
                    }
                    case ConsoleDefines.ConsolePcManufacturerType.Congatec:
                    {
                        m_pc_coms = new CongatecComs();
                        break;
                    }
                    default:{ return; }
                }

                // Only a successful initialise stops the timer; a false result or an exception
                // leaves it running for another try a second later.
                if(m_pc_coms.initialise())
                {
                    // The sender is the same timer field started in the constructor, so stopping
                    // and disposing it ends the retries for good.
                    System.Timers.Timer timer = sender as System.Timers.Timer;
                    timer.Stop();
                    timer.Dispose();

                    m_solvavex_model.SystemInformationModel.ProcessingBiosInformation = false;
                    m_solvavex_model.SystemInformationModel.PcApiVersion            = m_pc_coms.getApiVersion();
                    m_solvavex_model.SystemInformationModel.PcBiosVersion           = m_pc_coms.getBiosVersion();
                    m_solvavex_model.SystemInformationModel.PcDriverVersion         = m_pc_coms.getDriverVersion();
                    m_solvavex_model.SystemInformationModel.PcFirmwareVersion       = m_pc_coms.getBoardFirmwareVersion();
                    m_solvavex_model.SystemInformationModel.PcPartNumber            = m_pc_coms.getPartNumber();
                    m_solvavex_model.SystemInformationModel.PcProductRevision       = m_pc_coms.getProductRevision();
                    m_solvavex_model.SystemInformationModel.PcSerialNumber          = m_pc_coms.getSerialNumber();
                }
            }
            catch(Exception)
            {

            }
        }

        /// <summary>
        /// Divides by 1024 three times, so 1073741824 bytes gives 1.0; the long overload serves
        /// DriveInfo sizes and the UInt64 one serves ComputerInfo memory.
        /// </summary>
        public float ToGigaBytes(long bytes)
        {
            return (float)(bytes/1024.0/1024.0/1024.0);
        }
        public float ToGigaBytes(UInt64 bytes)
        {
            return (float)(bytes / 1024.0 / 1024.0 / 1024.0);
        }


        /// <summary>
        /// Writes what the page shows: most lines join the title and value TextBlocks, so the file
        /// matches the screen text, while the lock state and PC module lines come straight from the
        /// models.
        /// </summary>
        private void SaveToFileClicked(object sender, RoutedEventArgs e)
        {
            Forms.SaveFileDialog sfd = new Forms.SaveFileDialog();
            sfd.FileName = "SolvaVexSysInfo.txt";
            sfd.InitialDirectory = "D:\\";
            sfd.Filter = "Text File (*.txt)|*.txt";
            sfd.DefaultExt = "txt";
            sfd.AddExtension = true;
            DateTime dateTime = DateTime.Now;

            if (sfd.ShowDialog() == Forms.DialogResult.OK)
            {
                // Create a file to write to.
                using (StreamWriter sw = File.CreateText(sfd.FileName))
                {
                    sw.WriteLine("SolvaVex System Information");
                    // The timestamp is fixed to the en-GB culture, so it is always written day
                    // before month, whatever the machine's culture.
                    sw.WriteLine("{0}", dateTime.ToString(new CultureInfo("en-GB")));
                    sw.WriteLine("");

                    sw.WriteLine("**** General ****");
                    sw.WriteLine("System Configuration: " + (this.m_solvavex_model.SystemSettingsViewModel.SystemLocked ? "locked" : "unlocked"));
                    sw.WriteLine(this.pc_name_title_text.Text     + " " + this.pc_name_value_text.Text);
                    sw.WriteLine(this.ip_address_title_text.Text  + " " + this.ip_address_value_text.Text);
                    sw.WriteLine(this.app_version_title_text.Text + " " + this.app_version_value_text.Text);
                    sw.WriteLine(this.home_version_title_text.Text + " " + this.home_version_value_text.Text);
                    sw.WriteLine(this.system_version_title_text.Text + " " + this.system_version_value_text.Text);
                    sw.WriteLine("");

                    sw.WriteLine("***** Disks *****");
                    sw.WriteLine(this.c_drive_title_text.Text + " " + this.c_drive_value_text.Text);
                    sw.WriteLine(this.d_drive_title_text.Text + " " + this.d_drive_value_text.Text);
                    sw.WriteLine(this.ram_title_text.Text     + " " + this.ram_value_text.Text);
                    sw.WriteLine("");

                    sw.WriteLine("***** BIOS ******");
                    sw.WriteLine(this.bios_version_title_text.Text     + " " + this.bios_version_value_text.Text);
                    sw.WriteLine(this.firmware_version_title_text.Text + " " + this.firmware_version_value_text.Text);
                    sw.WriteLine("");
                    
                    sw.WriteLine("*** PC Module ***");
                    sw.WriteLine("Product Revision: " + this.m_solvavex_model.SystemInformationModel.PcProductRevision);
                    sw.WriteLine("Part Number: "      + this.m_solvavex_model.SystemInformationModel.PcPartNumber);
                    sw.WriteLine("Serial Number: "    + this.m_solvavex_model.SystemInformationModel.PcSerialNumber);
                    sw.WriteLine("API Version: "      + this.m_solvavex_model.SystemInformationModel.PcApiVersion);
                    sw.WriteLine("Driver Version: "   + this.m_solvavex_model.SystemInformationModel.PcDriverVersion);
                    sw.WriteLine("");
                }
            }
        }

        private void UpdateBiosClicked(object sender, RoutedEventArgs e)
        {
            try
            {
                // Returns an empty string when the utility is not installed or the dialog is
                // cancelled; File.Exists on that string is false, so nothing starts.
                string updatefile_path = openFileBrowser("Bin Files (*.bin)|*.bin");

                if (File.Exists(updatefile_path))
                {
                    this.m_solvavex_model.SystemInformationModel.BiosUpdating = true;
                    // RunWorkerAsync throws if this worker is already busy; the catch absorbs it,
                    // so a second click during an update has no effect.
                    this.m_bios_update_background_worker.RunWorkerAsync(new PcUpdateArguments(updatefile_path));
                }
            }
            catch(Exception)
            {

            }
            
        }

        /// <summary>
        /// Runs on a worker thread. A result of 0 means success and 1 means the file vanished after
        /// it was chosen. -1 means the update could not be started, for example with no board
        /// connection. Any other value comes from the coms object.
        /// </summary>
        private void StartBiosUpdate(object sender, DoWorkEventArgs e)
        {
            try
            {
                if (e.Argument is PcUpdateArguments)
                {
                    string updatefile_path = (e.Argument as PcUpdateArguments).UpdateFilePath;
                    if (!File.Exists(updatefile_path))
                    {
                        e.Result = 1;
                        return;
                    }

                    // If the coms object was never created, this throws, and the catch reports
                    // the failure.
                    e.Result = this.m_pc_coms.startBiosUpdate(updatefile_path);
                }
            }
            catch (Exception)
            {
                e.Result = -1;
            }
        }

        /// <summary>
        /// Clears the busy flag first so the UI leaves the updating state on every outcome, then
        /// treats only a result of 0 as success.
        /// </summary>
        private void BiosUpdateFinished(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                this.m_solvavex_model.SystemInformationModel.BiosUpdating = false;
                if ((int)e.Result == 0)
                {
                    _ = CustomMessageBox.Show("System Information", "BIOS update successful, the console will now restart", this.m_message_box_colour, CustomMessageBox.MessageBoxType.Ok);

                    // The restart code asks the listener to restart the device, not just the
                    // shell, after new BIOS code has been written.
                    RequestApplicationRestartArgs args = new RequestApplicationRestartArgs();
                    args.exit_code = App.QuantumExitCodes.RestartDevice;
                    this.RequestApplicationRestart.Invoke(this, args);
                }
                else
                {
                    _ = CustomMessageBox.Show("System Information", "BIOS update failed", this.m_message_box_colour, CustomMessageBox.MessageBoxType.Ok);
                }
            }
            catch(Exception)
            {

            }
        }

        /// <summary>
        /// Mirrors the BIOS path with a DAT file filter and its own worker and busy flag.
        /// </summary>
        private void UpdateBoardClicked(object sender, RoutedEventArgs e)
        {
            try
            {
                string updatefile_path = openFileBrowser("DAT Files (*.DAT)|*.DAT");

                if (File.Exists(updatefile_path))
                {
                    this.m_solvavex_model.SystemInformationModel.BoardFirmwareUpdating = true;
                    this.m_board_firmware_update_background_worker.RunWorkerAsync(new PcUpdateArguments(updatefile_path));
                }
            }
            catch(Exception)
            {

            }
        }

        /// <summary>
        /// Same result rules as the BIOS path: 0 means success, 1 means the chosen file is
        /// missing and -1 that the update could not be started.
        /// </summary>
        private void StartBoardFirmwareUpdate(object sender, DoWorkEventArgs e)
        {
            try
            {
                if (e.Argument is PcUpdateArguments)
                {
                    string updatefile_path = (e.Argument as PcUpdateArguments).UpdateFilePath;
                    if (!File.Exists(updatefile_path))
                    {
                        e.Result = 1;
                        return;
                    }
                    e.Result = this.m_pc_coms.startBoardFirmwareUpdate(updatefile_path);
                }
            }
            catch (Exception)
            {
                e.Result = -1;
            }
        }

        /// <summary>
        /// Same flow as BiosUpdateFinished, with firmware messages and the BoardFirmwareUpdating
        /// flag.
        /// </summary>
        private void BoardFirmwareUpdateFinished(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                this.m_solvavex_model.SystemInformationModel.BoardFirmwareUpdating = false;
                if ((int)e.Result == 0)
                {
                    _ = CustomMessageBox.Show("System Information", "Board firmware update successful, the console will now restart", this.m_message_box_colour, CustomMessageBox.MessageBoxType.Ok);
                    RequestApplicationRestartArgs args = new RequestApplicationRestartArgs();
                    args.exit_code = App.QuantumExitCodes.RestartDevice;
                    this.RequestApplicationRestart.Invoke(this, args);
                }
                else
                {
                    _ = CustomMessageBox.Show("System Information", "Board firmware update failed", this.m_message_box_colour, CustomMessageBox.MessageBoxType.Ok);
                }
            }
            catch(Exception)
            {

            }
        }
        /// <summary>
        /// Update files can only be picked when the CGUTLCMD tool exists at its fixed path;
        /// otherwise, or on cancel or an exception, it returns an empty string.
        /// </summary>
        private string openFileBrowser(string filter = "All files (*.*)|*.*")
        {
            try
            {
                // make sure that the CGUTL program has been installed before looking for update files
                if (File.Exists(@"C:\ProgramData\ZenbeNia\CGUTLCMD\CGUTLCMD.exe"))
                {
                    Forms.OpenFileDialog ofd = new Forms.OpenFileDialog();
                    ofd.Filter = filter;
                    if (ofd.ShowDialog() == Forms.DialogResult.OK)
                    {
                        return ofd.FileName;
                    }
                }

                return "";
            }
            catch(Exception)
            {
                return "";
            }
        }



        /// <summary>
        /// The flag set here is what lets OnWindowsActivationFinished show a result; the activator
        /// reports back through WindowsActivationFinished.
        /// </summary>
        private void ActivateWindowsClicked(object sender, RoutedEventArgs e)
        {
            this.m_solvavex_model.SystemInformationModel.ActivatingWindows = true;
            this.m_windows_activator.StartWindowsActivation();
        }

        public void OnWindowsActivationFinished(Object sender, WindowsActivationFinishedArgs args)
        {
            // Handles only activations started from this page; when the flag is already clear, the
            // event is ignored and no message appears.
            if(this.m_solvavex_model.SystemInformationModel.ActivatingWindows)
            {
                this.m_solvavex_model.SystemInformationModel.ActivatingWindows = false;
                // Dispatcher.Invoke runs the message box on this control's UI thread, whichever
                // thread raised the event.
                this.Dispatcher.Invoke(() => { _ = CustomMessageBox.Show(args.Success ? "Success" : "Error", args.Message, this.m_message_box_colour, CustomMessageBox.MessageBoxType.Ok); });
            }
        }
    }
}
