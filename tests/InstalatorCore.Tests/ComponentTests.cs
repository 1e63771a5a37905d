/*
 * Checks component logic against real data: dependency walking over a version table, lookup in the
 * Windows uninstall list, the check of the Windows build against a table of types, and the search
 * for running processes by name. The registry tests write their own keys and remove them in
 * finally blocks, so a failed assertion leaves nothing behind.
 */
using InstalatorCore.Components;
using InstalatorCore.Components.DatabaseEntities;
using InstalatorCore.Components.DatabaseEntities.Types;
using InstalatorCore.Extensions;
using InstalatorCore.Windows;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Xunit;

namespace InstalatorCore.Tests
{
    public class ComponentTests
    {
        [Fact]
        public void DependenciesAreFollowedThroughOthersEachOnce()
        {
            // 1 needs 2 and 3, 2 needs 3 and 4, 4 needs 1 again.
            var table = new List<ComponentVersion> { Version(1, 2, 3), Version(2, 3, 4), Version(3), Version(4, 1), Version(5) };
            // A null entry in the dependency list must be skipped rather than followed.
            table[1].Depends.Add(null);

            // Tracing from 1: 2 and 3 come first, 4 is reached through 2, and 3 is not repeated. 4
            // points back to 1, which is not listed, and 5 is never reached.
            Assert.Equal(new[] { 2, 3, 4 }, table[0].GetAllDependencies(table).Select(p => p.Id));
            var components = new[]
            {
                new Component { Symbol = "A", ComponentVersion = { table[0], table[1] } },
                new Component { Symbol = "B", ComponentVersion = { table[3] } }
            };
            // Version 4 belongs to component B, so the conversion returns that component.
            Assert.Equal("B", table[3].ConvertToComponent(components).Symbol);
        }

        [Fact]
        public void InstalledProductIsFoundInTheUninstallList()
        {
            // A new GUID under the current user's uninstall list keeps this entry apart from any
            // other.
            var key = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{" + Guid.NewGuid() + "}";
            using (var entry = Registry.CurrentUser.CreateSubKey(key))
            {
                entry.SetValue("DisplayName", "RALSAVEL Fakturka Test 8.90");
                entry.SetValue("DisplayVersion", "8.90.2");
            }

            try
            {
                var check = new ComponentCheck(new RegistryCheck());
                // The search text is lower case and only the start of the stored display name, yet
                // it matches.
                var found = check.CheckInstalled(new ComponentVersion { RegistryDisplayName = "ralsavel fakturka test" }).Single();

                Assert.True(found.IsInstalled);
                Assert.Equal("8.90.2", found.DisplayVersion);
                // The display version text is also parsed into a Version.
                Assert.Equal(new Version(8, 90, 2), found.Version);
                Assert.Empty(check.CheckInstalled(new ComponentVersion { RegistryDisplayName = "RALSAVEL Kadry Test" }));
                Assert.Empty(check.CheckInstalled(null));
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(key);
            }
        }

        [Fact]
        public void InstallabilityFollowsTheWindowsTable()
        {
            // Mono's registry has no Windows build: one is written for the test and removed after it.
            var key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion");
            // Only a value written here is deleted afterwards; an existing build number is left as
            // it was.
            var added = key.GetValue("CurrentBuildNumber") == null;
            if (added)
            {
                key.SetValue("CurrentBuildNumber", "19045");
            }

            try
            {
                var build = int.Parse((string)key.GetValue("CurrentBuildNumber"));
                var check = new ComponentCheck(new RegistryCheck());
                // Built around the current build. With 19045, for example, type 5 needs 19044 and
                // type 6 needs 19046.
                var windows = new List<WindowsType>
                {
                    new WindowsType { Id = 1, WindowsTypeBuild = "0" },
                    new WindowsType { Id = 5, WindowsTypeBuild = (build - 1).ToString() },
                    new WindowsType { Id = 6, WindowsTypeBuild = (build + 1).ToString() }
                };

                // A minimum type whose build is at most the current one allows installation and
                // one above it does not. A version with no requirement is installable.
                Assert.True(check.IsInstallable(new ComponentVersion { Requirement = new Requirement { DesktopOSMin = 5 } }, windows));
                Assert.False(check.IsInstallable(new ComponentVersion { Requirement = new Requirement { DesktopOSMin = 6 } }, windows));
                Assert.True(check.IsInstallable(new ComponentVersion(), windows));
            }
            finally
            {
                if (added)
                {
                    key.DeleteValue("CurrentBuildNumber");
                }

                key.Dispose();
            }
        }

        [Fact]
        public void RunningProcessesOfAProductAreFound()
        {
            var current = Process.GetCurrentProcess();
            // Process names are separated by semicolons, and the test's own process must be found
            // despite the unknown name before it.
            var found = new ComponentCheck(new RegistryCheck()).FindRunningProcess(new Component { ProcessNames = "no-such-process;" + current.ProcessName });

            Assert.Contains(found, p => p.Id == current.Id);
        }

        /// <summary>
        /// Builds a version with the given id and one dependency entry per id.
        /// </summary>
        private static ComponentVersion Version(int id, params int[] dependencies)
        {
            var version = new ComponentVersion { Id = id };
            version.Depends.AddRange(dependencies.Select(p => new Depends { DependencyId = p }));
            return version;
        }
    }
}
