using System;
using System.Windows;
using System.Windows.Controls;
using SolvaVex.Common;
using SolvaVex.Core.Developer;
using SolvaVex.ViewModel;

namespace SolvaVex
{
    /// <summary>
    /// The shell's home screen: one button per panel, each opening it in the content window that
    /// covers the whole window.
    /// </summary>
    public partial class MainWindow : Window
    {
        private SolvaVexModel m_solvavex_model;

        /// <summary>
        /// The first command-line argument is the console type in hex, read as NotificationManager
        /// reads it: a bad or undefined value gives Unknown.
        /// </summary>
        public MainWindow()
        {
            string[] args = Environment.GetCommandLineArgs();
            m_solvavex_model = new SolvaVexModel(ConsoleDefines.ParseConsoleType(args.Length > 1 ? args[1] : "0x00"));
            DataContext = m_solvavex_model;
            InitializeComponent();
        }

        private void OnViewButtonClicked(object sender, RoutedEventArgs e)
        {
            switch ((ContentWindow.Views)Enum.Parse(typeof(ContentWindow.Views), (string)((Button)sender).Tag))
            {
                case ContentWindow.Views.NetworkSettings:
                    content_window.OpenNetworkSettings(m_solvavex_model);
                    break;
                case ContentWindow.Views.Power:
                    content_window.OpenPowerView();
                    break;
                case ContentWindow.Views.SystemSettings:
                    content_window.OpenSystemSettings(m_solvavex_model);
                    break;
                case ContentWindow.Views.SystemInfo:
                    content_window.OpenSystemInfo(m_solvavex_model,
                        DeveloperSettings.DeveloperUpdateFilePaths.GetLocalRootPath(m_solvavex_model.ConsoleModel.ConsoleShortName) +
                        m_solvavex_model.ConsoleModel.ConsoleExeName);
                    break;
                case ContentWindow.Views.Developer:
                    content_window.OpenDeveloperMenu(m_solvavex_model);
                    break;
            }

            // The content window takes the keyboard so that Escape closes it.
            content_window.Focus();
        }

        private void OnContentWindowClosed(object sender, EventArgs e)
        {
            network_settings_button.Focus();
        }
    }
}
