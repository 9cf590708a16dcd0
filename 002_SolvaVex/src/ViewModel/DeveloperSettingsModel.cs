/*
 * Backs the developer settings view with four jobs: reading the console app's builds from the
 * build server on a BackgroundWorker, installing a chosen build through ConsoleAppUpdater,
 * switching the ethernet adapter to DHCP while keeping the old static address for
 * resetNetworkSettings, and copying firmware files from a mapped share into console-specific local
 * folders. IsBusy is the shared gate: the build, install and reset paths check it and set it, and
 * their completion handlers clear it. Results go out through four events, which are raised without
 * a null check, so handlers must be attached before the matching command runs. Credentials typed
 * into Username and Password are used only when the file share is mapped.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Security;
using System.Windows.Input;
using SolvaVex.Core.Developer;
using SolvaVex.Core.Network;
using static SolvaVex.Common.ConsoleDefines;
using System.Threading;
using System.IO;
using System.Windows.Forms;
using System.Management;
using System.Management.Automation;

namespace SolvaVex.ViewModel
{
    /// <summary>
    /// Wraps a single handler as an ICommand. CanExecute is always true, so bound controls stay
    /// enabled and any gating happens inside the handler, mostly through IsBusy.
    /// </summary>
    class DeveloperCommand : ICommand
    {
        // Member varibles.
        private readonly Action<object> _action;

        // Constructor
        public DeveloperCommand(Action<object> action)
        {
            _action = action;
        }

        // ICommand interface.
        public void Execute(object param)
        {
            _action(param);
        }

        public bool CanExecute(object param)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged;

        // Methods.
        public void InvokeCanExecuteChanged()
        {
            // This is the only place CanExecuteChanged is raised.
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public class DeveloperSettingsModel : INotifyPropertyChanged
    {
        // Interface.
        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler<ApplyDhcpSettingsFinishedArgs> networkSetDhcpFinished;
        public event EventHandler<ConsoleUpdateFinishedEventArgs> consoleUpdateFinished;
        public event EventHandler<ApplyAdapterSettingsFinishedArgs> networkResetFinished;
        public event EventHandler<GenericCommandFinishedEventArgs> firmwareUpdateFinished;

        // Member variables.
        private SolvaVexModel m_solvavex_model;
        
        private ConsoleAppUpdater m_console_app_updater;

        private NetworkInterface m_network_interface;
        private bool is_busy;
        private List<ConsoleAppBuildInfo> m_console_app_builds;
        /// <summary>
        /// Static IPv4 address captured before DHCP is enabled. An empty string means nothing is
        /// stored, which blocks both resetNetworkSettings and the DHCP command.
        /// </summary>
        private string original_ip_address;
        private string original_sub_net;
        private string user_name;
        private SecureString password;
        private bool network_credential_entered;
        private bool static_network_settings_stored;

        // Developer commands.
        private DeveloperCommand m_update_dmi_firmware_command;
        private DeveloperCommand m_update_engine_firmware_command;
        private DeveloperCommand m_update_host_firmware_command;
        private DeveloperCommand m_update_utility_apps_command;

        private DeveloperCommand m_enable_dhcp_command;
        private DeveloperCommand m_install_console_app_command;
        private DeveloperCommand m_read_latest_app_builds_command;

        // Worker threads.
        private BackgroundWorker m_read_builds_worker = new BackgroundWorker();
        
        // Constructor.
        public DeveloperSettingsModel(SolvaVexModel solvavex_model)
        {
            // Initialise the commands.
            this.m_solvavex_model = solvavex_model;
            this.m_enable_dhcp_command = new DeveloperCommand(OnEnableDhcpCommand);
            this.m_install_console_app_command = new DeveloperCommand(OnInstallConsoleAppCommand);
            this.m_read_latest_app_builds_command = new DeveloperCommand(OnReadLatestAppBuildsCommand);

            this.m_update_dmi_firmware_command = new DeveloperCommand(OnUpdateDmiFirmwareCommand);
            this.m_update_engine_firmware_command = new DeveloperCommand(OnUpdateEngineFirmwareCommand);
            this.m_update_host_firmware_command = new DeveloperCommand(OnUpdateHostFirmwareCommand);
            this.m_update_utility_apps_command = new DeveloperCommand(OnUpdateUtilityAppsCommand);

            // Initialise the worker threads.
            this.m_read_builds_worker.DoWork += new DoWorkEventHandler(StartReadingLatestConsoleAppBuilds);
            this.m_read_builds_worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ReadingLatestConsoleAppBuildsFinished);

            // Initialise the console app updater.
            this.m_console_app_updater = new ConsoleAppUpdater(this.m_solvavex_model);
            this.m_console_app_updater.consoleUpdateFinished += new EventHandler<ConsoleUpdateFinishedEventArgs>(this.OnConsoleUpdateFinished);

            // Inntialise the network interface.
            this.m_network_interface = new NetworkInterface(m_solvavex_model.ConsoleModel.ConsoleShortName, this.m_solvavex_model.ConsoleModel.ConsolePcManufacturer);
            this.m_network_interface.applyingAdapterSettingsStarted += new EventHandler(this.OnApplyingAdapterSettingsStarted);
            this.m_network_interface.applyingAdapterSettingsFinished += new EventHandler<ApplyAdapterSettingsFinishedArgs>(this.OnApplyingAdapterSettingsFinished);
            
            // Set up variables.
            this.IsBusy = false;
            // Each of these setters passes through OnPropertyChanged, which recomputes the derived
            // flags. Username is set to empty before Password is assigned, so the credential check
            // stops at Username.Length and never reads the still-null Password.
            this.OriginalIpAddress = "";
            this.OriginalSubnet = "";
            this.StaticNetworkSettingsStored = false;
            this.Username = "";
            this.Password = new SecureString();
            this.NetworkCredentialEntered = false;

            // New build.
            this.ConsoleAppBuilds = new List<ConsoleAppBuildInfo>();
        }

        // Methods.
        public void resetNetworkSettings()
        {
            // Restores the captured static settings only when nothing else is running and both
            // values are present. IsBusy is set here and cleared by
            // OnApplyingAdapterSettingsFinished, which also raises networkResetFinished.
            if (!this.IsBusy && this.OriginalIpAddress != "" && this.OriginalSubnet != "")
            {
                this.IsBusy = true;
                m_network_interface.SetNetworkAdapterSettings(this.OriginalIpAddress, this.OriginalSubnet, false);
            }
        }

        /// <summary>
        /// Runs on the worker thread, so the property changes it raises arrive off the UI thread.
        /// </summary>
        private void StartReadingLatestConsoleAppBuilds(object sender, DoWorkEventArgs e)
        {
            // Initialise
            this.IsBusy = true;
            int attempt = 0;
            // Clear empties the list instance that bindings may already hold before a new instance
            // replaces it.
            this.ConsoleAppBuilds.Clear();
            this.ConsoleAppBuilds = new List<ConsoleAppBuildInfo>();

            // Retries up to ten times until a non-empty list comes back. Every attempt, including
            // a successful one, is followed by a one-second sleep. For example, a server that
            // answers on the third try keeps IsBusy set for three reads plus three seconds.
            while (attempt < 10 && this.ConsoleAppBuilds.Count == 0)
            {
                // OnReadLatestAppBuildsCommand always passes a string, even an empty one, so runs
                // it starts take the filtered read.
                if (e.Argument is string)
                {
                    string filter = e.Argument as string;
                    this.ConsoleAppBuilds = BuildServerComs.ReadAndFilterBuildInformation(5000, filter);
                }
                else
                {
                    this.ConsoleAppBuilds = BuildServerComs.ReadBuildInformation(200);
                }

                attempt++;
                Thread.Sleep(1000);
            }
        }

        private void ReadingLatestConsoleAppBuildsFinished(object sender, RunWorkerCompletedEventArgs e)
        {
            this.IsBusy = false;
        }

        /// <summary>
        /// Requests DHCP and then polls the adapter up to ten times, one second apart. It returns
        /// true on the first poll that reports DHCP enabled and false after about ten seconds
        /// without it.
        /// </summary>
        private bool SetEthernetAdapterSettingsDHCP()
        {
            int attempt = 0;
            this.m_network_interface.SetEthernetAdapterSettingsDHCP();
            for (; attempt < 10; attempt++)
            {
                if (this.m_network_interface.GetEthernetDHCPEnabled())
                {
                    return true;
                }
                Thread.Sleep(1000);
            }
            return false;
        }

        /// <summary>
        /// Runs synchronously on the invoking thread and does not check or set IsBusy, so the
        /// polling wait blocks that thread.
        /// </summary>
        private void OnEnableDhcpCommand(object param)
        {
            ApplyDhcpSettingsFinishedArgs args = new ApplyDhcpSettingsFinishedArgs();
            args.success = false;
            args.message = "DHCP failed to enable.";

            // The static address is captured only while DHCP is still off. If DHCP is already on,
            // the previously stored values are kept.
            if (!this.m_network_interface.GetEthernetDHCPEnabled())
            {
                this.OriginalIpAddress = m_network_interface.GetEthernetIPAddress();
                this.OriginalSubnet = m_network_interface.GetEthernetSubnetMask();
            }

            // Short-circuit order matters: with nothing stored, the adapter is never touched. For
            // example, a first run with DHCP already enabled leaves OriginalIpAddress empty and
            // reports "DHCP failed to enable." at once.
            if (this.OriginalIpAddress != "" && this.OriginalSubnet != "" && this.SetEthernetAdapterSettingsDHCP())
            {
                args.success = true;
                args.message = "DHCP successfully enabled.";
                this.networkSetDhcpFinished(this, args);
            }
            else
            {
                this.networkSetDhcpFinished(this, args);
            }
        }

        private void OnReadLatestAppBuildsCommand(object param)
        {
            if (!this.IsBusy)
            {
                string filter = "";
                // Any non-string parameter, including null, means no filter.
                if (param is string)
                {
                    filter = param as string;
                }
                // IsBusy is set before RunWorkerAsync, and the gate above keeps a second start
                // from reaching a BackgroundWorker that is still running, which would throw.
                this.IsBusy = true;
                this.m_read_builds_worker.RunWorkerAsync(filter);
            }
        }
        
        private void OnInstallConsoleAppCommand(object param)
        {
            // Only a ConsoleAppBuildInfo parameter starts an install. IsBusy stays set until the
            // updater raises its completion and OnConsoleUpdateFinished clears it.
            if (!this.IsBusy && param is ConsoleAppBuildInfo)
            {
                ConsoleAppBuildInfo build_info = param as ConsoleAppBuildInfo;
                this.IsBusy = true;
                m_console_app_updater.StartConsoleUpdateAsync(build_info);
            }
        }

        // Firmware.
        private void OnUpdateDmiFirmwareCommand(object param)
        {
            // Each firmware command reads the short name at call time, so the destination follows
            // the console currently selected.
            string console_short_name = this.m_solvavex_model.ConsoleModel.ConsoleShortName;

            UpdateFirmware(DeveloperSettings.DeveloperUpdateFilePaths.ChessingtonNetworkDmiPath,
                DeveloperSettings.DeveloperUpdateFilePaths.GetLocalDmiPath(console_short_name));
        }

        private void OnUpdateEngineFirmwareCommand(object param)
        {
            string console_short_name = this.m_solvavex_model.ConsoleModel.ConsoleShortName;
            
            // Engine, host and utility updates open the same source folder and differ only in
            // destination.
            UpdateFirmware(DeveloperSettings.DeveloperUpdateFilePaths.ChessingtonNetworkEngineeringPath,
                DeveloperSettings.DeveloperUpdateFilePaths.GetLocalEnginePath(console_short_name));
        }

        private void OnUpdateHostFirmwareCommand(object param)
        {
            string console_short_name = this.m_solvavex_model.ConsoleModel.ConsoleShortName;

            UpdateFirmware(DeveloperSettings.DeveloperUpdateFilePaths.ChessingtonNetworkEngineeringPath,
                DeveloperSettings.DeveloperUpdateFilePaths.GetLocalHostPath(console_short_name));
        }

        private void OnUpdateUtilityAppsCommand(object param)
        {
            string console_short_name = this.m_solvavex_model.ConsoleModel.ConsoleShortName;

            UpdateFirmware(DeveloperSettings.DeveloperUpdateFilePaths.ChessingtonNetworkEngineeringPath,
                DeveloperSettings.DeveloperUpdateFilePaths.GetLocalRootPath(console_short_name));
        }

        /// <summary>
        /// Maps the share to X: with the entered credentials, lets the user pick files starting in
        /// the source folder, copies each one into the destination with overwrite on, then unmaps
        /// the share and reports through firmwareUpdateFinished. It does not check or set IsBusy.
        /// </summary>
        private void UpdateFirmware(string initial_source_directory, string destination_directory)
        {
            GenericCommandFinishedEventArgs command_finished_event_args = new GenericCommandFinishedEventArgs();
            command_finished_event_args.success = false;

            try
            {
                // PSCredential is built so GetNetworkCredential can return the SecureString
                // password as plain text for the command line.
                PSCredential psc = new PSCredential(this.Username, this.Password);

                // Doubling each single quote keeps apostrophes literal inside PowerShell's
                // single-quoted strings.
                Scripts.RunPowerShellCommand("New-SmbMapping -LocalPath 'X:' -RemotePath \\\\fileserver.example\\Engineering" +
                    " -UserName '" + psc.UserName.Replace("'", "''") + "'" +
                    " -Password '" + psc.GetNetworkCredential().Password.Replace("'", "''") + "'");

                int successful = 0;

                OpenFileDialog file_browser = new OpenFileDialog();
                file_browser.InitialDirectory = initial_source_directory;
                file_browser.Multiselect = true;
                file_browser.Title = "Choose files to copy to " + destination_directory;

                // File.Exists checks only FileName, the first selected file. Each file is checked
                // again inside the loop.
                if (file_browser.ShowDialog() == DialogResult.OK && File.Exists(file_browser.FileName))
                {
                    foreach (string file in file_browser.FileNames)
                    {                      
                        FileInfo file_info = new FileInfo(file);
                        // The destination is built by plain concatenation, so
                        // destination_directory must end with a path separator.
                        FileInfo destination_file_info = new FileInfo(destination_directory + file_info.Name);
                        if (file_info.Exists && file_info.CopyTo(destination_file_info.FullName, true).Exists)
                        {
                            successful++;
                        }
                    }
                }

                // The share is unmapped whether or not any file was chosen or copied.
                Scripts.RunPowerShellCommand("Remove-SmbMapping -LocalPath 'X:' -Force");

                // Success requires every selected file to be copied. For example, 2 of 3 gives
                // success false with "Successfully updated 2/3 files". A cancelled dialog, or no
                // copies at all, leaves success false and the message unset.
                if (file_browser.FileNames.Length != 0 && successful > 0)
                {
                    command_finished_event_args.success = (successful == file_browser.FileNames.Length);
                    command_finished_event_args.message = "Successfully updated " + successful + "/" + file_browser.FileNames.Length + " files";
                }
                
                this.firmwareUpdateFinished(this, command_finished_event_args);

            }
            catch (Exception ex)
            {
                // Any thrown failure, including from mapping the share or a copy, is reported
                // through the same event with the exception text, once the share is unmapped.
                Scripts.RunPowerShellCommand("Remove-SmbMapping -LocalPath 'X:' -Force");
                command_finished_event_args.success = false;
                command_finished_event_args.message = ex.Message;
                this.firmwareUpdateFinished(this, command_finished_event_args);
            }
        }

        private void OnConsoleUpdateFinished(object sender, ConsoleUpdateFinishedEventArgs args)
        {      
            // IsBusy is cleared before the args are forwarded unchanged, so subscribers already
            // see the model as idle.
            this.IsBusy = false;
            this.consoleUpdateFinished(this, args);
        }

        public void OnApplyingAdapterSettingsStarted(object sender, EventArgs e)
        {
            this.IsBusy = true;
        }

        private void OnApplyingAdapterSettingsFinished(object sender, ApplyAdapterSettingsFinishedArgs e)
        {
            this.IsBusy = false;
            this.networkResetFinished(this, e);
        }

        // Properties.
        protected void OnPropertyChanged(string propertyName)
        {
            // After notifying listeners, this recomputes the derived flags. Their setters call
            // back in with names that match neither branch, so the recursion stops after one
            // level.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }

            if (propertyName == "Username" || propertyName == "Password")
            {
                this.NetworkCredentialEntered = this.Username.Length > 0 && this.Password.Length > 0;
            }
            else if (propertyName == "OriginalIpAddress" || propertyName == "OriginalSubnet")
            {
                this.StaticNetworkSettingsStored = this.OriginalIpAddress != "" && this.OriginalSubnet != "";
            }
        }

        /// <summary>
        /// Unlike the ConsoleModel setters, these setters raise a change on every assignment, even
        /// when the value is the same.
        /// </summary>
        public bool IsBusy
        {
            get { return this.is_busy; }

            set
            {
                this.is_busy = value;
                OnPropertyChanged("IsBusy");
            }
        }

        /// <summary>
        /// Only replacing the list raises a change. Changes made in place, such as Clear, notify
        /// nobody.
        /// </summary>
        public List<ConsoleAppBuildInfo> ConsoleAppBuilds
        {
            get { return m_console_app_builds; }

            set 
            {
                this.m_console_app_builds = value;
                OnPropertyChanged("ConsoleAppBuilds");
            }
        }

        public string OriginalIpAddress
        {
            get { return this.original_ip_address; }

            set
            {
                this.original_ip_address = value;
                OnPropertyChanged("OriginalIpAddress");
            }
        }


        public string OriginalSubnet
        {
            get { return this.original_sub_net; }

            set
            {
                this.original_sub_net = value;
                OnPropertyChanged("OriginalSubnet");
            }
        }

        public string Username
        {
            get { return this.user_name; }

            set
            {
                this.user_name = value;
                OnPropertyChanged("Username");
            }
        }

        /// <summary>
        /// Only replacing the SecureString instance updates NetworkCredentialEntered. Characters
        /// appended to the existing instance leave the flag as it was.
        /// </summary>
        public SecureString Password
        {
            get { return this.password; }

            set
            {
                this.password = value;
                OnPropertyChanged("Password");
            }
        }

        public bool NetworkCredentialEntered
        {
            get { return this.network_credential_entered; }

            set
            {
                this.network_credential_entered = value;
                OnPropertyChanged("NetworkCredentialEntered");
            }
        }
        
        public bool StaticNetworkSettingsStored
        {
            get { return this.static_network_settings_stored; }

            set
            {
                this.static_network_settings_stored = value;
                OnPropertyChanged("StaticNetworkSettingsStored");
            }
        }

        /// <summary>
        /// Computed on every read from the current short name, with no change notification when the
        /// name changes.
        /// </summary>
        public string DmiFirmwareDestinationPath
        {
            get { return DeveloperSettings.DeveloperUpdateFilePaths.GetLocalDmiPath(m_solvavex_model.ConsoleModel.ConsoleShortName); }
        }

        public string EngineFirmwareDestinationPath
        {
            get { return DeveloperSettings.DeveloperUpdateFilePaths.GetLocalEnginePath(m_solvavex_model.ConsoleModel.ConsoleShortName); }
        }

        public string HostFirmwareDestinationPath
        {
            get { return DeveloperSettings.DeveloperUpdateFilePaths.GetLocalHostPath(m_solvavex_model.ConsoleModel.ConsoleShortName); }
        }

        public string UtilityAppsDestinationPath
        {
            get { return DeveloperSettings.DeveloperUpdateFilePaths.GetLocalRootPath(m_solvavex_model.ConsoleModel.ConsoleShortName); }
        }

        public ICommand UpdateDmiFirmwareCommand
        {
            get { return this.m_update_dmi_firmware_command; }
        }

        public ICommand UpdateEngineFirmwareCommand
        {
            get { return this.m_update_engine_firmware_command; }
        }

        public ICommand UpdateHostFirmwareCommand
        {
            get { return this.m_update_host_firmware_command; }
        }

        public ICommand UpdateUtilityAppsCommand
        {
            get { return this.m_update_utility_apps_command; }
        }

        public ICommand EnableDhcpCommand
        {
            get { return this.m_enable_dhcp_command; }
        }

        public ICommand InstallConsoleAppCommand
        {
            get { return this.m_install_console_app_command; }
        }

        public ICommand ReadLatestAppBuildsCommand
        {
            get { return this.m_read_latest_app_builds_command; }
        }
    }
}
