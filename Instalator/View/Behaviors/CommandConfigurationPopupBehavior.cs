/*
 * Turns a Button into a configuration editor whose attached command runs only after the user
 * confirms. Setting the attached command hooks the button's Click. A click reads the shared
 * ProgramConfiguration.Instance and opens a modal ConfigurationMessageBox filled with its values.
 * If the user confirms, the edited values are saved first, and only then is the attached command
 * executed with the attached parameter. The order is fixed: read, show, save, execute.
 */
using InstalatorCore.Configuration;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Instalator.View.Behaviors
{
    class CommandConfigurationPopupBehavior
    {
        /// <summary>
        /// Its change callback is the only place a button gets wired, so a button that sets only
        /// the parameter never reacts to clicks.
        /// </summary>
        public static readonly DependencyProperty CommandWithConfirmationProperty
            = DependencyProperty.RegisterAttached("CommandWithConfirmation", typeof(ICommand), typeof(CommandConfigurationPopupBehavior),
                new PropertyMetadata(PropertyChangedCallback));

        /// <summary>
        /// Holds the argument handed to the attached command; it has no callback and is read only
        /// at click time.
        /// </summary>
        public static readonly DependencyProperty CommandWithConfirmationPropertyProperty
            = DependencyProperty.RegisterAttached("CommandWithConfirmationProperty", typeof(object), typeof(CommandConfigurationPopupBehavior),
                new PropertyMetadata(null));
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

        /// <summary>
        /// Removing before adding keeps exactly one Click subscription when the command is set
        /// again, because removing a handler that was never added does nothing. Setting the command
        /// back to null leaves the handler attached; a click then still shows the popup and saves,
        /// but no command runs.
        /// </summary>
        private static void PropertyChangedCallback(DependencyObject depObj, DependencyPropertyChangedEventArgs args)
        {
            if (depObj is Button button)
            {
                button.Click -= Button_Click;
                button.Click += Button_Click;
            }
        }

        private static void Button_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button)
            {
                CustomAction(sender);
            }
        }

        private static void CustomAction(object sender)
        {
            if (sender is Button button)
            {
                InstalatorCore.Configuration.ProgramConfiguration programConfiguration = InstalatorCore.Configuration.ProgramConfiguration.Instance;
                // The popup tolerates a null configuration: each field below falls back to an
                // empty path or false.
                CatalogConfiguration catalogConfiguration = programConfiguration.ReadConfiguration();

                Window owner = Window.GetWindow(button);

                // Without a hosting window nothing happens: no popup, no save, no command.
                if (owner is null)
                {
                    return;
                }

                Window confirmation = new Window
                {
                    Content = new View.Popups.ConfigurationMessageBox()
                    {
                        DownloadPath = catalogConfiguration?.DownloadPath ?? string.Empty,
                        InstallationPath = catalogConfiguration?.InstallationPath ?? string.Empty,
                        OnlyDownloadMode = catalogConfiguration?.OnlyDownloadMode ?? false,
                        AllowForceSqlInstallation = catalogConfiguration?.AllowForceSqlInstallation ?? false,
                        AllowDownloadAll = catalogConfiguration?.AllowDownloadAll ?? false,
                    },
                    Owner = owner,
                    SizeToContent = SizeToContent.WidthAndHeight,
                    WindowStyle = WindowStyle.None,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    ResizeMode = ResizeMode.NoResize,
                    ShowInTaskbar = false
                };

                // ShowDialog blocks until the popup closes. Only true counts as confirmation;
                // false or null skips both the save and the command.
                bool? result = confirmation.ShowDialog();

                if (result == true)
                {
                    // Values are read back from the closed popup's content, so whatever the user
                    // edited is what gets persisted.
                    programConfiguration.SaveConfiguration((confirmation.Content as View.Popups.ConfigurationMessageBox).DownloadPath,
                                                           (confirmation.Content as View.Popups.ConfigurationMessageBox).InstallationPath,
                                                           (confirmation.Content as View.Popups.ConfigurationMessageBox).OnlyDownloadMode,
                                                           (confirmation.Content as View.Popups.ConfigurationMessageBox).AllowForceSqlInstallation,
                                                           (confirmation.Content as View.Popups.ConfigurationMessageBox).AllowDownloadAll);

                    // The command and parameter are looked up at click time, so rebinding either
                    // after wiring still takes effect.
                    ICommand command = button.GetValue(CommandWithConfirmationProperty) as ICommand;

                    if (command is not null)
                    {
                        object parameter = button.GetValue(CommandWithConfirmationPropertyProperty);

                        // Both branches hand the command the stored parameter value, which may be
                        // null.
                        if (parameter is not null)
                        {
                            command.Execute(parameter);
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
