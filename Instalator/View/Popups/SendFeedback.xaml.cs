/*
 * Asks whether the installation log and the system's details may be sent after an error: "send"
 * closes the host Window with DialogResult true, "do not send" with false. A positive CountDownOK
 * sends by itself after that many seconds.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Instalator.View.Popups
{
    public partial class SendFeedback : UserControl
    {
        /// <summary>
        /// Defaults to an empty string, like Message.
        /// </summary>
        public static readonly DependencyProperty CaptionProperty =
            DependencyProperty.Register("Caption", typeof(string), typeof(SendFeedback), new PropertyMetadata(string.Empty));

        public string Caption
        {
            get { return (string)GetValue(CaptionProperty); }
            set { SetValue(CaptionProperty, value); }
        }

        public static readonly DependencyProperty MessageProperty =
            DependencyProperty.Register("Message", typeof(string), typeof(SendFeedback), new PropertyMetadata(string.Empty));

        public string Message
        {
            get { return (string)GetValue(MessageProperty); }
            set { SetValue(MessageProperty, value); }
        }

        public static readonly DependencyProperty MessageTypeProperty =
            DependencyProperty.Register("MessageType", typeof(object), typeof(SendFeedback), new PropertyMetadata(0));

        public object MessageType
        {
            get { return GetValue(MessageTypeProperty); }
            set { SetValue(MessageTypeProperty, value); }
        }

        public static readonly DependencyProperty LogoProperty =
            DependencyProperty.Register("Logo", typeof(object), typeof(SendFeedback), new PropertyMetadata(null));

        public object Logo
        {
            get { return GetValue(LogoProperty); }
            set { SetValue(LogoProperty, value); }
        }

        /// <summary>
        /// Defaults to 0, which means no countdown: the dialog waits for a click.
        /// </summary>
        public static readonly DependencyProperty CountDownOKProperty =
            DependencyProperty.Register("CountDownOK", typeof(int), typeof(SendFeedback), new PropertyMetadata(0));

        public int CountDownOK
        {
            get { return (int)GetValue(CountDownOKProperty); }
            set { SetValue(CountDownOKProperty, value); }
        }

        /// <summary>
        /// Ticks once a second, and only after Loaded has started it.
        /// </summary>
        private readonly DispatcherTimer _timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };

        public SendFeedback()
        {
            InitializeComponent();
            _timer.Tick += (s, e) =>
            {
                // The property itself counts down, so it always holds the seconds left. With 3,
                // the ticks leave 2, 1 and 0, and the third tick sends.
                if (--CountDownOK <= 0)
                {
                    Close(true);
                }
            };
            Loaded += (s, e) =>
            {
                // Checked on Loaded rather than in the constructor, because values set in markup
                // arrive after the constructor. A value set after Loaded starts no countdown.
                if (CountDownOK > 0)
                {
                    _timer.Start();
                }
            };
        }

        private void Send_Click(object sender, RoutedEventArgs e) => Close(true);

        private void Cancel_Click(object sender, RoutedEventArgs e) => Close(false);

        private void Close(bool send)
        {
            // Stopping first keeps a later tick from closing the window again after a click.
            _timer.Stop();
            // Only a Window holding this control directly as its content is closed. That window
            // must have been opened with ShowDialog, since only a dialog accepts DialogResult.
            if (Parent is Window window)
            {
                window.DialogResult = send;
                window.Close();
            }
        }
    }
}
