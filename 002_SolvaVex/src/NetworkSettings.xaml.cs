/*
 * Lets the user see and change the console's Ethernet IP address and subnet mask, and tracks the
 * engine's address alongside them. A NetworkInterface does the work: its started and finished
 * events toggle ProcessingNetworkSettings and fill the NetworkSettingsModel. In that model each
 * address has a Received value read from the system and a Current value that Apply sends to the
 * adapter. On load the page offers to unlock a locked system, reads the adapter and queries the
 * engine. OnClosing and the lock button offer to re-enable the write filter and raise
 * RequestApplicationRestart.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using SolvaVex.ViewModel;
using SolvaVex.Core.Network;

namespace SolvaVex
{
    /// <summary>
    /// Interaction logic for NetworkSettings.xaml
    /// </summary>
    public partial class NetworkSettings : UserControl
    {
        /// <summary>
        /// Raised with exit code RestartDevice only after the write filter state has been changed
        /// successfully; the restart itself is left to the subscriber.
        /// </summary>
        public event EventHandler<RequestApplicationRestartArgs> RequestApplicationRestart;

        private NetworkInterface m_network_interface;
        private SolvaVexModel m_model;
        /// <summary>
        /// Built once from the console colours and reused for every message box on this page.
        /// </summary>
        private CustomMessageBox.ButtonColour m_message_box_colour;

        public NetworkSettings(SolvaVexModel solvavex_model)
        {
            InitializeComponent();

            m_model = solvavex_model;
            // All events are wired here, before OnLoaded starts the first query.
            m_network_interface = new NetworkInterface(m_model.ConsoleModel.ConsoleShortName, m_model.ConsoleModel.ConsolePcManufacturer);
            m_network_interface.queryingEngineSettingsStarted += OnQueryingEngineSettingsStarted;
            m_network_interface.queryingEngineSettingsFinished += OnQueryingEngineSettingsFinished;
            m_network_interface.applyingEngineSettingsFinished += OnApplyingEngineSettingsFinished;
            m_network_interface.applyingAdapterSettingsStarted += OnApplyingAdapterSettingsStarted;
            m_network_interface.applyingAdapterSettingsFinished += OnApplyingAdapterSettingsFinished;
            this.DataContext = m_model;
            m_message_box_colour = new CustomMessageBox.ButtonColour(
                    m_model.ConsoleModel.ConsoleColour,
                    m_model.ConsoleModel.ConsoleButtonOverColour,
                    m_model.ConsoleModel.ConsoleButtonFocusColour);
        }

        void OnLoaded(object sender, RoutedEventArgs e)
        {
            // On a locked system the user can choose to disable UWF and request a restart. After
            // No, or if unlocking fails, the page still goes on to load below.
            if (m_model.SystemSettingsViewModel.SystemLocked)
            {
                if (CustomMessageBox.Show("System Locked", "System is currently locked; unlock and restart?", m_message_box_colour, CustomMessageBox.MessageBoxType.YesNo))
                {
                    if (Scripts.DisableUWF())
                    {
                        var args = new RequestApplicationRestartArgs();
                        args.exit_code = App.QuantumExitCodes.RestartDevice;
                        RequestApplicationRestart(this, args);
                    }
                    else
                    {
                        CustomMessageBox.Show("System Configuration", "Failed to unlock System Settings.", m_message_box_colour, CustomMessageBox.MessageBoxType.Ok);
                    }
                }
            }
            
            m_model.NetworkSettingsModel.ReceivedIPAddress = m_network_interface.GetEthernetIPAddress();
            m_model.NetworkSettingsModel.ReceivedSubnetMask = m_network_interface.GetEthernetSubnetMask();
            // Received and Current start out equal, so the form opens showing the adapter's live
            // settings.
            m_model.NetworkSettingsModel.CurrentIPAddress = m_model.NetworkSettingsModel.ReceivedIPAddress;
            m_model.NetworkSettingsModel.CurrentSubnetMask = m_model.NetworkSettingsModel.ReceivedSubnetMask;

            // The engine address arrives later, in OnQueryingEngineSettingsFinished; until then
            // ProcessingNetworkSettings stays true.
            m_network_interface.QueryEngineNetworkSettings();
        }

        void OnNetworkSettingsApplyClick(object sender, RoutedEventArgs e)
        {
            // The result is reported through OnApplyingAdapterSettingsStarted and
            // OnApplyingAdapterSettingsFinished.
            m_network_interface.SetNetworkAdapterSettings(
                m_model.NetworkSettingsModel.CurrentIPAddress,
                m_model.NetworkSettingsModel.CurrentSubnetMask, true
            );
        }

        public void OnQueryingEngineSettingsStarted(object sender, EventArgs e)
        {
            m_model.NetworkSettingsModel.ProcessingNetworkSettings = true;
        }

        public void OnQueryingEngineSettingsFinished(object sender, QueryEngineSettingsFinishedArgs args)
        {
            // The busy flag is cleared whether or not the query succeeded. A failed query leaves
            // both engine addresses unchanged.
            m_model.NetworkSettingsModel.ProcessingNetworkSettings = false;
            if (args.success)
            {
                m_model.NetworkSettingsModel.ReceivedEngineIPAddress = args.ip_address;
                m_model.NetworkSettingsModel.CurrentEngineIPAddress = m_model.NetworkSettingsModel.ReceivedEngineIPAddress;
            }
        }

        public void OnApplyingEngineSettingsFinished(object sender, ApplyEngineSettingsFinishedArgs args)
        {
            string guessedEngineAddress = "";
            try
            {
                if (args.success)
                {
                    string[] parts = m_model.NetworkSettingsModel.CurrentIPAddress.Split(new char[] {'.'});
                    // Only a four-part dotted address is used. byte.Parse throws on a last part
                    // that is not a number from 0 to 255, and the empty catch then leaves the
                    // guess empty.
                    if (parts.Length == 4)
                    {
                        byte ip = byte.Parse(parts[3]);
                        guessedEngineAddress = parts[0] + "." + parts[1] + "." + parts[2] + ".";
                        guessedEngineAddress += (ip + 1).ToString();
                    }
                }
            }
            catch (Exception){}

            // ReceivedEngineIPAddress takes the guess only while it is still empty.
            // CurrentEngineIPAddress always takes the guess, which is empty when args.success is
            // false or parsing failed.
            if (m_model.NetworkSettingsModel.ReceivedEngineIPAddress == "")
            {
                m_model.NetworkSettingsModel.ReceivedEngineIPAddress = guessedEngineAddress;
            }
            m_model.NetworkSettingsModel.CurrentEngineIPAddress = guessedEngineAddress;
        }

        public void OnApplyingAdapterSettingsStarted(object sender, EventArgs e)
        {
            m_model.NetworkSettingsModel.ProcessingNetworkSettings = true;
        }

        public void OnApplyingAdapterSettingsFinished(object sender, ApplyAdapterSettingsFinishedArgs e)
        {
            try
            {
                m_model.NetworkSettingsModel.ProcessingNetworkSettings = false;
                // Success is checked by reading the adapter again and comparing it with the
                // requested Current values, in addition to e.success.
                bool success = (m_network_interface.GetEthernetIPAddress() == m_model.NetworkSettingsModel.CurrentIPAddress &&
                                m_network_interface.GetEthernetSubnetMask() == m_model.NetworkSettingsModel.CurrentSubnetMask);
                // A reported failure shows its own message, and a mismatch shows a generic one.
                // Only a full match refreshes the Received values and sets NetworkSettingsApplied.
                if (!e.success)
                {
                    // Dispatcher.Invoke shows the box on the control's thread, so this handler
                    // also works when raised from another thread.
                    this.Dispatcher.Invoke(() =>
                    {
                        CustomMessageBox.Show("Network Settings", e.message, m_message_box_colour, CustomMessageBox.MessageBoxType.Ok);
                    });
                    m_model.NetworkSettingsModel.NetworkSettingsApplied = false;
                }
                else if (!success)
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        CustomMessageBox.Show("Network Settings", "Failed to apply new network settings.", m_message_box_colour, CustomMessageBox.MessageBoxType.Ok);
                    });
                    m_model.NetworkSettingsModel.NetworkSettingsApplied = false;
                }
                else
                {
                    m_model.NetworkSettingsModel.ReceivedIPAddress = m_network_interface.GetEthernetIPAddress();
                    m_model.NetworkSettingsModel.ReceivedSubnetMask = m_network_interface.GetEthernetSubnetMask();
                    m_model.NetworkSettingsModel.CurrentIPAddress = m_model.NetworkSettingsModel.ReceivedIPAddress;
                    m_model.NetworkSettingsModel.CurrentSubnetMask = m_model.NetworkSettingsModel.ReceivedSubnetMask;
                    m_model.NetworkSettingsModel.NetworkSettingsApplied = true;
                }
            }
            catch (Exception){}
        }

        void OnKeyDown(object sender, KeyEventArgs e)
        {
            // Pressing Return applies the settings the same way as the Apply button.
            if (e.Key == Key.Return)
            {
                m_network_interface.SetNetworkAdapterSettings(
                    m_model.NetworkSettingsModel.CurrentIPAddress,
                    m_model.NetworkSettingsModel.CurrentSubnetMask, true
                );
            }
        }

        public bool IsSystemLocked()
        {
            return m_model.SystemSettingsViewModel.SystemLocked;
        }

        /// <summary>
        /// Returns whether the page may close. Once settings are applied, closing is allowed
        /// whatever the answer to the lock prompt. Unapplied changes close only on a Yes to
        /// discard.
        /// </summary>
        public bool OnClosing()
        {
            bool can_close = true;
            // Applied settings take priority: the discard prompt is reached only when nothing was
            // applied but NetworkSettingsChanged is true.
            if (m_model.NetworkSettingsModel.NetworkSettingsApplied)
            {
                bool lock_and_restart_requested = false;
                this.Dispatcher.Invoke(() =>
                {
                    lock_and_restart_requested = CustomMessageBox.Show("Network Settings", "Network settings have been applied.\nRestart console and lock system (recommended)?", m_message_box_colour, CustomMessageBox.MessageBoxType.YesNo);
                });

                if (lock_and_restart_requested)
                {
                    // A restart is requested only when EnableUWF reports that the filter is set
                    // for the next boot. If locking fails, an error box is shown and closing still
                    // proceeds.
                    if (Scripts.EnableUWF())
                    {
                        var args = new RequestApplicationRestartArgs();
                        args.exit_code = App.QuantumExitCodes.RestartDevice;
                        RequestApplicationRestart(this, args);
                    }
                    else
                    {
                        this.Dispatcher.Invoke(() =>
                        {
                            CustomMessageBox.Show("System Configuration", "Failed to lock System Settings.", m_message_box_colour, CustomMessageBox.MessageBoxType.Ok);
                        });
                    }
                }
            }
            else if (m_model.NetworkSettingsModel.NetworkSettingsChanged)
            {
                this.Dispatcher.Invoke(() =>
                {
                    can_close = CustomMessageBox.Show("Network Settings", "Changes have not been applied. Discard?", m_message_box_colour, CustomMessageBox.MessageBoxType.YesNo);
                });
            }

            if (can_close)
            {
                // Every address and NetworkSettingsEdited are reset on the shared model, so no
                // values carry over to the next time the page is shown.
                m_model.NetworkSettingsModel.CurrentIPAddress = "";
                m_model.NetworkSettingsModel.CurrentEngineIPAddress = "";
                m_model.NetworkSettingsModel.CurrentSubnetMask = "";
                m_model.NetworkSettingsModel.ReceivedIPAddress = "";
                m_model.NetworkSettingsModel.ReceivedEngineIPAddress = "";
                m_model.NetworkSettingsModel.ReceivedSubnetMask = "";
                m_model.NetworkSettingsModel.NetworkSettingsEdited = false;
            }
            return can_close;
        }

        void OnLockAndRestartClick(object sender, RoutedEventArgs e)
        {
            // The two messages differ only in wording; both lead to the same lock-and-restart
            // flow.
            string message = m_model.NetworkSettingsModel.NetworkSettingsApplied ?
                "Network settings have been applied.\nRestart console and lock system? (recommended)" :
                "No new settings applied.\nAre you sure you want to lock and restart?";
            ShowLockAndRestartPrompt(message);
        }

        /// <summary>
        /// This follows the same lock-and-restart steps as OnClosing, but a No or a failed lock
        /// simply returns.
        /// </summary>
        private void ShowLockAndRestartPrompt(string message) {
            bool lock_and_restart_requested = false;
            this.Dispatcher.Invoke(() =>
            {
                lock_and_restart_requested = CustomMessageBox.Show("Network Settings", message, m_message_box_colour, CustomMessageBox.MessageBoxType.YesNo);
            });

            if (lock_and_restart_requested)
            {
                if (Scripts.EnableUWF())
                {
                    var args = new RequestApplicationRestartArgs();
                    args.exit_code = App.QuantumExitCodes.RestartDevice;
                    RequestApplicationRestart(this, args);
                }
                else
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        CustomMessageBox.Show("System Configuration", "Failed to lock System Settings.", m_message_box_colour, CustomMessageBox.MessageBoxType.Ok);
                    });
                }
            }
        }
    }
}
