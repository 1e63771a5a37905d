/*
 * Hosts the installer's configuration form as a user control placed directly inside a dialog
 * Window. Two folder paths and three option flags are dependency properties that the XAML binds
 * two-way to its text boxes and check boxes. Setting DownloadPath raises or clears
 * DownloadPathError, which turns the download folder label red, while InstallationPath is coerced
 * to an existing folder or the default one. The browse buttons write a picked folder through
 * SetValue, so the same checks apply, and Default reloads every field from ProgramConfiguration.
 * OK, Cancel, the X button and Escape all copy Result into the host window's DialogResult and
 * close it.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.IO;
using InstalatorCore.Configuration;
using Microsoft.Win32;
using System.Windows.Threading;

namespace Instalator.View.Popups
{
    public partial class ConfigurationMessageBox : UserControl
    {
        /// <summary>
        /// The change callback validateDownloadPath recomputes DownloadPathError on every new
        /// value. Because the text box binding updates on each change, that includes every
        /// keystroke typed into it.
        /// </summary>
        public static readonly DependencyProperty DownloadPathProperty =
            DependencyProperty.Register("DownloadPath", typeof(string), typeof(ConfigurationMessageBox), new PropertyMetadata("", validateDownloadPath));

        public string DownloadPath
        {
            get { return (string)GetValue(DownloadPathProperty); }
            set { SetValue(DownloadPathProperty, value); }
        }

        /// <summary>
        /// Only validateDownloadPath sets this flag; the XAML reads it to colour the download
        /// folder label red.
        /// </summary>
        public static readonly DependencyProperty DownloadPathErrorProperty =
            DependencyProperty.Register("DownloadPathError", typeof(bool), typeof(ConfigurationMessageBox), new PropertyMetadata(false));

        public bool DownloadPathError
        {
            get { return (bool)GetValue(DownloadPathErrorProperty); }
            set { SetValue(DownloadPathErrorProperty, value); }
        }

        /// <summary>
        /// Flags an error only when all three conditions hold: the value is not null, no such
        /// directory exists, and it does not begin with c:\ in any letter case. For example,
        /// D:\missing is flagged, C:\missing and c:\missing are not, and an existing folder never
        /// is.
        /// </summary>
        static void validateDownloadPath(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var value = e.NewValue as string;
            if (value != null &&
                !Directory.Exists(value) &&
                !value.StartsWith("c:\\", StringComparison.OrdinalIgnoreCase))
            {
                d.SetValue(DownloadPathErrorProperty, true);
            }
            else
            {
                d.SetValue(DownloadPathErrorProperty, false);
            }
        }

        /// <summary>
        /// This property has no change callback, only coercion, so every value set from binding,
        /// browsing or Default passes through coerceInstallationPath before it is stored.
        /// </summary>
        public static readonly DependencyProperty InstallationPathProperty =
            DependencyProperty.Register("InstallationPath", typeof(string), typeof(ConfigurationMessageBox), new PropertyMetadata("", null, coerceInstallationPath));

        public string InstallationPath
        {
            get { return (string)GetValue(InstallationPathProperty); }
            set { SetValue(InstallationPathProperty, value); }
        }

        /// <summary>
        /// Keeps the value only if it names an existing directory. Anything else, including null,
        /// empty or a folder not yet created, is replaced by the default configuration's
        /// installation path. The text box pushes its text when it loses focus, so a path is checked
        /// once it has been typed in full.
        /// </summary>
        static object coerceInstallationPath(DependencyObject d, object baseValue)
        {
            var value = baseValue as string;
            if (value != null)
            {
                try
                {
                    if (Directory.Exists(value))
                    {
                        return baseValue;
                    }
                }
                catch (Exception) { }
            }
            
            return ProgramConfiguration.DefaultConfiguration().InstallationPath;
        }

        public static readonly DependencyProperty OnlyDownloadModeProperty =
            DependencyProperty.Register("OnlyDownloadMode", typeof(bool), typeof(ConfigurationMessageBox), new PropertyMetadata(false));


        public bool OnlyDownloadMode
        {
            get { return (bool)GetValue(OnlyDownloadModeProperty); }
            set { SetValue(OnlyDownloadModeProperty, value); }
        }


        public static readonly DependencyProperty AllowForceSqlInstallationProperty =
            DependencyProperty.Register("AllowForceSqlInstallation", typeof(bool), typeof(ConfigurationMessageBox), new PropertyMetadata(false));

        public bool AllowForceSqlInstallation
        {
            get { return (bool)GetValue(AllowForceSqlInstallationProperty); }
            set { SetValue(AllowForceSqlInstallationProperty, value); }
        }



        public static readonly DependencyProperty AllowDownloadAllProperty =
            DependencyProperty.Register("AllowDownloadAll", typeof(bool), typeof(ConfigurationMessageBox), new PropertyMetadata(false));

        public bool AllowDownloadAll
        {
            get { return (bool)GetValue(AllowDownloadAllProperty); }
            set { SetValue(AllowDownloadAllProperty, value); }
        }

        /// <summary>
        /// Result starts false, so a dialog closed without Confirm reports false. Confirm sets it
        /// true, and both close paths copy it into the window's DialogResult.
        /// </summary>
        public static readonly DependencyProperty ResultProperty =
            DependencyProperty.Register("Result", typeof(bool?), typeof(ConfigurationMessageBox), new PropertyMetadata(false));

        public bool? Result
        {
            get { return (bool?)GetValue(ResultProperty); }
            set { SetValue(ResultProperty, value); }
        }

        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register("Command", typeof(System.Windows.Input.ICommand), typeof(ConfigurationMessageBox), new PropertyMetadata(null));

        public System.Windows.Input.ICommand Command
        {
            get { return (System.Windows.Input.ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public ConfigurationMessageBox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Relies on the control being the Window's direct content, because it reads Parent; hosted
        /// anywhere else, only Result and visibility change. WPF allows DialogResult to be set only
        /// on a window opened with ShowDialog and throws otherwise.
        /// </summary>
        private void Confirm_Click(object sender, RoutedEventArgs e)
        {
            Result = true;
            this.Visibility = Visibility.Hidden;
            var window = this.Parent as Window;
            if (window != null)
            {
                window.DialogResult = Result;
                window.Close();
            }
        }

        /// <summary>
        /// Serves the X button, the Cancel button and Escape, so every dismissal other than OK
        /// yields false.
        /// </summary>
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Result = false;
            this.Visibility = Visibility.Hidden;
            var window = this.Parent as Window;
            if (window != null)
            {
                window.DialogResult = Result;
                window.Close();
            }
        }

        private void browse_Click(object sender, RoutedEventArgs e)
        {
            OpenFolderDialog(DownloadPathProperty);
        }

        private void browseInstallation_Click(object sender, RoutedEventArgs e)
        {
            OpenFolderDialog(InstallationPathProperty);
        }

        /// <summary>
        /// Uses OpenFileDialog as a folder picker. It starts in the current folder, or in that
        /// folder's parent when the folder does not exist yet, and keeps only the directory part of
        /// the chosen name. Taking the property as a parameter lets one method serve both paths,
        /// while SetValue still triggers that property's validation or coercion.
        /// </summary>
        private void OpenFolderDialog(DependencyProperty property)
        {
            var dlg = new OpenFileDialog();
            var value = GetValue(property) as string;
            if (value != null &&
                !string.IsNullOrEmpty(value))
            {
                if (Directory.Exists(value))
                {
                    dlg.InitialDirectory = value;
                }
                else
                {
                    // Example: if C:\Apps\New is missing but C:\Apps exists, the dialog starts in
                    // C:\Apps. If the parent is missing too, the dialog keeps its own default
                    // folder.
                    var parent = Directory.GetParent(value);
                    if (parent != null &&
                        parent.Exists)
                    {
                        dlg.InitialDirectory = parent.FullName;
                    }
                }
            }
            // Name validation and file-existence checks are turned off so the placeholder file
            // name below is accepted even though no such file exists. The folder itself must still
            // exist.
            dlg.ValidateNames = false;
            dlg.CheckFileExists = false;
            dlg.CheckPathExists = true;
            dlg.Multiselect = false;

            dlg.FileName = "Wybierz folder";


            bool? result = dlg.ShowDialog();
            if (result.GetValueOrDefault())
            {
                // The placeholder becomes a file name inside the folder the user opened, so its
                // directory part is that folder. Example: after navigating to D:\Data, the name is
                // D:\Data plus the placeholder, which gives D:\Data.
                var path = System.IO.Path.GetDirectoryName(dlg.FileName);
                SetValue(property, path);
            }
        }

        private void Default_Click(object sender, RoutedEventArgs e)
        {
            // Each SetValue below goes through that property's callback or coercion, so the
            // download error flag is recomputed and the installation path is still checked for
            // existence.
            var conf = ProgramConfiguration.DefaultConfiguration();
            SetValue(InstallationPathProperty, conf.InstallationPath);
            SetValue(DownloadPathProperty, conf.DownloadPath);
            SetValue(OnlyDownloadModeProperty, conf.OnlyDownloadMode);
            SetValue(AllowForceSqlInstallationProperty, conf.AllowForceSqlInstallation);
            SetValue(AllowDownloadAllProperty, conf.AllowDownloadAll);
        }

        // MouseDown event handler for the CaptionTextBlock
        private void CaptionTextBlock_MouseDown(object sender, MouseButtonEventArgs e)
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

        // PreviewKeyDown event handler for the root user control
        private void root_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Check if the key pressed is the Escape key
            if (e.Key == Key.Escape)
            {
                // Call the Close_Click method
                Close_Click(this, new RoutedEventArgs());
            }
        }

        private void root_Loaded(object sender, RoutedEventArgs e)
        {
            // Puts keyboard focus inside the control when it loads, so key presses, including
            // Escape, route through root_PreviewKeyDown. Confirm is also the IsDefault button, so
            // Enter confirms.
            System.Windows.Input.Keyboard.Focus(Confirm);
        }

        /// <summary>
        /// Colours a text box red whenever its text is not an existing directory, so an empty box
        /// is red too, and transparent otherwise. It judges only the text and sets no property.
        /// </summary>
        private void path_TextChanged(object sender, TextChangedEventArgs e)
        {
            var textBox = sender as TextBox;
            if (textBox != null)
            {
                string text = textBox.Text;
                if (text != null && !Directory.Exists(text))
                {
                    textBox.Background = System.Windows.Media.Brushes.Red;
                }
                else
                {
                    textBox.Background = System.Windows.Media.Brushes.Transparent;
                }
            }

        }

    }
}
