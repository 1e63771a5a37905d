using Microsoft.Win32;

namespace InstalatorCore.Windows
{
    /// <summary>
    /// Reads the registry; a missing key reads as no subkeys and no values.
    /// </summary>
    public class RegistryCheck
    {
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

        private static RegistryKey Open(RegistryHive hive, RegistryView view, string path)
        {
            using (var root = RegistryKey.OpenBaseKey(hive, view))
            {
                return root.OpenSubKey(path);
            }
        }
    }
}
