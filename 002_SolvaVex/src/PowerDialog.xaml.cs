using System;
using System.Windows;
using System.Windows.Controls;

namespace SolvaVex
{
    /// <summary>
    /// Restart or shut down the device: SolvaVex ends with the code that asks the system around it
    /// to do so.
    /// </summary>
    public partial class PowerDialog : UserControl
    {
        public event EventHandler cancelled;

        public PowerDialog()
        {
            InitializeComponent();
        }

        private void OnRestartClicked(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown((int)App.QuantumExitCodes.RestartDevice);
        }

        private void OnShutDownClicked(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown((int)App.QuantumExitCodes.ShutdownDevice);
        }

        private void OnCancelClicked(object sender, RoutedEventArgs e)
        {
            cancelled?.Invoke(this, EventArgs.Empty);
        }
    }
}
