/*
 * Shows a modal message dialog over the application's main window, with either one OK button or a
 * Yes/No pair, and returns the user's choice as a bool. Show builds the window, fills in its title
 * and message text, dims the main window while the dialog is open and restores its opacity
 * afterwards. The constructor stores which buttons to show and the three button colours. The XAML
 * reads these through DataContext, which is set to the window itself. OK and Yes give a true
 * result; No and Escape give a false one.
 */
using SolvaVex.ViewModel;
using System;
using System.Security;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace SolvaVex
{
    /// <summary>
    /// Interaction logic for CustomMessageBox.xaml
    /// </summary>
    public partial class CustomMessageBox : Window
    {
        /// <summary>
        /// Exactly one of these two flags is true after construction. They decide which button set
        /// the visibility properties expose.
        /// </summary>
        bool m_show_ok;
        bool m_show_yesno;
        ButtonColour m_button_colour;

        /// <summary>
        /// Groups the three colours that the dialog exposes to its XAML through ConsoleColour,
        /// MouseOverColour and FocusColour.
        /// </summary>
        public struct ButtonColour
        {
            public Color console_colour;
            public Color mouse_over_colour;
            public Color focus_colour;

            public ButtonColour(Color _console_colour, Color _mouse_over_colour, Color _focus_colour)
            {
                console_colour = _console_colour;
                mouse_over_colour = _mouse_over_colour;
                focus_colour = _focus_colour;
            }
        }
        public enum MessageBoxType
        {
            Ok,
            YesNo
        }
        /// <summary>
        /// The flags and colours are set before InitializeComponent because their properties raise
        /// no change notifications, so bindings must find final values when they first read them.
        /// </summary>
        public CustomMessageBox(ButtonColour colour, MessageBoxType type = MessageBoxType.Ok)
        {
            this.DataContext = this;
            // These defaults keep the OK-only layout if type holds a value outside the enum, since
            // the switch has no default branch.
            m_show_ok = true;
            m_show_yesno = false;
            switch (type)
            {
                case MessageBoxType.Ok:
                    m_show_ok = true;
                    m_show_yesno = false;
                    break;
                case MessageBoxType.YesNo:
                    m_show_ok = false;
                    m_show_yesno = true;
                    break;
            }
            m_button_colour = colour;
            InitializeComponent();
        }

        public static bool Show(string title, string message, ButtonColour colour, MessageBoxType type = MessageBoxType.Ok)
        {
            // Stays false on any exception, including the cast below when the dialog closes
            // without a result.
            bool return_value = false;
            try
            {
                Window mainWindow = Application.Current.MainWindow;
                double mainWindow_orig_opacity = mainWindow.Opacity;

                // Dims the main window to at most 0.2 opacity and leaves an already lower value
                // alone. The original value is restored after the dialog closes, or fails.
                if (mainWindow.Opacity > 0.2)
                    mainWindow.Opacity = 0.2;

                try
                {
                    CustomMessageBox messageBox = new CustomMessageBox(colour, type);
                    // Centres the dialog from the two windows' sizes once it has loaded; for
                    // example, a main window 800 high and a dialog 200 high give a Top of 300.
                    messageBox.Loaded += delegate (object sender, RoutedEventArgs e)
                    {
                        ((CustomMessageBox)sender).Top = (mainWindow.Height - messageBox.Height) / 2;//center msgBox in Y-axis
                        ((CustomMessageBox)sender).Left = (mainWindow.Width - messageBox.Width) / 2;//center msgBox in X-axis
                    };
                    messageBox.title.Text = title;
                    messageBox.message.Text = message;
                    // ShowDialog returns a nullable bool, and the cast throws if it is null. The
                    // outer catch then turns that into false.
                    return_value = (bool)messageBox.ShowDialog();
                }
                finally
                {
                    mainWindow.Opacity = mainWindow_orig_opacity;
                }
            }
            catch (Exception)
            {
            }

            return return_value;
        }


        public Visibility OkButtonVisible
        {
            // Collapsed hides the unused button set and also removes it from layout, so it takes
            // no space.
            get { if (m_show_ok) return Visibility.Visible; else return Visibility.Collapsed; }
        }

        public Visibility YesNoButtonsVisible
        {
            get { if (m_show_yesno) return Visibility.Visible; else return Visibility.Collapsed; }
        }

        public System.Windows.Media.Color ConsoleColour { get { return m_button_colour.console_colour; } }
        public System.Windows.Media.Color MouseOverColour { get { return m_button_colour.mouse_over_colour; } }
        public System.Windows.Media.Color FocusColour { get { return m_button_colour.focus_colour; } }


        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
        private void OnYesClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void OnNoClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void OnWindowKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.DialogResult = false;
            }
        }

        /// <summary>
        /// Keeps the dialog above other windows once it loses activation.
        /// </summary>
        private void OnDeactivated(object sender, EventArgs e)
        {
            ((Window)sender).Topmost = true;
        }

    }
}
