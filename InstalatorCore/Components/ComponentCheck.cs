/*
 * Checks a catalogue version against this machine. It finds the copies of the product that Windows
 * lists as installed, matched by the start of the uninstall DisplayName. It decides whether the
 * running Windows meets the version's minimum, and finds which of the product's processes are
 * running. Registry reads go through the given RegistryCheck, and IComponentCheck lets callers
 * supply another implementation.
 */
using InstalatorCore.Components.Abstract;
using InstalatorCore.Components.DatabaseEntities.Types;
using InstalatorCore.Windows;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace InstalatorCore.Components
{
    public interface IComponentCheck
    {
        IEnumerable<ProductDetails> CheckInstalled(ComponentVersion componentVersion);

        bool IsInstallable(ComponentVersion componentVersion, List<WindowsType> windowsTypes);

        Process[] FindRunningProcess(Component component);
    }

    public class ComponentCheck : IComponentCheck
    {
        private readonly RegistryCheck _registryCheck;

        public ComponentCheck(RegistryCheck registryCheck)
        {
            _registryCheck = registryCheck;
        }

        /// <summary>
        /// Installed copies of the version's product, empty when there are none.
        /// </summary>
        public IEnumerable<ProductDetails> CheckInstalled(ComponentVersion componentVersion)
        {
            var name = componentVersion?.RegistryDisplayName;
            // Without a RegistryDisplayName a version cannot be matched, so it counts as not
            // installed.
            if (string.IsNullOrEmpty(name))
            {
                return new List<ProductDetails>();
            }

            // The prefix match ignores case, so Prod matches both Prod 2.1 and Production Tools.
            // ToList reads the registry once, here.
            return UninstallList.Read(_registryCheck)
                .Where(p => p.DisplayName.StartsWith(name, StringComparison.OrdinalIgnoreCase))
                .Select(p => p.Details)
                .ToList();
        }

        /// <summary>
        /// The current Windows is the row of the table with the highest build not above this
        /// machine's; the version can be installed when that row meets its requirement.
        /// </summary>
        public bool IsInstallable(ComponentVersion componentVersion, List<WindowsType> windowsTypes)
        {
            if (componentVersion.Requirement == null)
            {
                return true;
            }

            // OSHelper's build is used when it parses as a number; otherwise Environment's build
            // is used.
            var build = int.TryParse(OSHelper.GetWindowsBuild(), out var number) ? number : Environment.OSVersion.Version.Build;
            // A row whose build does not parse gets int.MaxValue and so is never chosen. With rows
            // at 10240 and 22000 and a machine on 19045, the 10240 row is current. Among equal
            // builds, the last one in table order wins.
            var current = windowsTypes
                .Select(p => new { p.Id, Build = int.TryParse(p.WindowsTypeBuild, out var b) ? b : int.MaxValue })
                .Where(p => p.Build <= build)
                .OrderBy(p => p.Build)
                .LastOrDefault();

            // When no row is at or below this machine's build, the version is not installable.
            return current != null && current.Id >= componentVersion.Requirement.DesktopOSMin;
        }

        public Process[] FindRunningProcess(Component component)
        {
            // A null component or null names give an empty array. Names are trimmed, so app; tool
            // looks up processes named app and tool.
            return (component?.ProcessNames ?? "")
                .Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                .SelectMany(p => Process.GetProcessesByName(p.Trim()))
                .ToArray();
        }
    }
}
