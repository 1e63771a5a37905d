/*
 * Writes the settings file that the tests share, beside the program. Because several test classes
 * rewrite it, the assembly runs its tests one after another.
 */
using System;
using System.IO;
using System.Xml.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace InstalatorCore.Tests
{
    /// <summary>
    /// Writes the installer's settings file beside the program, with the addresses of the Normal mode.
    /// </summary>
    internal static class Settings
    {
        public static string Folder => AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// Each call replaces the whole file, and an address left null is written as an empty
        /// element.
        /// </summary>
        public static void Write(string catalogue = null, string logApi = null, string token = null, string fileLogApi = null)
        {
            new XElement("Settings",
                new XElement("Addresses", new XAttribute("Mode", "Normal"),
                    new XElement("Catalogue", catalogue ?? ""),
                    new XElement("LogApi", logApi ?? ""),
                    new XElement("Token", token ?? ""),
                    new XElement("FileLogApi", fileLogApi ?? "")))
                .Save(Path.Combine(Folder, "InstalatorSettings.xml"));
        }
    }
}
