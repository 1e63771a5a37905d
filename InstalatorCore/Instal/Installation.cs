using System;

namespace InstalatorCore.Instal
{
    /// <summary>
    /// How a version is fetched and installed: where its file comes from and lies, how it is
    /// checked, and which program runs with which command (placeholders filled by the installer).
    /// </summary>
    public class Installation
    {
        public string UrlPath { get; set; }
        public string UrlPath2 { get; set; }
        public string LocalPath { get; set; }
        public long LocalSize { get; set; }
        public string FileVersion { get; set; }
        public string Hash { get; set; }
        public DateTime Modified { get; set; }
        public string InstallationPath { get; set; }
        public string InstallationCommand { get; set; }
        public int InstallationOrder { get; set; }
    }
}
