/*
 * Writes three SQL Server instances into the machine registry, each named in the instance list and
 * given a patch level and edition under its own setup key. It checks the status given to each
 * against a minimum version and a list of editions. The values and keys are removed in the finally
 * block.
 */
using InstalatorCore.Sql;
using InstalatorCore.Windows;
using Microsoft.Win32;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace InstalatorCore.Tests
{
    public class SqlTests
    {
        private const string SqlServerKey = @"SOFTWARE\Microsoft\Microsoft SQL Server";

        [Fact]
        public void InstancesAreCheckedAgainstTheRequirement()
        {
            var instances = new[]
            {
                ("TESTEXPRESS", "15.0.2000.5", "Express Edition (64-bit)"),
                ("TESTDEVELOPER", "15.0.2000.5", "Developer Edition (64-bit)"),
                ("TESTOLD", "10.50.1600.1", "Express Edition")
            };
            using (var names = Registry.LocalMachine.CreateSubKey(SqlServerKey + @"\Instance Names\SQL"))
            {
                foreach (var (name, patchLevel, edition) in instances)
                {
                    // Each name maps to the key whose Setup subkey holds its patch level and
                    // edition.
                    names.SetValue(name, "MSSQL." + name);
                    using (var setup = Registry.LocalMachine.CreateSubKey($@"{SqlServerKey}\MSSQL.{name}\Setup"))
                    {
                        setup.SetValue("PatchLevel", patchLevel);
                        setup.SetValue("Edition", edition);
                    }
                }
            }

            try
            {
                var registry = new RegistryCheck();
                var check = new SqlInstalledCheck(registry, new SqlInstanceFactory(registry), new FirewallTool());

                // Version 15.0 meets 13.0 and 10.50 does not, and Developer is not among the
                // allowed editions.
                var found = check.CheckSqlInstances("13.0", new List<string> { "Express", " Standard" }).ToDictionary(p => p.SqlInstance.InstanceName, p => p.Status);
                // TCP is off for the supported instance: only this computer can use it.
                Assert.Equal(CandidateStatus.RemotelyNotAccessible, found["TESTEXPRESS"]);
                Assert.Equal(CandidateStatus.SQL_Server_Edition_Is_Not_Supported, found["TESTDEVELOPER"]);
                Assert.Equal(CandidateStatus.SQL_Server_Version_Is_Too_Low, found["TESTOLD"]);

                // With no minimum and no editions, every instance passes on to the remote check.
                // Other instances on the machine are filtered out by the name prefix.
                var all = check.CheckSqlInstances("", new List<string>()).Where(p => p.SqlInstance.InstanceName.StartsWith("TEST")).ToList();
                Assert.Equal(3, all.Count);
                Assert.All(all, p => Assert.Equal(CandidateStatus.RemotelyNotAccessible, p.Status));
                // Patch levels are parsed into Version values, so the highest is the 15.0 one.
                Assert.Equal(new System.Version(15, 0, 2000, 5), all.Max(p => p.SqlInstance.PatchLevel));
            }
            finally
            {
                using (var names = Registry.LocalMachine.OpenSubKey(SqlServerKey + @"\Instance Names\SQL", true))
                {
                    foreach (var (name, _, _) in instances)
                    {
                        names.DeleteValue(name);
                        Registry.LocalMachine.DeleteSubKeyTree($@"{SqlServerKey}\MSSQL.{name}");
                    }
                }
            }
        }
    }
}
