using InstalatorCore.Windows;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;

namespace InstalatorCore.Sql
{
    public interface ISqlInstalledCheck
    {
        IEnumerable<SqlInstanceStatus> CheckSqlInstances(string minVersion, List<string> editions);
    }

    public class SqlInstalledCheck : ISqlInstalledCheck
    {
        private readonly RegistryCheck _registryCheck;
        private readonly SqlInstanceFactory _factory;
        private readonly FirewallTool _firewallTool;

        public SqlInstalledCheck(RegistryCheck registryCheck, SqlInstanceFactory factory, FirewallTool firewallTool)
        {
            _registryCheck = registryCheck;
            _factory = factory;
            _firewallTool = firewallTool;
        }

        /// <summary>
        /// Every instance of this machine with its status against the requirement: its version at
        /// least minVersion, its edition containing one of the editions; an empty minVersion or list
        /// asks for nothing. A suitable instance that does not take TCP connections, or that the
        /// firewall does not let in, is RemotelyNotAccessible.
        /// </summary>
        public IEnumerable<SqlInstanceStatus> CheckSqlInstances(string minVersion, List<string> editions)
        {
            var min = Version.TryParse(minVersion, out var parsed) || Version.TryParse(minVersion + ".0", out parsed) ? parsed : null;
            var wanted = (editions ?? new List<string>()).Select(p => p.Trim()).Where(p => p.Length > 0).ToList();

            return _factory.GetInstances().Select(p => new SqlInstanceStatus(p, GetStatus(p, min, wanted))).ToList();
        }

        private CandidateStatus GetStatus(SqlInstance instance, Version min, List<string> editions)
        {
            if (min != null && (instance.PatchLevel == null || instance.PatchLevel < min))
            {
                return CandidateStatus.SQL_Server_Version_Is_Too_Low;
            }

            if (editions.Count > 0 && !editions.Any(p => (instance.Edition ?? "").IndexOf(p, StringComparison.OrdinalIgnoreCase) >= 0))
            {
                return CandidateStatus.SQL_Server_Edition_Is_Not_Supported;
            }

            var tcpEnabled = Equals(_registryCheck.GetValue(RegistryHive.LocalMachine, instance.View, instance.TcpKey, "Enabled"), 1);
            return tcpEnabled && _firewallTool.RuleExists(SqlConfiguration.FirewallRuleName(instance.InstanceName))
                ? CandidateStatus.Match
                : CandidateStatus.RemotelyNotAccessible;
        }
    }
}
