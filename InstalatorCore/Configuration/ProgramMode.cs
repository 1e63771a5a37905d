/*
 * Reads the /mode switch from the command line and fetches, from that mode's group in the settings
 * file, the address with a given name. Each getter parses Environment.CommandLine and reads the
 * settings again on every call, so nothing is cached.
 */
using System;
using System.Text.RegularExpressions;

namespace InstalatorCore.Configuration
{
    public enum Mode
    {
        Normal,
        Test
    }

    /// <summary>
    /// The run mode, chosen on the command line with /mode=NAME, picks the group of addresses in the
    /// settings that the installer calls.
    /// </summary>
    public static class ProgramMode
    {
        public static Mode GetMode(string commandLine)
        {
            var match = Regex.Match(commandLine ?? "", @"/mode=(\w+)", RegexOptions.IgnoreCase);
            // An unknown name falls back to Normal, and so does a number: "/mode=5" parses as 5,
            // but 5 is not defined in Mode.
            return match.Success && Enum.TryParse(match.Groups[1].Value, true, out Mode mode) && Enum.IsDefined(typeof(Mode), mode) ? mode : Mode.Normal;
        }

        public static string GetLogApiUrl() => GetAddress("LogApi");

        public static string GetTokenUrl() => GetAddress("Token");

        public static string GetFileLogApiUrl() => GetAddress("FileLogApi");

        public static string GetOnlineCheckUrl() => GetAddress("OnlineCheck");

        internal static string GetCatalogueUrl() => GetAddress("Catalogue");

        internal static string GetTlsUpdateUrl() => GetAddress(Environment.Is64BitOperatingSystem ? "TlsUpdateX64" : "TlsUpdateX86");

        private static string GetAddress(string name)
        {
            return ProgramConfiguration.Instance.ReadAddress(GetMode(Environment.CommandLine), name);
        }
    }
}
