using Microsoft.Win32;
using NLog;
using System.Linq;

namespace InstalatorCore.Windows
{
    /// <summary>
    /// Whether Windows waits for a restart: after servicing, after Windows Update, or with files to
    /// replace at the next start (which SQL Server setup refuses too).
    /// </summary>
    public class RestartPending
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
        private readonly RegistryCheck _registryCheck = new RegistryCheck();

        public bool Check()
        {
            var view = RegistryCheck.MachineViews[0];
            var pending = _registryCheck.KeyExists(RegistryHive.LocalMachine, view, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Component Based Servicing\RebootPending")
                || _registryCheck.KeyExists(RegistryHive.LocalMachine, view, @"SOFTWARE\Microsoft\Windows\CurrentVersion\WindowsUpdate\Auto Update\RebootRequired")
                || _registryCheck.GetValue(RegistryHive.LocalMachine, view, @"SYSTEM\CurrentControlSet\Control\Session Manager", "PendingFileRenameOperations") is string[] files && files.Any(p => p.Length > 0);

            if (pending)
            {
                _logger.Info("System oczekuje na ponowne uruchomienie");
            }

            return pending;
        }
    }
}
