/*
 * Reads the message text and a hex console type from the command line and opens the notification
 * window.
 */
using SolvaVex.Common;
using System;
using System.Windows;

namespace NotificationManager
{
    public partial class App : Application
    {
        private void OnStartUp(object sender, StartupEventArgs e)
        {
            string notification_text = (e.Args.Length > 0) ? e.Args[0] : "";
            // A missing type defaults to "0x00", which parses to Unknown.
            ConsoleDefines.ConsoleType console_type = ConsoleDefines.ParseConsoleType(e.Args.Length > 1 ? e.Args[1] : "0x00");

            MainWindow window = new MainWindow(notification_text, console_type);
            window.Show();
        }
    }
}
