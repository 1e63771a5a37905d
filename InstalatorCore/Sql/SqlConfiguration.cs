using InstalatorCore.Windows;
using Microsoft.Win32;
using NLog;
using System;
using System.IO;
using System.Linq;
using System.ServiceProcess;

namespace InstalatorCore.Sql
{
    public interface ISqlConfiguration
    {
        void Configure(string instanceName);
    }

    /// <summary>
    /// Opens a freshly installed instance to the other computers of the network.
    /// </summary>
    public class SqlConfiguration : ISqlConfiguration
    {
        private const string DefaultInstance = "MSSQLSERVER";
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
        private readonly FirewallTool _firewallTool;
        private readonly RegistryCheck _registryCheck;

        public SqlConfiguration(FirewallTool firewallTool, RegistryCheck registryCheck)
        {
            _firewallTool = firewallTool;
            _registryCheck = registryCheck;
        }

        internal static string FirewallRuleName(string instanceName) => $"SQL Server ({instanceName})";

        /// <summary>
        /// Turns on TCP, lets the instance's program through the firewall and restarts its service so
        /// that TCP takes effect. A named instance listens on a port of its own choosing, which
        /// clients learn from SQL Server Browser on UDP 1434: that port is let in and the service set
        /// to start with Windows. A failure is logged.
        /// </summary>
        public void Configure(string instanceName)
        {
            try
            {
                var instance = new SqlInstanceFactory(_registryCheck).GetInstances()
                    .FirstOrDefault(p => string.Equals(p.InstanceName, instanceName, StringComparison.OrdinalIgnoreCase));
                if (instance == null)
                {
                    _logger.Error($"Nie znaleziono instancji {instanceName}");
                    return;
                }

                _registryCheck.SetValue(RegistryHive.LocalMachine, instance.View, instance.TcpKey, "Enabled", 1);
                if (_registryCheck.GetValue(RegistryHive.LocalMachine, instance.View, instance.Key + @"\Setup", "SQLBinRoot") is string binRoot)
                {
                    _firewallTool.AllowProgram(FirewallRuleName(instance.InstanceName), Path.Combine(binRoot, "sqlservr.exe"));
                }

                var named = !DefaultInstance.Equals(instance.InstanceName, StringComparison.OrdinalIgnoreCase);
                if (named)
                {
                    _firewallTool.AllowPort("SQL Server Browser", "UDP", 1434);
                    OSHelper.RunTool("sc", "config SQLBrowser start= auto");
                    RestartService("SQLBrowser");
                }

                RestartService(named ? "MSSQL$" + instance.InstanceName : DefaultInstance);
                _logger.Info($"Skonfigurowano instancję {instance.InstanceName}");
            }
            catch (Exception ex) when (ex is InvalidOperationException || ex is System.ServiceProcess.TimeoutException)
            {
                _logger.Error(ex, $"Nie udało się skonfigurować instancji {instanceName}");
            }
        }

        private static void RestartService(string name)
        {
            var timeout = TimeSpan.FromMinutes(2);
            using (var service = new ServiceController(name))
            {
                if (service.Status != ServiceControllerStatus.Stopped)
                {
                    service.Stop();
                    service.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
                }

                service.Start();
                service.WaitForStatus(ServiceControllerStatus.Running, timeout);
            }
        }
    }
}
