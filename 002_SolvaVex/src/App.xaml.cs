using System;
using System.Windows;
using System.Windows.Threading;

namespace SolvaVex {
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application {
        /// <summary>
        /// The surrounding system reads these exit codes to decide what to do next.
        /// </summary>
        public enum QuantumExitCodes {
            RestartShell = 10,
            DoNothing = 11,
            RestartDevice = 12,
            ShutdownDevice = 13
        }

        /// <summary>
        /// A base function for exception handling across the whole application.
        /// </summary>
        /// <remarks>Will always present dialog window asking to restart the app/console or abort the operation.</remarks>
        private void ApplicationExceptionHandler(object sender, DispatcherUnhandledExceptionEventArgs e) {
            try {
                MessageBoxResult messageBoxResult = MessageBox.Show("An unexpected error occurred.\nRestart SolvaVex ('Yes') or restart the console ('No')?\nClick 'Cancel' to ignore and continue.", "Error", MessageBoxButton.YesNoCancel);
                switch (messageBoxResult) {
                    case MessageBoxResult.Yes:
                        //Restart SolvaVex
                        Shutdown((int)QuantumExitCodes.RestartShell);
                        break;
                    case MessageBoxResult.No:
                        //Restart console
                        Shutdown((int)QuantumExitCodes.RestartDevice);
                        break;
                    // Closing the dialog without choosing also returns Cancel.
                    case MessageBoxResult.Cancel:
                        //Ignore and continue
                        break;
                }
            } catch (Exception) {
                // If the dialog itself fails, the device restart is requested.
                Shutdown((int)QuantumExitCodes.RestartDevice);
            }

            // Marking the exception handled stops WPF from terminating the process, so Cancel
            // keeps the app running and Yes or No exit with their chosen code.
            e.Handled = true;
        }
    }
}
