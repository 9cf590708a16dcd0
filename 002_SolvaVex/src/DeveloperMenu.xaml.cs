/*
 * Hosts the developer tools panel, bound to the shared SolvaVexModel. Console update, network
 * reset and DHCP completion events from the developer settings model each end in a themed message
 * box. Two toggle buttons switch the content area between a console app update view and a firmware
 * update view.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Collections.Generic;
using System.IO.Compression;
using SolvaVex.ViewModel;
using SolvaVex.Core.Developer;
using SolvaVex.Core.Network;

namespace SolvaVex
{
    /// <summary>
    /// Interaction logic for DeveloperMenu.xaml
    /// </summary>
    public partial class DeveloperMenu : UserControl
    {
        private SolvaVexModel m_solvavex_model;
        /// <summary>
        /// These two views are created on first selection and kept, so switching back shows the
        /// same instance with its state intact.
        /// </summary>
        private UpdateConsoleApp m_update_console_app_view;
        private UpdateConsoleFirmware m_update_console_firmware_view;
        
        public DeveloperMenu(SolvaVexModel solvavex_model)
        {
            m_solvavex_model = solvavex_model;
            m_solvavex_model.DeveloperSettingsModel.consoleUpdateFinished += OnConsoleUpdateFinished;
            m_solvavex_model.DeveloperSettingsModel.networkResetFinished += OnNetworkResetFinished;
            m_solvavex_model.DeveloperSettingsModel.networkSetDhcpFinished += OnNetworkSetDhcpFinished;
            this.DataContext = m_solvavex_model;
            // initialise runs before InitializeComponent, so the build list is already set to an
            // empty list when the XAML is built.
            initialise();
            InitializeComponent();
        }
        
        public void initialise () {
            m_solvavex_model.DeveloperSettingsModel.ConsoleAppBuilds = new List<ConsoleAppBuildInfo>();
        }
        
        void ResetNetworkButtonClicked(object sender, RoutedEventArgs e)
        {
            m_solvavex_model.DeveloperSettingsModel.resetNetworkSettings();
            // This message appears as soon as the reset is requested and uses OriginalIpAddress as
            // read at that moment. OnNetworkResetFinished later shows the outcome message
            // separately.
            ShowMessageBox("Reset Network Settings to " + m_solvavex_model.DeveloperSettingsModel.OriginalIpAddress);
        }
        
        void OnConsoleUpdateFinished(object sender, ConsoleUpdateFinishedEventArgs args)
        {
            if (args.success)
            {
                 // For example, branch main with build number 42 shows "branch: main Revision:
                 // #42".
                 ShowMessageBox("Successfully updated console app to branch: " + args.build_branch + " Revision: #" + args.build_number);
            }
            else
            {
                ShowMessageBox(args.error);
            }
        }

        void OnNetworkResetFinished(object sender, ApplyAdapterSettingsFinishedArgs args)
        {
            ShowMessageBox(args.message);
        }
        
        void OnNetworkSetDhcpFinished(object sender, ApplyDhcpSettingsFinishedArgs args)
        {
            ShowMessageBox(args.message);
        }
        
        void ShowMessageBox(string message)
        {
            // The colours are read from the console model on each call, so the box follows the
            // current console theme.
            CustomMessageBox.ButtonColour message_box_colour = new CustomMessageBox.ButtonColour(m_solvavex_model.ConsoleModel.ConsoleColour,
                    m_solvavex_model.ConsoleModel.ConsoleButtonOverColour,
                    m_solvavex_model.ConsoleModel.ConsoleButtonFocusColour);
            // Dispatcher.Invoke runs the box on this control's thread and waits until it closes,
            // so completion handlers raised on other threads can call this.
            this.Dispatcher.Invoke(() =>
            {
                CustomMessageBox.Show("Developer Menu", message, message_box_colour, CustomMessageBox.MessageBoxType.Ok);
            });
        }

        void OnConsoleAppViewButtonClicked(object sender, RoutedEventArgs e)
        {
            // Both toggle states are set here, so only the selected view's button stays checked.
            update_console_app_view_button.IsChecked = true;
            update_console_firmware_view_button.IsChecked = false;
            if (m_update_console_app_view == null)
            {
                m_update_console_app_view = new UpdateConsoleApp(m_solvavex_model);
                // The size is copied from content_control only when the view is created.
                m_update_console_app_view.Width = content_control.Width;
                m_update_console_app_view.Height = content_control.Height;
            }
            content_control.Content = m_update_console_app_view;
        }

        void OnConsoleFirmwareViewButtonClicked(object sender, RoutedEventArgs e)
        {
            update_console_firmware_view_button.IsChecked = true;
            update_console_app_view_button.IsChecked = false;

            if (m_update_console_firmware_view == null)
            {
                m_update_console_firmware_view = new UpdateConsoleFirmware(m_solvavex_model);
                m_update_console_firmware_view.Width = content_control.Width;
                m_update_console_firmware_view.Height = content_control.Height;
            }
            content_control.Content = m_update_console_firmware_view;
        }
    }
}
