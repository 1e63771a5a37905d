/*
 * Shows a modal OkPopup, configured from attached properties on a FrameworkElement, whenever
 * ShowPopup becomes true. If the element has not loaded yet, a one-shot Loaded handler re-reads
 * ShowPopup and shows the popup then. CustomAction copies the attached values into the popup and
 * hosts it in a borderless window centred over the element's window. It then blocks in ShowDialog.
 * Only a true dialog result runs CommandWithConfirmation, with the value of
 * CommandWithConfirmationProperty as its parameter.
 */
using Instalator.View.Popups;
using System.Windows;
using System.Windows.Input;

namespace Instalator.View.Behaviors
{
    class ShowOKPopupBehavior
    {
        /// <summary>
        /// Typed as object with a boxed int 0 as default, and handed to the popup uninterpreted, so
        /// its meaning is up to OkPopup.
        /// </summary>
        public static readonly DependencyProperty MessageTypeProperty =
            DependencyProperty.RegisterAttached("MessageType", typeof(object), typeof(ShowOKPopupBehavior),
            new PropertyMetadata(0));

        public static object GetMessageType(DependencyObject obj)
        {
            return obj.GetValue(MessageTypeProperty);
        }

        public static void SetMessageType(DependencyObject obj, object value)
        {
            obj.SetValue(MessageTypeProperty, value);
        }
        /// <summary>
        /// No default, so an unset caption reaches the popup as null.
        /// </summary>
        public static readonly DependencyProperty ConfirmationCaptionProperty =
            DependencyProperty.RegisterAttached("ConfirmationCaption", typeof(string), typeof(ShowOKPopupBehavior));

        public static string GetConfirmationCaption(DependencyObject obj)
        {
            return (string)obj.GetValue(ConfirmationCaptionProperty);
        }

        public static void SetConfirmationCaption(DependencyObject obj, string value)
        {
            obj.SetValue(ConfirmationCaptionProperty, value);
        }
        public static readonly DependencyProperty ConfirmationMessageProperty =
            DependencyProperty.RegisterAttached("ConfirmationMessage", typeof(string), typeof(ShowOKPopupBehavior));

        public static string GetConfirmationMessage(DependencyObject obj)
        {
            return (string)obj.GetValue(ConfirmationMessageProperty);
        }

        public static void SetConfirmationMessage(DependencyObject obj, string value)
        {
            obj.SetValue(ConfirmationMessageProperty, value);
        }

        /// <summary>
        /// Null by default; whatever is read here is assigned to OkPopup.Items when the popup is
        /// built.
        /// </summary>
        public static readonly DependencyProperty ItemsProperty =
            DependencyProperty.RegisterAttached("Items", typeof(System.Collections.ObjectModel.ObservableCollection<string>), typeof(ShowOKPopupBehavior),
            new PropertyMetadata(null));

        public static System.Collections.ObjectModel.ObservableCollection<string> GetItems(DependencyObject obj)
        {
            return (System.Collections.ObjectModel.ObservableCollection<string>)obj.GetValue(ItemsProperty);
        }

        public static void SetItems(DependencyObject obj, System.Collections.ObjectModel.ObservableCollection<string> value)
        {
            obj.SetValue(ItemsProperty, value);
        }


        /// <summary>
        /// Falls back to "OK" when not set.
        /// </summary>
        public static readonly DependencyProperty OKButtonTextProperty =
            DependencyProperty.RegisterAttached("OKButtonText", typeof(string), typeof(ShowOKPopupBehavior),
            new PropertyMetadata("OK"));

        public static string GetOKButtonText(DependencyObject obj)
        {
            return (string)obj.GetValue(OKButtonTextProperty);
        }

        public static void SetOKButtonText(DependencyObject obj, string value)
        {
            obj.SetValue(OKButtonTextProperty, value);
        }

        public static readonly DependencyProperty ConfirmationLogoProperty =
            DependencyProperty.RegisterAttached("ConfirmationLogo", typeof(object), typeof(ShowOKPopupBehavior));

        public static object GetConfirmationLogo(DependencyObject obj)
        {
            return obj.GetValue(ConfirmationLogoProperty);
        }

        public static void SetConfirmationLogo(DependencyObject obj, object value)
        {
            obj.SetValue(ConfirmationLogoProperty, value);
        }

        /// <summary>
        /// Executed only after the dialog returns true; any other result runs nothing.
        /// </summary>
        public static readonly DependencyProperty CommandWithConfirmationProperty =
            DependencyProperty.RegisterAttached("CommandWithConfirmation", typeof(ICommand), typeof(ShowOKPopupBehavior));

        public static ICommand GetCommandWithConfirmation(DependencyObject obj)
        {
            return (ICommand)obj.GetValue(CommandWithConfirmationProperty);
        }

        public static void SetCommandWithConfirmation(DependencyObject obj, ICommand value)
        {
            obj.SetValue(CommandWithConfirmationProperty, value);
        }

        /// <summary>
        /// Holds the parameter passed to CommandWithConfirmation's Execute, not a command of its
        /// own.
        /// </summary>
        public static readonly DependencyProperty CommandWithConfirmationPropertyProperty =
            DependencyProperty.RegisterAttached("CommandWithConfirmationProperty", typeof(object), typeof(ShowOKPopupBehavior));

        public static object GetCommandWithConfirmationProperty(DependencyObject obj)
        {
            return obj.GetValue(CommandWithConfirmationPropertyProperty);
        }

        public static void SetCommandWithConfirmationProperty(DependencyObject obj, object value)
        {
            obj.SetValue(CommandWithConfirmationPropertyProperty, value);
        }

        /// <summary>
        /// Registered as int with default 0, so the hard int cast in CustomAction also works when
        /// it was never set.
        /// </summary>
        public static readonly DependencyProperty CountDownOKProperty =
            DependencyProperty.RegisterAttached("CountDownOK", typeof(int), typeof(ShowOKPopupBehavior),
            new PropertyMetadata(0));

        public static int GetCountDownOK(DependencyObject obj)
        {
            return (int)obj.GetValue(CountDownOKProperty);
        }

        public static void SetCountDownOK(DependencyObject obj, int value)
        {
            obj.SetValue(CountDownOKProperty, value);
        }

        public static readonly DependencyProperty OKButtonProperty =
            DependencyProperty.RegisterAttached("OKButton", typeof(bool), typeof(ShowOKPopupBehavior),
            new PropertyMetadata(false));

        public static bool GetOKButton(DependencyObject obj)
        {
            return (bool)obj.GetValue(OKButtonProperty);
        }

        public static void SetOKButton(DependencyObject obj, bool value)
        {
            obj.SetValue(OKButtonProperty, value);
        }


        /// <summary>
        /// The trigger. WPF calls the callback only when the value actually changes, so showing the
        /// popup again needs ShowPopup to go back to false and then to true.
        /// </summary>
        public static readonly DependencyProperty ShowPopupProperty =
            DependencyProperty.RegisterAttached(
                "ShowPopup", typeof(bool), typeof(ShowOKPopupBehavior), new PropertyMetadata(OnShowPopupChanged));

        public static bool GetShowPopup(DependencyObject obj)
        {
            return (bool)obj.GetValue(ShowPopupProperty);
        }

        public static void SetShowPopup(DependencyObject obj, bool value)
        {
            obj.SetValue(ShowPopupProperty, value);
        }

        /// <summary>
        /// On an element not yet loaded it only arranges a deferred check. On a loaded element, a
        /// change to true opens the popup at once and a change to false does nothing.
        /// </summary>
        private static void OnShowPopupChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            if (depObj is FrameworkElement element)
            {
                if (!element.IsLoaded)
                {
                    // Removing before adding keeps exactly one subscription, even when ShowPopup
                    // changes several times before the element loads.
                    element.Loaded -= FrameworkElement_Loaded;
                    element.Loaded += FrameworkElement_Loaded;
                }

                if (element.IsLoaded && e.NewValue is bool boolValue && boolValue)
                {
                    CustomAction(depObj);
                }
            }
        }

        private static void FrameworkElement_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is FrameworkElement element)
            {
                // Unsubscribes so the handler runs once per deferral. It then reads the current
                // ShowPopup instead of the value at change time, so setting true and then false
                // before loading shows nothing.
                element.Loaded -= FrameworkElement_Loaded;
                var valueAttacheProperty = element.GetValue(ShowPopupProperty);
                if (valueAttacheProperty is bool boolValue && boolValue)
                {
                    CustomAction(sender);
                }
            }
        }

        private static void CustomAction(object sender)
        {
            if (sender is DependencyObject d)
            {
                var message = d.GetValue(ConfirmationMessageProperty) as string;
                var caption = d.GetValue(ConfirmationCaptionProperty) as string;
                var logo = d.GetValue(ConfirmationLogoProperty);
                // Safe to cast directly because the property is int-typed with a 0 default.
                var countDownOK = (int)d.GetValue(CountDownOKProperty);
                var commandParameter = d.GetValue(CommandWithConfirmationPropertyProperty);
                var messageType = d.GetValue(MessageTypeProperty);
                var itemsCollection = d.GetValue(ItemsProperty);
                var okButtonText = d.GetValue(OKButtonTextProperty) as string;

                // The hosting window becomes the owner that CenterOwner places the dialog over;
                // Window.GetWindow gives null for an element outside any window.
                var owner = Window.GetWindow(d);

                var popup = new OkPopup
                {
                    Message = message,
                    Caption = caption,
                    Logo = logo,
                    CountDownOK = countDownOK,
                    MessageType = messageType,
                    Items = itemsCollection,
                    OKButtonText = okButtonText
                };

                var popupWindow = new Window
                {
                    Content = popup,
                    Owner = owner,
                    SizeToContent = SizeToContent.WidthAndHeight,
                    WindowStyle = WindowStyle.None,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    ResizeMode = ResizeMode.NoResize,
                    ShowInTaskbar = false
                };

                // ShowDialog blocks until the window closes. Its nullable result counts as
                // confirmation only when it is true, so false and null both skip the command.
                if (popupWindow.ShowDialog() == true)
                {
                    if (d.GetValue(CommandWithConfirmationProperty) is ICommand command)
                    {
                        // Both branches pass the stored parameter, which is null when none was
                        // set.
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
