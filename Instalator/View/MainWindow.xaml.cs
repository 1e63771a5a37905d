/*
 * Code-behind for the borderless main window. Its own title-bar buttons and drag area replace the
 * system chrome that WindowStyle None removes, closing asks for confirmation in a modal popup, and
 * sizes below the minimum are pushed back up.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Interop;
using InstalatorCore.Commons;
using InstalatorCore.Windows;
using InstalatorCore.Configuration;
using InstalatorCore.Catalogue.Abstract;
using System.Linq.Expressions;
using Instalator.ViewModel;
using Instalator.Commons;
using NLog;

namespace Instalator.View
{
    public partial class MainWindow : Window
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Inicjalizuje nowe okno
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            // PixelsPerDip is the display scale factor, for example 1.25 at 120 DPI, and it is
            // logged once when the window is built.
            _logger.Info("Dpi: " + VisualTreeHelper.GetDpi(this).PixelsPerDip);
        }

        private void minButton_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void maxButton_Click(object sender, RoutedEventArgs e)
        {
            // From minimized, the button maximizes; otherwise it toggles between maximized and
            // normal.
            if (this.WindowState != System.Windows.WindowState.Maximized)
            {
                this.WindowState = System.Windows.WindowState.Maximized;
            }
            else
            {
                this.WindowState = System.Windows.WindowState.Normal;
            }
        }

        private void closeButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void TextBlock_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws unless the left button is down, so it is called only on a
            // left-button press.
            if (e.LeftButton == MouseButtonState.Pressed)
                DragMove();
        }

        /// <summary>
        /// Runs for every close request, the X button included, and cancels the request unless the
        /// user confirms.
        /// </summary>
        private void root_Closing(object sender, CancelEventArgs e)
        {
            var mainWindow = App.Current.MainWindow;
            if (mainWindow != null && mainWindow.IsLoaded) // Kiedy program wyłączono przez zmiany w rejestrze (ESET) powoduje, że okno fokusuje się
            {
                // Each text comes from GlobalMessages only when the list is long enough for its
                // index. For example, with 61 messages the message and caption use indexes 60 and
                // 59, while both buttons fall back to their defaults.
                var closeWindow = new Window()
                {
                    Content = new View.Popups.CustomMessageBox()
                    {
                        Message = GlobalMessages.Messages.Count > 60
                                ? GlobalMessages.Messages[60]
                                : "Czy zakończyć pracę z programem Instalator ERP?",
                        Caption = GlobalMessages.Messages.Count > 59
                                ? GlobalMessages.Messages[59]
                                : "Zamknąć program?",
                        CancelButtonText = GlobalMessages.Messages.Count > 62
                                ? GlobalMessages.Messages[62]
                                : "Nie",
                        OKButtonText = GlobalMessages.Messages.Count > 61
                                ? GlobalMessages.Messages[61]
                                : "Tak"
                    },
                    Owner = mainWindow,
                    SizeToContent = SizeToContent.WidthAndHeight,
                    WindowStyle = WindowStyle.None,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    ResizeMode = ResizeMode.NoResize,
                    ShowInTaskbar = false
                };

                var result = closeWindow.ShowDialog(); // bool?
                // Only an explicit true keeps the close, so false and null both cancel it.
                if (result != true)
                {
                    e.Cancel = true;
                }
            }
        }

        private void root_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Writes the minimum back whenever the new size falls below MinWidth or MinHeight.
            if (e.NewSize.Width < MinWidth)
                Width = MinWidth;
            if (e.NewSize.Height < MinHeight)
                Height = MinHeight;
        }
    }
}
