using NLog;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace InstalatorCore.Windows
{
    /// <summary>
    /// File work of the downloads; a failure is logged and reported as false.
    /// </summary>
    public static class FileHelper
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// True when the file exists and matches the catalogue: its size, its file version and its
        /// SHA-256 (hex, any case). A size of 0 and an empty version or hash are not checked.
        /// </summary>
        public static bool CheckFileCondition(string path, long length, string fileVersion, string hash)
        {
            try
            {
                return File.Exists(path)
                    && (length <= 0 || new FileInfo(path).Length == length)
                    && (string.IsNullOrEmpty(fileVersion) || VersionMatches(path, fileVersion))
                    && (string.IsNullOrEmpty(hash) || string.Equals(Sha256(path), hash.Trim(), StringComparison.OrdinalIgnoreCase));
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Nie udało się sprawdzić pliku " + path);
                return false;
            }
        }

        /// <summary>
        /// Makes sure the folder of the file exists.
        /// </summary>
        public static bool DirectoryExistsOrTryCreate(string filePath)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(filePath)));
                return true;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Nie udało się utworzyć katalogu dla " + filePath);
                return false;
            }
        }

        /// <summary>
        /// Moves the file, replacing the destination.
        /// </summary>
        public static bool MoveRenameFile(string sourcePath, string destinationPath)
        {
            try
            {
                if (File.Exists(sourcePath))
                {
                    File.Delete(destinationPath);
                }

                File.Move(sourcePath, destinationPath);
                return true;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, $"Nie udało się przenieść {sourcePath} do {destinationPath}");
                return false;
            }
        }

        public static void SetFileCreatedTime(string path, DateTime time)
        {
            try
            {
                File.SetCreationTime(path, time);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Nie udało się ustawić czasu utworzenia " + path);
            }
        }

        /// <summary>
        /// Versions compare by their four parts, a missing part counting as 0; a version that is not
        /// a number compares as text.
        /// </summary>
        private static bool VersionMatches(string path, string fileVersion)
        {
            var info = FileVersionInfo.GetVersionInfo(path);
            if (!Version.TryParse(fileVersion.Trim(), out var expected))
            {
                return string.Equals(info.FileVersion?.Trim(), fileVersion.Trim());
            }

            return new[] { expected.Major, expected.Minor, Math.Max(expected.Build, 0), Math.Max(expected.Revision, 0) }
                .SequenceEqual(new[] { info.FileMajorPart, info.FileMinorPart, info.FileBuildPart, info.FilePrivatePart });
        }

        private static string Sha256(string path)
        {
            using (var sha = SHA256.Create())
            using (var stream = File.OpenRead(path))
            {
                return BitConverter.ToString(sha.ComputeHash(stream)).Replace("-", "");
            }
        }
    }
}
