/*
 * Implements IPrompt by showing a borderless modal feedback dialog centred on the main window. It
 * queues the dialog on the UI dispatcher, so ShowPrompt returns at once and the answer arrives
 * only through the callback. The text comes from entry 51 of GlobalMessages, with literal "\n"
 * sequences turned into real line breaks. It falls back to the built-in message when the list is
 * too short or that entry is empty.
 */
using Instalator.View.Popups;
using InstalatorCore.Logging;
using System;
using System.Windows;

namespace Instalator.Commons
{
    internal class NLogPrompt : IPrompt
    {
        private bool? result;
        private static string fallbackMessage = $"Wystąpił błąd. Pozwól nam go rozwiązać. Potrzebujemy od Ciebie trochę szczegółow. Czy możemy wysłać:{"\n"}- dzinnik instalacji{"\n"}- informację o systemie operacyjnym{"\n"}Zostaw nam kontakt do siebie jak będziemy znać przyczynę błedu odezwiemy się.{"\n"}";

        public void ShowPrompt(Action<bool> callback)
        {
            try
            {
                // The catch covers only queuing the action; any exception inside it is raised
                // later on the dispatcher, outside this try.
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (Application.Current.MainWindow == null)
                    {
                        // Without a main window the dialog has no owner, so nothing is shown and
                        // the callback is never called.
                        return;
                    }

                    var sendFeedback = new Window
                    {
                        Content = new SendFeedback
                        {
                            Message = GlobalMessages.Messages.Count <= 51 || string.IsNullOrEmpty(GlobalMessages.Messages[51]) ? fallbackMessage : GlobalMessages.Messages[51].Replace("\\n", Environment.NewLine),
                            Caption = "Błąd",
                            MessageType = "Error",
                        },
                        Owner = Application.Current.MainWindow,
                        WindowStyle = WindowStyle.None,
                        WindowStartupLocation = WindowStartupLocation.CenterOwner,
                        SizeToContent = SizeToContent.WidthAndHeight,
                        ResizeMode = ResizeMode.NoResize,
                        ShowInTaskbar = false,
                    };

                    result = sendFeedback.ShowDialog();
                    // A null dialog result, from a window closed without setting one, counts as
                    // false.
                    callback(result.GetValueOrDefault());
                }));
            }
            catch (Exception)
            {
                // ignored
            }
        }
    }
}
