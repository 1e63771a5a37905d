using NLog;
using System;
using System.Diagnostics;

namespace InstalatorCore.Instal
{
    public interface IInstallationService
    {
        event EventHandler<InstallationCompletedEventArgs> InstallationCompleted;

        int? Install(string tool, string arguments, bool wait, int timeout);
    }

    /// <summary>
    /// Runs an installer through the shell, as Explorer would: a program, or a package opened by its
    /// own tool, which may ask for elevation.
    /// </summary>
    public class InstallationService : IInstallationService
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        public event EventHandler<InstallationCompletedEventArgs> InstallationCompleted;

        /// <summary>
        /// The unit of Install's timeout.
        /// </summary>
        internal TimeSpan TimeoutUnit { get; set; } = TimeSpan.FromMinutes(1);

        /// <summary>
        /// Starts the tool with the arguments and, when asked to wait, gives its exit code once it
        /// ends within the timeout and raises InstallationCompleted with it. Null when not waiting, when
        /// the shell handed the file to a program already running, or when the tool is still running
        /// at the timeout: it is left running, as killing an installer half way leaves a broken
        /// installation, and the caller waits for Windows Installer instead.
        /// </summary>
        public int? Install(string tool, string arguments, bool wait, int timeout)
        {
            using (var process = Process.Start(new ProcessStartInfo(tool, arguments ?? "")))
            {
                if (!wait || process == null)
                {
                    return null;
                }

                if (!process.WaitForExit((int)Math.Min(int.MaxValue, TimeoutUnit.TotalMilliseconds * timeout)))
                {
                    _logger.Warn($"Instalator {tool} nie zakończył się w czasie {timeout} x {TimeoutUnit}");
                    return null;
                }

                _logger.Info($"Instalator {tool} zakończył się kodem {process.ExitCode}");
                InstallationCompleted?.Invoke(this, new InstallationCompletedEventArgs(process.ExitCode));
                return process.ExitCode;
            }
        }
    }
}
