/*
 * Hosts the system settings page, binding it to SystemSettingsViewModel and passing UI events and
 * window lifecycle on to that view model. On close it offers a restart when display settings were
 * applied.
 */
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

using SolvaVex.Core.Network;
using SolvaVex.Common;
using SolvaVex.ViewModel;


namespace SolvaVex
{
    /// <summary>
    /// Interaction logic for SystemSettings.xaml
    /// </summary>
    public partial class SystemSettings : UserControl
    {
        private SystemSettingsViewModel m_viewModel;
        private CustomMessageBox.ButtonColour m_message_box_colour;

        public SystemSettings(SolvaVexModel solvavex_model, ContentWindow parent_content_window)
        {
            m_viewModel = solvavex_model.SystemSettingsViewModel;
            this.DataContext = m_viewModel;

           this.m_message_box_colour = new CustomMessageBox.ButtonColour
           (
              solvavex_model.ConsoleModel.ConsoleColour,
              solvavex_model.ConsoleModel.ConsoleButtonOverColour,
              solvavex_model.ConsoleModel.ConsoleButtonFocusColour
           );

           if (parent_content_window != null)
            {
                // Lets the view model react when the hosting content window closes; with no parent
                // window nothing is attached.
                parent_content_window.WindowClosed += m_viewModel.OnContentWindowClosed;
            }

            InitializeComponent();

            // command to setup the system updater
            if (this.m_viewModel.ConfigureUpdateCommand?.CanExecute(null) == true)
            {
                this.m_viewModel.ConfigureUpdateCommand.Execute(null);
            }

            // will detect when the settings tab is made visible - make sure system update is running
            this.IsVisibleChanged += m_viewModel.OnVisibleChanged; 
        }

        private void OnMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (this.m_viewModel.MouseDownCommand?.CanExecute(null) == true)
            {
                this.m_viewModel.MouseDownCommand.Execute(null);
            }
        }

        /// <summary>
        /// Returns false whenever display settings were applied, whether or not the user accepted
        /// the restart, and true otherwise. A yes answer asks the view model to restart the shell.
        /// </summary>
        public bool OnClosing()
        {
            bool restart = false;
            if (         m_viewModel.DisplaySettingsApplied)
            {
                // check for resolution was changed
                this.Dispatcher.Invoke(() => { restart = CustomMessageBox.Show("Display Settings", "SolvaVex requires a restart, restart now?", this.m_message_box_colour, CustomMessageBox.MessageBoxType.YesNo); });
            }

            if(restart)
            {
                m_viewModel.NotifyAppRestart(App.QuantumExitCodes.RestartShell);
            }

            return !m_viewModel.DisplaySettingsApplied;
        }
    }
}
