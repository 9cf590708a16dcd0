using SolvaVex.Common;
using System;
using System.Windows;

namespace NotificationManager
{
    public partial class App : Application
    {
        /// <summary>
        /// Argument 0 is the message text and argument 1 is the console type in hex. Bad or
        /// undefined values fall back to Unknown without failing.
        /// </summary>
        private void OnStartUp(object sender, StartupEventArgs e)
        {
            string notification_text = (e.Args.Length > 0) ? e.Args[0] : "";
            ConsoleDefines.ConsoleType console_type = ConsoleDefines.ConsoleType.Unknown;
            try
            {
                // Base 16 accepts an optional "0x" prefix, so "0x5100E1" and "5100E1" both parse
                // to Quantum225.
                int arg_consoletype = Convert.ToInt32(e.Args.Length > 1 ? e.Args[1] : "0x00", 16);
                if (Enum.IsDefined(typeof(ConsoleDefines.ConsoleType), arg_consoletype))
                {
                    console_type = (ConsoleDefines.ConsoleType)arg_consoletype;
                }
            }
            catch (Exception)
            {
            }

            MainWindow window = new MainWindow(notification_text, console_type);
            window.Show();
        }
    }
}
