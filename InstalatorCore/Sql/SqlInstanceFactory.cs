/*
 * Lists the SQL Server instances named in the registry's instance-name list and builds an
 * SqlInstance for each from its setup key. It walks the machine's registry views in order, so
 * 64-bit instances are read before 32-bit ones, and a name already taken from an earlier view is
 * skipped. Reads go through the injected RegistryCheck, which gives no names for a missing key, so
 * a machine without that key yields no instances.
 */
using InstalatorCore.Windows;
using Microsoft.Win32;
using System;
using System.Collections.Generic;

namespace InstalatorCore.Sql
{
    public class SqlInstanceFactory
    {
        internal const string SqlServerKey = @"SOFTWARE\Microsoft\Microsoft SQL Server";
        private const string InstanceNamesKey = SqlServerKey + @"\Instance Names\SQL";
        private readonly RegistryCheck _registryCheck;

        public SqlInstanceFactory(RegistryCheck registryCheck)
        {
            _registryCheck = registryCheck;
        }

        /// <summary>
        /// The instances that SQL Server setup lists in the registry, of 64-bit and of 32-bit SQL
        /// Server, with the version and edition of their setup key.
        /// </summary>
        internal IEnumerable<SqlInstance> GetInstances()
        {
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var view in RegistryCheck.MachineViews)
            {
                foreach (var name in _registryCheck.GetValueNames(RegistryHive.LocalMachine, view, InstanceNamesKey))
                {
                    // A value that is not a string is skipped before the name is recorded, so the
                    // same name can still be taken from a later view.
                    if (!(_registryCheck.GetValue(RegistryHive.LocalMachine, view, InstanceNamesKey, name) is string id) || !seen.Add(name))
                    {
                        continue;
                    }

                    var setup = $@"{SqlServerKey}\{id}\Setup";
                    // PatchLevel is preferred and Version is the fallback; when both are missing
                    // or unparsable, the instance gets a null PatchLevel.
                    var patchLevel = _registryCheck.GetValue(RegistryHive.LocalMachine, view, setup, "PatchLevel") as string
                        ?? _registryCheck.GetValue(RegistryHive.LocalMachine, view, setup, "Version") as string;
                    var edition = _registryCheck.GetValue(RegistryHive.LocalMachine, view, setup, "Edition") as string;
                    yield return new SqlInstance(name, id, view, Version.TryParse(patchLevel, out var version) ? version : null, edition);
                }
            }
        }
    }
}
