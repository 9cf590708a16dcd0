using SolvaVex.ViewModel;
using System;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace SolvaVex
{
    public partial class ContentWindow : ContentControl
    {
        // Event raised when the window has been closed
        public event EventHandler WindowClosed;

        // Sub views - initialised as required.
        private SystemSettings m_system_settings;
        private NetworkSettings m_network_settings;
        private PowerDialog m_power_dialog;
        private SystemInformation m_system_information;
        private DeveloperMenu m_developer_menu;

        // Known views
        public enum Views
        {
            NetworkSettings,
            Power,
            SystemSettings,
            SystemInfo,
            Developer
        }

        // Constructor
        public ContentWindow()
        {
            InitializeComponent();
            // Hidden until one of the Open methods sets a view.
            Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Sets the content view and makes the window visible.
        /// </summary>
        private void SetContentView<T>(T view)
        {
            content_control.Content = view;
            Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Opens the network settings menu.
        /// </summary>
        public void OpenNetworkSettings(SolvaVexModel solvavex_model)
        {
            // Each view is built once and reused, so its state survives between openings and the
            // model passed on later calls is ignored.
            if (m_network_settings == null)
            {
                m_network_settings = new NetworkSettings(solvavex_model);
                m_network_settings.RequestApplicationRestart += OnRequestApplicationRestart;
            }
            SetContentView(m_network_settings);
        }

        public void OpenPowerView()
        {
            if (m_power_dialog == null)
            {
                m_power_dialog = new PowerDialog();
                // Subscribed only at creation, so reopening the power view never adds a second
                // handler.
                m_power_dialog.cancelled += (s, e) =>
                {
                    CloseWindow();
                };
            }
            SetContentView(m_power_dialog);
        }

        /// <summary>
        /// Opens the system settings menu.
        /// </summary>
        public void OpenSystemSettings(SolvaVexModel solvavex_model)
        {
            if (m_system_settings == null) 
                m_system_settings = new SystemSettings(solvavex_model, this);
            SetContentView(m_system_settings);
        }

        /// <summary>
        /// Opens the system information menu.
        /// </summary>
        public void OpenSystemInfo(SolvaVexModel solvavex_model, string quantum_app_path)
        {
            if (m_system_information == null)
            {
                m_system_information = new SystemInformation(solvavex_model,quantum_app_path);
                m_system_information.RequestApplicationRestart += OnRequestApplicationRestart;
            }
            SetContentView(m_system_information);
        }

        /// <summary>
        /// Opens the development menu.
        /// </summary>
        public void OpenDeveloperMenu(SolvaVexModel solvavex_model)
        {
            if (m_developer_menu == null)
            {
                m_developer_menu = new DeveloperMenu(solvavex_model);
                // Runs only on first creation; later openings show the menu as it was left.
                m_developer_menu.initialise();
            }
            SetContentView(m_developer_menu);
        }

        /// <summary>
        /// Closes the window.
        /// </summary>
        public void CloseWindow()
        {
            var proceed = true;
            // Only network and system settings can veto the close by returning false from
            // OnClosing; every other view always closes.
            if (content_control.Content is NetworkSettings)
                proceed = (content_control.Content as NetworkSettings).OnClosing();
            else if (content_control.Content is SystemSettings)
                proceed = (content_control.Content as SystemSettings).OnClosing();

            if (proceed)
            {
                Visibility = System.Windows.Visibility.Collapsed;
                // The view leaves the tree, so the next opening loads it again.
                content_control.Content = null;
                // Raised only once the close goes ahead, with the window already collapsed and
                // null event args.
                WindowClosed(this, null);
            }
        }

        /// <summary>
        /// Ends SolvaVex with the code that tells the system around it what to restart.
        /// </summary>
        private void OnRequestApplicationRestart(object sender, RequestApplicationRestartArgs args)
        {
            System.Windows.Application.Current.Shutdown((int)args.exit_code);
        }

        /// <summary>
        /// Closes the window
        /// </summary>
        private void OnCloseButtonClicked(object sender, System.Windows.RoutedEventArgs e)
        {
            CloseWindow();
        }

        /// <summary>
        /// Catches the mouse down event.
        /// </summary>
        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // A press anywhere on this control outside window_area counts as a click outside the
            // panel and asks to close.
            if (window_area.IsMouseOver == false)
                CloseWindow();
        }

        /// <summary>
        /// Catches the key down event.
        /// </summary>
        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                CloseWindow();
        }
    }
}
