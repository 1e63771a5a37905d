/*
 * Shows a caption, optional logo content and a message with OK and Cancel buttons whose texts can
 * be bound, and reports the choice as Result and as the host Window's DialogResult. When
 * CountDownOK goes from zero to a positive number, a one-second DispatcherTimer starts, and
 * Timer_Tick counts the value down, then confirms and closes the window as if OK were pressed. The
 * timer belongs to each control. Each button handler stops it before closing, and so does
 * Unloaded when the window is closed any other way, so no tick fires after the user has answered.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;


namespace Instalator.View.Popups
{
    /// <summary>
    /// Interaction logic for CustomMessageBox.xaml
    /// </summary>
    public partial class CustomMessageBox : UserControl
    {
        public static readonly DependencyProperty CaptionProperty =
            DependencyProperty.Register("Caption", typeof(string), typeof(CustomMessageBox), new PropertyMetadata(string.Empty));

        public string Caption
        {
            get { return (string)GetValue(CaptionProperty); }
            set { SetValue(CaptionProperty, value); }
        }

        public static readonly DependencyProperty LogoProperty =
            DependencyProperty.Register("Logo", typeof(object), typeof(CustomMessageBox), new PropertyMetadata(null));

        public object Logo
        {
            get { return GetValue(LogoProperty); }
            set { SetValue(LogoProperty, value); }
        }

        public static readonly DependencyProperty MessageProperty =
            DependencyProperty.Register("Message", typeof(string), typeof(CustomMessageBox), new PropertyMetadata(string.Empty));

        public string Message
        {
            get { return (string)GetValue(MessageProperty); }
            set { SetValue(MessageProperty, value); }
        }

        /// <summary>
        /// Result starts null. OK sets it true, Cancel sets it false, and the X button passes on
        /// whatever is here, which is null if neither of the others ran.
        /// </summary>
        public static readonly DependencyProperty ResultProperty =
            DependencyProperty.Register("Result", typeof(bool?), typeof(CustomMessageBox), new PropertyMetadata(null));

        public bool? Result
        {
            get { return (bool?)GetValue(ResultProperty); }
            set { SetValue(ResultProperty, value); }
        }

        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register("Command", typeof(System.Windows.Input.ICommand), typeof(CustomMessageBox), new PropertyMetadata(null));

        public System.Windows.Input.ICommand Command
        {
            get { return (System.Windows.Input.ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }


        public static readonly DependencyProperty MessageTypeProperty =
            DependencyProperty.Register("MessageType", typeof(object), typeof(CustomMessageBox), new PropertyMetadata(0));

        public object MessageType
        {
            get { return GetValue(MessageTypeProperty); }
            set { SetValue(MessageTypeProperty, value); }
        }

        /// <summary>
        /// Seconds left before the dialog confirms itself. Only a change from 0 to a positive value
        /// starts the timer, and each tick lowers the value by one.
        /// </summary>
        public static readonly DependencyProperty CountDownOKProperty =
            DependencyProperty.Register("CountDownOK", typeof(int), typeof(CustomMessageBox), new PropertyMetadata(0, CountDownOKChanged));

        public int CountDownOK
        {
            get { return (int)GetValue(CountDownOKProperty); }
            set { SetValue(CountDownOKProperty, value); }
        }

        public static readonly DependencyProperty OKButtonTextProperty =
            DependencyProperty.Register("OKButtonText", typeof(string), typeof(CustomMessageBox), new PropertyMetadata("OK"));

        public string OKButtonText
        {
            get { return (string)GetValue(OKButtonTextProperty); }
            set { SetValue(OKButtonTextProperty, value); }
        }

        public static readonly DependencyProperty CancelButtonTextProperty =
            DependencyProperty.Register("CancelButtonText", typeof(string), typeof(CustomMessageBox), new PropertyMetadata("Anuluj"));

        public string CancelButtonText
        {
            get { return (string)GetValue(CancelButtonTextProperty); }
            set { SetValue(CancelButtonTextProperty, value); }
        }

        /// <summary>
        /// Each control has its own one-second timer, so the handlers act on that control's timer
        /// only.
        /// </summary>
        private DispatcherTimer _timer;

        public CustomMessageBox()
        {
            InitializeComponent();
            _timer = new DispatcherTimer();
            _timer.Interval = TimeSpan.FromSeconds(1);
            Unloaded += (s, e) => _timer.Stop();
        }

        private void Confirm_Click(object sender, RoutedEventArgs e)
        {
            Result = true;
            _timer.Stop();
            this.Visibility = Visibility.Hidden;
            var window = this.Parent as Window;
            if (window != null)
            {
                window.DialogResult = Result;
                window.Close();
            }
        }

        /// <summary>
        /// Cancel is marked IsCancel in the XAML, so pressing Escape also lands here.
        /// </summary>
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Result = false;
            _timer.Stop();
            this.Visibility = Visibility.Hidden;
            var window = this.Parent as Window;
            if (window != null)
            {
                window.DialogResult = Result;
                window.Close();
            }
        }

        /// <summary>
        /// Unlike OK and Cancel, this handler leaves Result untouched, so the window receives its
        /// prior value.
        /// </summary>
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Visibility = Visibility.Hidden;
            _timer.Stop();
            var window = this.Parent as Window;
            if (window != null)
            {
                window.DialogResult = Result;
                window.Close();
            }
        }

        /// <summary>
        /// Subscribes and starts the timer only when the old value is exactly 0 and the new one is
        /// above 0. The decrements made by Timer_Tick never re-enter that case, because their old
        /// value is positive, and zero or negative values start nothing. The lambda passes the
        /// control d, not the timer, as the tick's sender.
        /// </summary>
        private static void CountDownOKChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is int && (int)e.OldValue == 0)
            {
                if (e.NewValue is int && (int)e.NewValue > 0)
                {
                    var timer = ((CustomMessageBox)d)._timer;
                    timer.Tick += (s, args) => Timer_Tick(d, args);
                    timer.Start();
                }
            }

        }

        /// <summary>
        /// Runs once per second on the UI thread. Example with CountDownOK = 3: ticks set it to 2,
        /// 1 and 0, and the fourth tick sees 0, stops the timer, sets Result true and closes the
        /// window. Auto-confirm therefore comes about four seconds after the count was set.
        /// </summary>
        private static void Timer_Tick(object sender, EventArgs e)
        {
            var messageBox = sender as DependencyObject;
            if (messageBox != null)
            {
                // The countdown only advances while the control is the direct content of a Window.
                // Otherwise ticks change nothing and the timer keeps running.
                var control = sender as UserControl;
                if (control != null)
                {
                    var window = control.Parent as Window;
                    if (window != null)
                    {
                        var countDown = (int)messageBox.GetValue(CountDownOKProperty);
                        if (countDown == 0)
                        {
                            ((CustomMessageBox)messageBox)._timer.Stop();
                            messageBox.SetValue(ResultProperty, true);
                            window.DialogResult = true;
                            window.Close();
                        }
                        else
                        {
                            messageBox.SetValue(CountDownOKProperty, --countDown);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This handler is wired to the header Border, so pressing anywhere on the caption band,
        /// not only on the text, drags the window.
        /// </summary>
        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Check if the left mouse button is pressed
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // Get the parent window of this user control
                var window = this.Parent as Window;
                if (window != null)
                {
                    try
                    {
                        // Move the window when the caption is dragged
                        window.DragMove();
                    }
                    catch (Exception)
                    {
                        // Ignore any exceptions that occur during the drag move
                    }
                }
            }
        }
    }
}
