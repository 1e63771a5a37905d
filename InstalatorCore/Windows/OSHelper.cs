using Microsoft.Win32;
using NLog;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing.Printing;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

namespace InstalatorCore.Windows
{
    /// <summary>
    /// The operating system: its version, the network, processes, the restart and the task that starts
    /// the installer again after it, and printers.
    /// </summary>
    public static class OSHelper
    {
        private const string CurrentVersionKey = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";
        private const string AutoRunTaskName = "Instalator - wznowienie instalacji";
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Windows Vista with Service Pack 2, Windows 7 with Service Pack 1 or newer.
        /// </summary>
        public static bool SystemCompatible()
        {
            var os = Environment.OSVersion;
            if (os.Platform != PlatformID.Win32NT)
            {
                return false;
            }

            int.TryParse(Regex.Match(os.ServicePack ?? "", @"\d+").Value, out var servicePack);
            var version = os.Version;
            return version.Major > 6 || version.Major == 6 && (version.Minor > 1 || version.Minor == 1 && servicePack >= 1 || version.Minor == 0 && servicePack >= 2);
        }

        /// <summary>
        /// True when the address answers a GET with a success.
        /// </summary>
        public static bool CheckOnline(string url)
        {
            try
            {
                var request = WebRequest.Create(url);
                request.Timeout = 10000;
                using (request.GetResponse())
                {
                    return true;
                }
            }
            catch (Exception ex) when (ex is WebException || ex is UriFormatException || ex is NotSupportedException || ex is ArgumentNullException)
            {
                _logger.Info($"Brak połączenia z {url}: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// The name of the system with its release, build and bitness, for the main window.
        /// </summary>
        public static string GetWindowsVersion()
        {
            string Read(string name) => new RegistryCheck().GetValue(RegistryHive.LocalMachine, RegistryCheck.MachineViews[0], CurrentVersionKey, name) as string;

            var name = Read("ProductName");
            if (name == null)
            {
                return Environment.OSVersion.VersionString;
            }

            var build = GetWindowsBuild();
            // Windows 11 keeps the product name of Windows 10.
            if (int.TryParse(build, out var number) && number >= 22000)
            {
                name = name.Replace("Windows 10", "Windows 11");
            }

            var release = Read("DisplayVersion") ?? Read("ReleaseId") ?? Read("CSDVersion");
            return string.Join(" ", new[] { name, release }.Where(p => !string.IsNullOrEmpty(p))) + $" ({build}, {(Environment.Is64BitOperatingSystem ? 64 : 32)}-bit)";
        }

        public static string GetWindowsBuild()
        {
            return new RegistryCheck().GetValue(RegistryHive.LocalMachine, RegistryCheck.MachineViews[0], CurrentVersionKey, "CurrentBuildNumber") as string
                ?? Environment.OSVersion.Version.Build.ToString();
        }

        public static Process[] CheckProcessRunning(string processName)
        {
            return Process.GetProcessesByName(processName);
        }

        /// <summary>
        /// Has Task Scheduler start this program, with the same arguments and highest rights, at the
        /// user's next logon; the next start removes the task.
        /// </summary>
        public static bool AutoRunEnable()
        {
            var arguments = Environment.GetCommandLineArgs().Skip(1).Select(p => p.Contains(" ") ? $"\\\"{p}\\\"" : p);
            var command = string.Join(" ", new[] { $"\\\"{Process.GetCurrentProcess().MainModule.FileName}\\\"" }.Concat(arguments));
            return RunTool("schtasks", $"/Create /F /TN \"{AutoRunTaskName}\" /SC ONLOGON /RL HIGHEST /TR \"{command}\"") == 0;
        }

        public static void RemoveTaskFromTaskScheduler()
        {
            RunTool("schtasks", $"/Delete /F /TN \"{AutoRunTaskName}\"");
        }

        public static void Restart()
        {
            _logger.Info("Ponowne uruchomienie komputera");
            RunTool("shutdown", "/r /t 0");
        }

        /// <summary>
        /// Null when there is no default printer.
        /// </summary>
        public static string GetDefaultPrinter()
        {
            var size = 0;
            GetDefaultPrinterW(null, ref size);
            var name = new StringBuilder(size);
            return size > 0 && GetDefaultPrinterW(name, ref size) ? name.ToString() : null;
        }

        public static IEnumerable<string> GetPrinters()
        {
            return PrinterSettings.InstalledPrinters.Cast<string>().ToList();
        }

        public static void SetDefaultPrinter(string printerName)
        {
            if (!SetDefaultPrinterW(printerName))
            {
                _logger.Error($"Nie udało się ustawić domyślnej drukarki {printerName}: błąd {Marshal.GetLastWin32Error()}");
            }
        }

        /// <summary>
        /// Runs a system tool without a window and gives its exit code, or -1 when it cannot start.
        /// </summary>
        internal static int RunTool(string tool, string arguments)
        {
            try
            {
                using (var process = Process.Start(new ProcessStartInfo(tool, arguments) { UseShellExecute = false, CreateNoWindow = true }))
                {
                    process.WaitForExit();
                    _logger.Debug($"{tool} {arguments}: {process.ExitCode}");
                    return process.ExitCode;
                }
            }
            catch (Win32Exception ex)
            {
                _logger.Error(ex, $"Nie udało się uruchomić {tool}");
                return -1;
            }
        }

        [DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool GetDefaultPrinterW(StringBuilder buffer, ref int size);

        [DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool SetDefaultPrinterW(string printerName);
    }
}
