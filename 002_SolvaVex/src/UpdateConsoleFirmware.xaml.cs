/*
 * Hosts the console firmware update panel, using the shared model as its binding source. It passes
 * the typed password on to the developer settings, and shows each finished update's message in a
 * dialog coloured like the console.
 */
using SolvaVex.ViewModel;
using System;
using System.Security;
using System.Windows;
using System.Windows.Controls;

namespace SolvaVex
{
    public partial class UpdateConsoleFirmware : UserControl
    {
        private ViewModel.SolvaVexModel m_solvavex_model;
        public UpdateConsoleFirmware(ViewModel.SolvaVexModel solvavex_model)
        {
            this.m_solvavex_model = solvavex_model;
            this.DataContext = this.m_solvavex_model;
            // The handler is attached in the constructor, so every finished update reported by the
            // developer settings reaches this control.
            this.m_solvavex_model.DeveloperSettingsModel.firmwareUpdateFinished += OnFirmwareUpdateFinished;
            InitializeComponent();
        }

        private void PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (this.DataContext != null && sender is PasswordBox)
            {
                // Passes the SecurePassword rather than a plain string, so the password text never
                // goes through a string here.
                this.m_solvavex_model.DeveloperSettingsModel.Password = (sender as PasswordBox).SecurePassword;
            }
        }

        private void OnFirmwareUpdateFinished(object sender, ViewModel.GenericCommandFinishedEventArgs args)
        {
            // A null message means the update has nothing to report, so no dialog is shown.
            if(args.message != null)
            {
                ShowMessageBox(args.message);
            }
        }

        private void ShowMessageBox(string message)
        {
            CustomMessageBox.ButtonColour message_box_colour = new CustomMessageBox.ButtonColour(
                    m_solvavex_model.ConsoleModel.ConsoleColour,
                    m_solvavex_model.ConsoleModel.ConsoleButtonOverColour,
                    m_solvavex_model.ConsoleModel.ConsoleButtonFocusColour
                );

            Action create_message_box = () => { CustomMessageBox.Show("Developer Menu", message, message_box_colour, CustomMessageBox.MessageBoxType.Ok); };
            // Invoke runs the modal dialog on the UI thread and blocks the calling thread until
            // the user closes it.
            Dispatcher.Invoke(create_message_box);
        }
    }
}
