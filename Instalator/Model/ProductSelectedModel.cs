/*
 * Estimates the disk space needed to download and install a selection of components and compares
 * it with free space on the drives holding the configured download and installation paths.
 */
using Instalator.Commons;
using InstalatorCore.Configuration;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Instalator.Model
{
    internal class ProductSelectedModel
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        public long CalculateRequiredSpaceForDownload(List<ComponentVersionExtended> components)
        {
            // Only components whose installer file is not already on disk need download space.
            return components
                .Where(p => !File.Exists(p.ComponentVersion.Installation.LocalPath))
                .Sum(p => p.ComponentVersion.Installation.LocalSize); // miejsce wymagane do pobrania pliku
        }

        public long CalculateRequiredSpaceForInstallation(List<ComponentVersionExtended> components)
        {
            // With more than one component the sum is divided by 1.5, e.g. 3 GB + 6 GB = 9 GB
            // becomes 6 GB.
            long requiredSpace = components.Sum(p => p.SpaceRequiredForInstallation); // wymagane miejsce na instalacje

            if (components.Count > 1)
            {
                requiredSpace = (long)(requiredSpace / 1.5);
            }

            // 6442450944 bytes is 6 × 1024³; the result is never below this floor, even for a
            // single small component.
            long requiredSpaceMin = 6442450944; //miejsce wymagane podczas instalacji

            return Math.Max(requiredSpace, requiredSpaceMin);
        }

        public long AvailableSpace(string path)
        {
            // A relative path is first made absolute so its drive root can be found.
            var driveInfo = new DriveInfo(Path.GetPathRoot(Path.GetFullPath(path)));

            // This is the free space available to the current user, which can be less than the
            // drive's total free space.
            return driveInfo.AvailableFreeSpace;
        }

        public bool CheckEnoughSpaceForDownload(List<ComponentVersionExtended> components)
        {
            long required = CalculateRequiredSpaceForDownload(components);
            long available = AvailableSpace(ProgramConfiguration.Instance.ReadConfiguration().DownloadPath);
            _logger.Info($"Dostępne miejsce {available} B wymagane miejsce do pobrania {required} B");

            // Equal amounts count as not enough space.
            return available > required;
        }

        public bool CheckEnoughSpaceForInstallation(List<ComponentVersionExtended> components)
        {
            long required = CalculateRequiredSpaceForInstallation(components);
            long available = AvailableSpace(ProgramConfiguration.Instance.ReadConfiguration().InstallationPath);

            _logger.Info($"Dostępne miejsce {available} B wymagane miejsce do instalacji {required} B");

            // The installation estimate is checked against the drive of the configured
            // installation path, which can differ from the download drive.
            return available > required;
        }
    }
}
