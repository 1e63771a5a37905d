/*
 * Checks the program configuration kept in the settings file: defaults when the file is absent, a
 * full save and read-back, and clearing only the forced SQL flag. It also checks reading the mode
 * from the command line.
 */
using InstalatorCore.Configuration;
using System.IO;
using Xunit;

namespace InstalatorCore.Tests
{
    public class ProgramConfigurationTests
    {
        [Fact]
        public void SettingsAreSavedReadBackAndForcedSqlIsCleared()
        {
            File.Delete(Path.Combine(Settings.Folder, "InstalatorSettings.xml"));
            var configuration = ProgramConfiguration.Instance;
            Assert.Equal(ProgramConfiguration.DefaultConfiguration().DownloadPath, configuration.ReadConfiguration().DownloadPath);

            // Saving must keep the addresses already in the file, as the token address is still
            // read at the end.
            Settings.Write(token: "http://127.0.0.1:1/token");
            var download = Path.Combine(Path.GetTempPath(), "pobrane");
            configuration.SaveConfiguration(download, Path.GetTempPath(), true, true, true);
            var read = configuration.ReadConfiguration();
            Assert.Equal((download, Path.GetTempPath(), true, true, true),
                (read.DownloadPath, read.InstallationPath, read.OnlyDownloadMode, read.AllowForceSqlInstallation, read.AllowDownloadAll));

            // Only the forced SQL flag is reset; the other flags and paths stay as saved.
            configuration.ClearForceSqlInstallation();
            read = configuration.ReadConfiguration();
            Assert.False(read.AllowForceSqlInstallation);
            Assert.True(read.OnlyDownloadMode && read.AllowDownloadAll);
            Assert.Equal(download, read.DownloadPath);
            Assert.Equal("http://127.0.0.1:1/token", ProgramMode.GetTokenUrl());
        }

        [Fact]
        public void ModeIsTakenFromTheCommandLine()
        {
            Assert.Equal(Mode.Test, ProgramMode.GetMode("Instalator.exe /session={x} /MODE=test"));
            // The switch is matched regardless of case, and an unknown value falls back to Normal.
            Assert.Equal(Mode.Normal, ProgramMode.GetMode("Instalator.exe /mode=unknown"));
        }
    }
}
