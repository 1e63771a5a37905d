/*
 * Shows a modal SendFeedback popup when the attached ShowPopup property on any FrameworkElement
 * turns true. The popup is filled from the element's attached caption, message, logo, countdown
 * and message type. If the popup returns true, the attached command runs with the attached
 * parameter. A change made before the element is loaded is deferred to its Loaded event. The
 * Loaded handler checks the property's value at that moment, so a false set in the meantime
 * cancels the popup.
 */
using System.Windows;
using System.Windows.Input;

namespace Instalator.View.Behaviors
{
    public class ShowSendFeedbackBehavior
    {
        /// <summary>
        /// Properties registered without metadata default to null, so the popup receives null for
        /// any of these that is not set.
        /// </summary>
        public static readonly DependencyProperty ConfirmationCaptionProperty
           = DependencyProperty.RegisterAttached("ConfirmationCaption", typeof(string), typeof(ShowSendFeedbackBehavior));

        public static readonly DependencyProperty ConfirmationMessageProperty
            = DependencyProperty.RegisterAttached("ConfirmationMessage", typeof(string), typeof(ShowSendFeedbackBehavior));

        public static readonly DependencyProperty ConfirmationLogoProperty
            = DependencyProperty.RegisterAttached("ConfirmationLogo", typeof(object), typeof(ShowSendFeedbackBehavior));

        public static readonly DependencyProperty CommandWithConfirmationProperty
            = DependencyProperty.RegisterAttached("CommandWithConfirmation", typeof(ICommand), typeof(ShowSendFeedbackBehavior));

        public static readonly DependencyProperty CommandWithConfirmationPropertyProperty
            = DependencyProperty.RegisterAttached("CommandWithConfirmationProperty", typeof(object), typeof(ShowSendFeedbackBehavior));

        /// <summary>
        /// Forwarded to the popup as its CountDownOK value and read by a direct int unbox, which
        /// the registered int type and default 0 make sound.
        /// </summary>
        public static readonly DependencyProperty CountDownOKProperty
            = DependencyProperty.RegisterAttached("CountDownOK", typeof(int), typeof(ShowSendFeedbackBehavior),
                new PropertyMetadata(0));

        /// <summary>
        /// The callback runs only when the value actually changes. A binding must go back to false
        /// before a second true can show the popup again; default is false.
        /// </summary>
        public static readonly DependencyProperty ShowPopupProperty
            = DependencyProperty.RegisterAttached("ShowPopup", typeof(bool), typeof(ShowSendFeedbackBehavior),
                new PropertyMetadata(OnShowPopupChanged));

        /// <summary>
        /// The default 0 is a boxed int, passed through to the popup untouched.
        /// </summary>
        public static readonly DependencyProperty MessageTypeProperty
            = DependencyProperty.RegisterAttached("MessageType", typeof(object), typeof(ShowSendFeedbackBehavior),
                new PropertyMetadata(0));

        public static string GetConfirmationCaption(DependencyObject obj)
        {
            return (string)obj.GetValue(ConfirmationCaptionProperty);
        }

        public static void SetConfirmationCaption(DependencyObject obj, string value)
        {
            obj.SetValue(ConfirmationCaptionProperty, value);
        }

        public static string GetConfirmationMessage(DependencyObject obj)
        {
            return (string)obj.GetValue(ConfirmationMessageProperty);
        }

        public static void SetConfirmationMessage(DependencyObject obj, string value)
        {
            obj.SetValue(ConfirmationMessageProperty, value);
        }

        public static object GetConfirmationLogo(DependencyObject obj)
        {
            return obj.GetValue(ConfirmationLogoProperty);
        }

        public static void SetConfirmationLogo(DependencyObject obj, object value)
        {
            obj.SetValue(ConfirmationLogoProperty, value);
        }

        public static ICommand GetCommandWithConfirmation(DependencyObject obj)
        {
            return (ICommand)obj.GetValue(CommandWithConfirmationProperty);
        }

        public static void SetCommandWithConfirmation(DependencyObject obj, ICommand value)
        {
            obj.SetValue(CommandWithConfirmationProperty, value);
        }

        public static object GetCommandWithConfirmationProperty(DependencyObject obj)
        {
            return obj.GetValue(CommandWithConfirmationPropertyProperty);
        }

        public static void SetCommandWithConfirmationProperty(DependencyObject obj, object value)
        {
            obj.SetValue(CommandWithConfirmationPropertyProperty, value);
        }

        public static int GetCountDownOK(DependencyObject obj)
        {
            return (int)obj.GetValue(CountDownOKProperty);
        }

        public static void SetCountDownOK(DependencyObject obj, int value)
        {
            obj.SetValue(CountDownOKProperty, value);
        }

        public static bool GetShowPopup(DependencyObject obj)
        {
            return (bool)obj.GetValue(ShowPopupProperty);
        }

        public static void SetShowPopup(DependencyObject obj, bool value)
        {
            obj.SetValue(ShowPopupProperty, value);
        }

        public static object GetMessageType(DependencyObject obj)
        {
            return obj.GetValue(MessageTypeProperty);
        }

        public static void SetMessageType(DependencyObject obj, object value)
        {
            obj.SetValue(MessageTypeProperty, value);
        }

        /// <summary>
        /// Each change made while the element is not loaded adds a Loaded subscription, even a
        /// change to false; the decision is made later in the Loaded handler.
        /// </summary>
        private static void OnShowPopupChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            if (depObj is FrameworkElement element)
            {
                if (!element.IsLoaded)
                {
                    element.Loaded += FrameworkElement_Loaded;
                }

                // Once loaded, only a change to true opens the popup; a change to false does
                // nothing.
                if (element.IsLoaded && e.NewValue is bool value && value)
                {
                    CustomAction(depObj);
                }
            }
        }

        /// <summary>
        /// Unsubscribes first so this handler runs once per subscription. It then acts on the
        /// current ShowPopup value rather than the value that caused the subscription.
        /// </summary>
        private static void FrameworkElement_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is FrameworkElement element)
            {
                element.Loaded -= FrameworkElement_Loaded;

                if (element.GetValue(ShowPopupProperty) is bool value && value)
                {
                    CustomAction(sender);
                }
            }
        }

        private static void CustomAction(object sender)
        {
            // Accepts any DependencyObject, but only FrameworkElements reach here through the
            // callbacks above.
            if (sender is DependencyObject element)
            {
                string confirmationMessage = element.GetValue(ConfirmationMessageProperty) as string;
                string confirmationCaption = element.GetValue(ConfirmationCaptionProperty) as string;
                object confirmationLogo = element.GetValue(ConfirmationLogoProperty);
                int countDownOK = (int)element.GetValue(CountDownOKProperty);
                // The parameter is captured before the dialog so edits made while it is open do
                // not change this run.
                object commandParameter = element.GetValue(CommandWithConfirmationPropertyProperty);
                object msgType = element.GetValue(MessageTypeProperty);

                // May be null when the element is not inside a window; the popup is then shown
                // without an owner.
                Window owner = Window.GetWindow(element);

                Window confirmation = new Window
                {
                    Content = new View.Popups.SendFeedback() { Message = confirmationMessage, Caption = confirmationCaption, Logo = confirmationLogo, CountDownOK = countDownOK, MessageType = msgType },
                    Owner = owner,
                    WindowStyle = WindowStyle.None,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    SizeToContent = SizeToContent.WidthAndHeight,
                    ResizeMode = ResizeMode.NoResize,
                    ShowInTaskbar = false
                };

                // Blocks until the popup closes; only a true result runs the command.
                bool? result = confirmation.ShowDialog();
                if (result == true)
                {
                    if (element.GetValue(CommandWithConfirmationProperty) is ICommand command)
                    {
                        if (commandParameter != null)
                        {
                            command.Execute(commandParameter);
                        }
                        else
                        {
                            command.Execute(null);
                        }
                    }
                }
            }
        }
    }
}
