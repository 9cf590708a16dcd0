/*
 * Shows a single notification that slides in from the left, then slides out and ends the
 * application, either after five seconds or when clicked. The constructor sets the colour and text
 * and creates a timer; loading the window starts the timer and the enter animation. Either the
 * timer or a mouse press starts the exit animation. When that animation completes, the application
 * shuts down with an exit code that says which of the two caused it, read from the shared
 * notification_clicked flag.
 */
using SolvaVex.Common;
using System;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace NotificationManager
{
    /// <summary>
    /// Cast to int as the process exit code: TimeOut is 0 and Clicked is 1.
    /// </summary>
    enum ExitCodes
    {
        TimeOut,
        Clicked
    }

    public partial class MainWindow : Window
    {
        private System.Timers.Timer m_close_timer;
        /// <summary>
        /// Set only by a mouse press and read when the exit animation completes, to pick the exit
        /// code.
        /// </summary>
        private bool notification_clicked;

        private Color console_colour;
        public Color ConsoleColour
        {
            get { return console_colour; }
            set
            {
                if (console_colour != value)
                {
                    console_colour = value;
                }
            }
        }

        public MainWindow(string notification_text = "", ConsoleDefines.ConsoleType console_type = ConsoleDefines.ConsoleType.Unknown)
        {
            // The window is its own DataContext, so bindings in the window read its own properties
            // such as ConsoleColour; the colour is set before InitializeComponent builds the XAML.
            DataContext = this;
            ConsoleColour = ConsoleDefines.GetConsoleColour(console_type, false);
            InitializeComponent();
            notification_textblock.Text = notification_text;
            // Five seconds from window load until the notification starts to leave by itself.
            m_close_timer = new System.Timers.Timer() { Interval = 5000 };
            m_close_timer.Elapsed += new ElapsedEventHandler(TimerElapsed);
        }

        /*
         * Event Handling
         */

        private void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
            m_close_timer.Start();
            StartEnterAnimation();
        }

        private void TimerElapsed(object sender, ElapsedEventArgs e)
        {
            // Elapsed fires on a thread-pool thread, so the animation is started through the
            // Dispatcher.
            Dispatcher.Invoke(() =>
            {
                StartExitAnimation();
            });
            // Stopping the timer keeps it from firing again every five seconds.
            m_close_timer.Stop();
        }

        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Stopping the timer first keeps a later Elapsed from starting a second exit
            // animation.
            m_close_timer.Stop();
            notification_clicked = true;
            Dispatcher.Invoke(() =>
            {
                StartExitAnimation();
            });
        }

        /*
         * Animation
         */

        private void StartEnterAnimation()
        {
            Storyboard entering_storyboard = new Storyboard();
            // Slides the border's Canvas.Left from minus its Width to 0, moving it in from beyond
            // the left edge over 300 ms.
            DoubleAnimation slide_animation = new DoubleAnimation
            {
                From = -notification_border.Width,
                To = 0,
                Duration = new Duration(TimeSpan.FromMilliseconds(300))
            };
            Storyboard.SetTargetName(slide_animation, notification_border.Name);
            Storyboard.SetTargetProperty(slide_animation, new PropertyPath("(Canvas.Left)"));

            entering_storyboard.Children.Add(slide_animation);
            // Beginning on notification_border lets the target name resolve within that element.
            entering_storyboard.Begin(notification_border);
        }

        private void StartExitAnimation()
        {
            Storyboard exit_storyboard = new Storyboard();
            // Starts from the current Canvas.Left rather than 0, so a click during the enter slide
            // reverses from wherever the border is.
            DoubleAnimation slide_animation = new DoubleAnimation
            {
                From = Canvas.GetLeft(notification_border),
                To = -notification_border.Width,
                Duration = new Duration(TimeSpan.FromMilliseconds(300))
            };
            Storyboard.SetTargetName(slide_animation, notification_border.Name);
            Storyboard.SetTargetProperty(slide_animation, new PropertyPath("(Canvas.Left)"));

            exit_storyboard.Children.Add(slide_animation);
            // Completion of this storyboard is the only path here that shuts the application down.
            exit_storyboard.Completed += NotificationExitAnimationCompleted;
            exit_storyboard.Begin(notification_border);
        }

        private void NotificationExitAnimationCompleted(object sender, EventArgs e)
        {
            if (notification_clicked)
            {
                Dispatcher.Invoke(() =>
                {
                    Application.Current.Shutdown((int)ExitCodes.Clicked);
                });
            }
            else
            {
                Dispatcher.Invoke(() =>
                {
                    Application.Current.Shutdown((int)ExitCodes.TimeOut);
                });
            }
        }
    }
}
