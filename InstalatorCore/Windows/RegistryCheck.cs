using Microsoft.Win32;
using NLog;
using System;

namespace InstalatorCore.Windows
{
    /// <summary>
    /// Reads the registry; a missing key reads as no subkeys and no values.
    /// </summary>
    public class RegistryCheck
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The machine's own view first and, on a 64-bit system, the 32-bit one of WOW64 programs.
        /// </summary>
        internal static RegistryView[] MachineViews => Environment.Is64BitOperatingSystem
            ? new[] { RegistryView.Registry64, RegistryView.Registry32 }
            : new[] { RegistryView.Default };

        public string[] GetSubKeyNames(RegistryHive hive, RegistryView view, string path)
        {
            using (var key = Open(hive, view, path))
            {
                return key?.GetSubKeyNames() ?? new string[0];
            }
        }

        public object GetValue(RegistryHive hive, RegistryView view, string path, string name)
        {
            using (var key = Open(hive, view, path))
            {
                return key?.GetValue(name);
            }
        }

        internal string[] GetValueNames(RegistryHive hive, RegistryView view, string path)
        {
            using (var key = Open(hive, view, path))
            {
                return key?.GetValueNames() ?? new string[0];
            }
        }

        internal bool KeyExists(RegistryHive hive, RegistryView view, string path)
        {
            using (var key = Open(hive, view, path))
            {
                return key != null;
            }
        }

        /// <summary>
        /// Writes the value, creating its key; an int is written as a DWORD. A refusal is logged.
        /// </summary>
        internal bool SetValue(RegistryHive hive, RegistryView view, string path, string name, object value)
        {
            try
            {
                using (var root = RegistryKey.OpenBaseKey(hive, view))
                using (var key = root.CreateSubKey(path))
                {
                    key.SetValue(name, value);
                    return true;
                }
            }
            catch (Exception ex) when (ex is UnauthorizedAccessException || ex is System.Security.SecurityException || ex is System.IO.IOException)
            {
                _logger.Error(ex, $"Nie udało się zapisać {hive}\\{path}\\{name}");
                return false;
            }
        }

        private static RegistryKey Open(RegistryHive hive, RegistryView view, string path)
        {
            using (var root = RegistryKey.OpenBaseKey(hive, view))
            {
                return root.OpenSubKey(path);
            }
        }
    }
}
