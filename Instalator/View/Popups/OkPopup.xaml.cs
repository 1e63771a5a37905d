/*
 * Shows a single-button notice: a caption with optional logo content, a message, and an optional
 * list of items bound to an ItemsControl, closed by one OK button. Result and the host Window's
 * DialogResult carry the outcome. Setting CountDownOK from zero to a positive number starts a
 * one-second DispatcherTimer of this popup. Timer_Tick then lowers the count each second until it
 * reaches zero, at which point it confirms and closes the window. The click handlers, and Unloaded
 * when the window is closed any other way, stop that timer, so a pending countdown ends with the
 * popup.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace Instalator.View.Popups
{
    /// <summary>
    /// Interaction logic for OkPopup.xaml
    /// </summary>
    public partial class OkPopup : UserControl
    {
        public static readonly DependencyProperty MessageTypeProperty =
            DependencyProperty.Register("MessageType", typeof(object), typeof(OkPopup), new PropertyMetadata(0));

        public object MessageType
        {
            get { return GetValue(MessageTypeProperty); }
            set { SetValue(MessageTypeProperty, value); }
        }

        public static readonly DependencyProperty OKButtonTextProperty =
            DependencyProperty.Register("OKButtonText", typeof(string), typeof(OkPopup), new PropertyMetadata("OK"));

        public string OKButtonText
        {
            get { return (string)GetValue(OKButtonTextProperty); }
            set { SetValue(OKButtonTextProperty, value); }
        }

        public static readonly DependencyProperty CaptionProperty =
            DependencyProperty.Register("Caption", typeof(string), typeof(OkPopup), new PropertyMetadata(string.Empty));

        public string Caption
        {
            get { return (string)GetValue(CaptionProperty); }
            set { SetValue(CaptionProperty, value); }
        }

        public static readonly DependencyProperty LogoProperty =
            DependencyProperty.Register("Logo", typeof(object), typeof(OkPopup), new PropertyMetadata(null));

        public object Logo
        {
            get { return GetValue(LogoProperty); }
            set { SetValue(LogoProperty, value); }
        }

        public static readonly DependencyProperty MessageProperty =
            DependencyProperty.Register("Message", typeof(string), typeof(OkPopup), new PropertyMetadata(string.Empty));

        public string Message
        {
            get { return (string)GetValue(MessageProperty); }
            set { SetValue(MessageProperty, value); }
        }

        /// <summary>
        /// Items can be any object the ItemsControl accepts as its ItemsSource, normally a
        /// collection; null shows no items.
        /// </summary>
        public static readonly DependencyProperty ItemsProperty =
            DependencyProperty.Register("Items", typeof(object), typeof(OkPopup), new PropertyMetadata(null));

        public object Items
        {
            get { return GetValue(ItemsProperty); }
            set { SetValue(ItemsProperty, value); }
        }

        /// <summary>
        /// Result starts null. Confirm sets it true, Cancel sets it false, and Close passes on the
        /// current value unchanged.
        /// </summary>
        public static readonly DependencyProperty ResultProperty =
            DependencyProperty.Register("Result", typeof(bool?), typeof(OkPopup), new PropertyMetadata(null));

        public bool? Result
        {
            get { return (bool?)GetValue(ResultProperty); }
            set { SetValue(ResultProperty, value); }
        }

        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register("Command", typeof(System.Windows.Input.ICommand), typeof(OkPopup), new PropertyMetadata(null));

        public System.Windows.Input.ICommand Command
        {
            get { return (System.Windows.Input.ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }


        /// <summary>
        /// Number of one-second ticks left before the popup confirms itself. The default of 0 means
        /// no countdown runs.
        /// </summary>
        public static readonly DependencyProperty CountDownOKProperty =
            DependencyProperty.Register("CountDownOK", typeof(int), typeof(OkPopup), new PropertyMetadata(0, CountDownOKChanged));

        public int CountDownOK
        {
            get { return (int)GetValue(CountDownOKProperty); }
            set { SetValue(CountDownOKProperty, value); }
        }

        /// <summary>
        /// Each popup has its own timer, so the click handlers and the countdown act on this popup's
        /// timer only.
        /// </summary>
        private DispatcherTimer _timer;

        public OkPopup()
        {
            InitializeComponent();
            _timer = new DispatcherTimer();
            _timer.Interval = TimeSpan.FromSeconds(1);
            Unloaded += (s, e) => _timer.Stop();
        }

        /// <summary>
        /// Confirm is the XAML's only button and is also IsDefault, so Enter confirms. DialogResult
        /// is set only when the control is the direct content of a Window opened with ShowDialog.
        /// </summary>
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
        /// Starts the countdown only on the move from 0 to a positive value. The decrements made by
        /// Timer_Tick never have an old value of 0, so they add no second handler. Example: 0 to 5
        /// starts the countdown, 5 to 4 does nothing here, and -2 never starts it.
        /// </summary>
        private static void CountDownOKChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is int && (int)e.OldValue == 0)
            {
                if (e.NewValue is int && (int)e.NewValue > 0)
                {
                    var timer = ((OkPopup)d)._timer;
                    timer.Tick += (s, args) => Timer_Tick(d, args);
                    timer.Start();
                }
            }

        }

        /// <summary>
        /// The sender is the popup captured in CountDownOKChanged. Example with CountDownOK = 2:
        /// the first tick sets it to 1 and the second sets it to 0. The third tick finds 0, stops
        /// the timer, sets Result true and closes the window with DialogResult true, about three
        /// seconds after the start.
        /// </summary>
        private static void Timer_Tick(object sender, EventArgs e)
        {
            var popup = sender as DependencyObject;
            if (popup != null)
            {
                var control = sender as UserControl;
                if (control != null)
                {
                    // Without a Window parent, the tick returns early, the count stays put, and
                    // the timer keeps firing.
                    var window = control.Parent as Window;
                    if (window != null)
                    {
                        var countDown = (int)popup.GetValue(CountDownOKProperty);
                        if (countDown == 0)
                        {
                            ((OkPopup)popup)._timer.Stop();
                            popup.SetValue(ResultProperty, true);
                            window.DialogResult = true;
                            window.Close();
                        }
                        else
                        {
                            popup.SetValue(CountDownOKProperty, --countDown);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This handler is on the header Border, so pressing anywhere on the caption band drags the
        /// window.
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
