/*
 * Lets a Button ask for confirmation before running a command. Setting the attached command wires
 * the button's Click. A click reads the attached message, caption, logo, countdown, message type
 * and button texts, and shows them in a modal CustomMessageBox owned by the button's window. The
 * attached command runs with the attached parameter only when the dialog returns true. All other
 * attached values are optional and fall back to their registered defaults.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Instalator.View.Behaviors
{
    public class CommandPopupBehavior
    {
        /// <summary>
        /// Typed as object with a boxed int 0 as default. The value is passed through unchanged to
        /// the message box, which decides how to interpret it.
        /// </summary>
        public static readonly DependencyProperty MessageTypeProperty
           = DependencyProperty.RegisterAttached("MessageType", typeof(object), typeof(CommandPopupBehavior),
               new PropertyMetadata(0));

        public static readonly DependencyProperty ConfirmationCaptionProperty
           = DependencyProperty.RegisterAttached("ConfirmationCaption", typeof(string), typeof(CommandPopupBehavior),
               new PropertyMetadata(""));

        public static readonly DependencyProperty ConfirmationMessageProperty
            = DependencyProperty.RegisterAttached("ConfirmationMessage", typeof(string), typeof(CommandPopupBehavior),
                new PropertyMetadata(""));

        public static readonly DependencyProperty ConfirmationLogoProperty
           = DependencyProperty.RegisterAttached("ConfirmationLogo", typeof(object), typeof(CommandPopupBehavior),
               new PropertyMetadata(null));

        /// <summary>
        /// Forwarded to the message box as its CountDownOK value; the default 0 is what a button
        /// gets when it does not set it.
        /// </summary>
        public static readonly DependencyProperty CountDownOKProperty
           = DependencyProperty.RegisterAttached("CountDownOK", typeof(int), typeof(CommandPopupBehavior),
               new PropertyMetadata(0));

        /// <summary>
        /// The defaults "Tak" and "Nie" apply to every button that does not set its own texts.
        /// </summary>
        public static readonly DependencyProperty OKButtonTextProperty
           = DependencyProperty.RegisterAttached("OKButtonText", typeof(string), typeof(CommandPopupBehavior),
               new PropertyMetadata("Tak"));

        public static readonly DependencyProperty CancelButtonTextProperty
           = DependencyProperty.RegisterAttached("CancelButtonText", typeof(string), typeof(CommandPopupBehavior),
               new PropertyMetadata("Nie"));

        /// <summary>
        /// The only property with a change callback, so a button that sets just the message
        /// properties never shows a popup.
        /// </summary>
        public static readonly DependencyProperty CommandWithConfirmationProperty
            = DependencyProperty.RegisterAttached("CommandWithConfirmation", typeof(ICommand), typeof(CommandPopupBehavior),
                new PropertyMetadata(PropertyChangedCallback));

        /// <summary>
        /// The argument for the attached command; its accessors are declared at the end of the
        /// class.
        /// </summary>
        public static readonly DependencyProperty CommandWithConfirmationPropertyProperty
            = DependencyProperty.RegisterAttached("CommandWithConfirmationProperty", typeof(object), typeof(CommandPopupBehavior),
                new PropertyMetadata(null));
        public static object GetMessageType(DependencyObject obj)
        {
            return obj.GetValue(MessageTypeProperty);
        }

        public static void SetMessageType(DependencyObject obj, object value)
        {
            obj.SetValue(MessageTypeProperty, value);
        }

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

        public static int GetCountDownOK(DependencyObject obj)
        {
            return (int)obj.GetValue(CountDownOKProperty);
        }

        public static void SetCountDownOK(DependencyObject obj, int value)
        {
            obj.SetValue(CountDownOKProperty, value);
        }

        public static string GetOKButtonText(DependencyObject obj)
        {
            return (string)obj.GetValue(OKButtonTextProperty);
        }

        public static void SetOKButtonText(DependencyObject obj, string value)
        {
            obj.SetValue(OKButtonTextProperty, value);
        }

        public static string GetCancelButtonText(DependencyObject obj)
        {
            return (string)obj.GetValue(CancelButtonTextProperty);
        }

        public static void SetCancelButtonText(DependencyObject obj, string value)
        {
            obj.SetValue(CancelButtonTextProperty, value);
        }

        public static ICommand GetCommandWithConfirmation(DependencyObject obj)
        {
            return (ICommand)obj.GetValue(CommandWithConfirmationProperty);
        }

        public static void SetCommandWithConfirmation(DependencyObject obj, ICommand value)
        {
            obj.SetValue(CommandWithConfirmationProperty, value);
        }

        /// <summary>
        /// Removing before adding means re-binding the command never stacks duplicate Click
        /// handlers. Non-Button targets are ignored silently.
        /// </summary>
        private static void PropertyChangedCallback(DependencyObject depObj, DependencyPropertyChangedEventArgs args)
        {
            if (depObj is Button button)
            {
                button.Click -= Button_Click;
                button.Click += Button_Click;
            }
        }

        /// <summary>
        /// No type check here; CustomAction performs it.
        /// </summary>
        private static void Button_Click(object sender, RoutedEventArgs e)
        {
            CustomAction(sender);
        }

        /// <summary>
        /// Every setting is read at click time, so bindings that change after wiring are honoured
        /// on the next click.
        /// </summary>
        private static void CustomAction(object sender)
        {
            if (sender is Button button)
            {
                string confirmationMessage = button.GetValue(ConfirmationMessageProperty) as string;
                string confirmationCaption = button.GetValue(ConfirmationCaptionProperty) as string;
                object confirmationLogo = button.GetValue(ConfirmationLogoProperty);
                // The direct unboxing is sound because the property is registered as int with
                // default 0, so the stored value is always an int.
                int countDownOK = (int)button.GetValue(CountDownOKProperty);

                // The parameter is captured before the dialog opens, so a change made while it is
                // open does not affect this execution.
                object commandParameter = button.GetValue(CommandWithConfirmationPropertyProperty);
                object msgType = button.GetValue(MessageTypeProperty);

                // Unlike the configuration behavior, a missing window does not abort; the popup is
                // simply created with a null Owner.
                Window owner = Window.GetWindow(button);

                string OkButtonText = button.GetValue(OKButtonTextProperty) as string;
                string CancelButtonText = button.GetValue(CancelButtonTextProperty) as string;

                Window confirmation = new Window
                {
                    Content = new View.Popups.CustomMessageBox() { Message = confirmationMessage, Caption = confirmationCaption, Logo = confirmationLogo, CountDownOK = countDownOK, MessageType = msgType, OKButtonText = OkButtonText, CancelButtonText = CancelButtonText },
                    Owner = owner,
                    SizeToContent = SizeToContent.WidthAndHeight,
                    WindowStyle = WindowStyle.None,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    ResizeMode = ResizeMode.NoResize,
                    SnapsToDevicePixels = true
                };

                // Modal and blocking; only an explicit true result runs the command, and false or
                // null does nothing more.
                bool? result = confirmation.ShowDialog();

                if (result == true)
                {
                    // The command is resolved after the dialog, so if the binding is cleared while
                    // the popup is open, nothing runs.
                    ICommand command = button.GetValue(CommandWithConfirmationProperty) as ICommand;

                    if (command is not null)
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

        public static object GetCommandWithConfirmationProperty(DependencyObject obj)
        {
            return obj.GetValue(CommandWithConfirmationPropertyProperty);
        }

        public static void SetCommandWithConfirmationProperty(DependencyObject obj, object value)
        {
            obj.SetValue(CommandWithConfirmationPropertyProperty, value);
        }
    }
}
