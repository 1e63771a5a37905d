/*
 * Brings another running copy of this program to the front. It looks for processes with the
 * current process's name, other than itself, whose main window title starts with the given text,
 * case-insensitively. The first such window is restored if it is minimized and then activated
 * through user32; when there is none, nothing happens.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;

namespace InstalatorCore.Windows
{
    public static class RunningInstance
    {
        private const int SW_RESTORE = 9;

        /// <summary>
        /// Restores and activates the main window, titled with windowTitle at its start, of another
        /// running copy of this program.
        /// </summary>
        public static void BringMainWindowToFront(string windowTitle)
        {
            var current = Process.GetCurrentProcess();
            // Processes without a main window have a zero handle, and the final filter passes over
            // them to the next candidate.
            var window = Process.GetProcessesByName(current.ProcessName)
                .Where(p => p.Id != current.Id && p.MainWindowTitle.StartsWith(windowTitle, StringComparison.OrdinalIgnoreCase))
                .Select(p => p.MainWindowHandle)
                .FirstOrDefault(p => p != IntPtr.Zero);
            if (window == IntPtr.Zero)
            {
                return;
            }

            // A minimized window is restored first, so that activating it also shows it.
            if (IsIconic(window))
            {
                ShowWindow(window, SW_RESTORE);
            }

            SetForegroundWindow(window);
        }

        [DllImport("user32.dll")]
        private static extern bool IsIconic(IntPtr window);

        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr window, int command);

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr window);
    }
}
