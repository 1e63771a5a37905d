/*
 * Checks how the configuration repository gets its catalogue: from a copy beside the program, or
 * from an address in the settings file through the local HTTP server. A downloaded catalogue's
 * text is handed to a restore object for later loads. Each load ends in an event,
 * DownloadedConfiguration on success or Failed on error, so the remote tests wait on those.
 * ForceOnline and IsLocal are static, so Dispose resets ForceOnline after every test along with
 * deleting the local copy.
 */
using InstalatorCore.Configuration;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Xunit;

namespace InstalatorCore.Tests
{
    public class ConfigurationRepositoryTests : IDisposable
    {
        /// <summary>
        /// The second component is an own product without versions and the third is not an own
        /// product. Installer and licence paths are relative.
        /// </summary>
        private const string Catalogue = @"<?xml version=""1.0"" encoding=""utf-8""?>
<InstallerConfiguration>
  <ClientVersion>1.2.0.0</ClientVersion>
  <TelemetryPath>http://127.0.0.1/Telemetria.rtf</TelemetryPath>
  <GlobalMessage><LanguageId>1</LanguageId><MessageKey>0</MessageKey><Content>Witamy</Content></GlobalMessage>
  <SqlRequirement><Editions>Express,Standard</Editions><MinVersion>13.0</MinVersion></SqlRequirement>
  <WindowsType><Id>1</Id><WindowsTypeBuild>7601</WindowsTypeBuild></WindowsType>
  <Component>
    <Symbol>WAPROFAKTURKA</Symbol><OwnProduct>true</OwnProduct>
    <ComponentVersion>
      <Id>10</Id><VersionName>Fakturka</VersionName><VersionNumber>8.90.2</VersionNumber>
      <Installation><LocalPath>fakturka.msi</LocalPath><LocalSize>1024</LocalSize><Modified>2024-05-01T00:00:00</Modified></Installation>
      <Requirement><DesktopOSMin>1</DesktopOSMin></Requirement>
      <License><LocalPath>licencja.xps</LocalPath><Variant>Standard</Variant></License>
      <Depends><DependencyId>20</DependencyId><AutoSelection>true</AutoSelection></Depends>
    </ComponentVersion>
  </Component>
  <Component><Symbol>WAPROZDF</Symbol><OwnProduct>true</OwnProduct></Component>
  <Component>
    <Symbol>SQL Server</Symbol>
    <ComponentVersion><Id>20</Id><VersionName>Microsoft SQL Server Express</VersionName></ComponentVersion>
  </Component>
</InstallerConfiguration>";

        private readonly string _localCopy = Path.Combine(Settings.Folder, "catalogue.xml");

        public void Dispose()
        {
            File.Delete(_localCopy);
            ConfigurationRepository.ForceOnline = false;
        }

        [Fact]
        public void LocalCopyIsLoadedUnlessOnlineIsForced()
        {
            Settings.Write();
            File.WriteAllText(_localCopy, Catalogue);
            var repository = new ConfigurationRepository(new Restore());
            InstallerConfiguration loaded = null;
            // LoadLocal raises the event before it returns, so the handler has already run when
            // the assertions start.
            repository.DownloadedConfiguration += (s, e) => loaded = e.InstallerConfiguration;

            Assert.True(repository.LocalAvailable());
            repository.LoadLocal();

            Assert.True(ConfigurationRepository.IsLocal);
            Assert.Same(repository.InstallerConfiguration, loaded);
            Assert.Equal("Witamy", loaded.GlobalMessage.Single().Content);
            Assert.Equal("13.0", loaded.SqlRequirements.Single().MinVersion);
            // All components come back in catalogue order, but only the own product that has a
            // version counts as own.
            Assert.Equal(new[] { "WAPROFAKTURKA", "WAPROZDF", "SQL Server" }, repository.SelectAllComponents().Select(p => p.Symbol));
            Assert.Equal("WAPROFAKTURKA", repository.SelectOwnComponents().Single().Symbol);
            Assert.Equal("7601", repository.SelectAllWindowsTypes().Single().WindowsTypeBuild);
            var version = loaded.GetComponentVersionTable().First();
            // Paths from a local copy are joined to the program's folder.
            Assert.Equal(Path.Combine(Settings.Folder, "fakturka.msi"), version.Installation.LocalPath);
            Assert.Equal(Path.Combine(Settings.Folder, "licencja.xps"), version.License.Single().LocalPath);
            Assert.Equal(20, version.Depends.Single().DependencyId);
            Assert.Equal(1, version.Requirement.DesktopOSMin);

            // Forcing online makes the local copy count as unavailable even though the file is
            // still there.
            ConfigurationRepository.ForceOnline = true;
            Assert.False(repository.LocalAvailable());
        }

        [Fact]
        public void DownloadedCatalogueIsRaisedAndKeptForTheNextLoad()
        {
            var restore = new Restore();
            using (var server = new LocalServer(path => (200, Catalogue)))
            {
                Settings.Write(catalogue: server.Url + "catalogue.xml");
                var (loaded, failed, quality) = LoadRemote(new ConfigurationRepository(restore));

                Assert.Null(failed);
                Assert.False(ConfigurationRepository.IsLocal);
                Assert.Equal("1.2.0.0", loaded.ClientVersion);
                // A downloaded catalogue joins its relative paths to the download folder from the
                // program configuration instead.
                Assert.Equal(Path.Combine(ProgramConfiguration.Instance.ReadConfiguration().DownloadPath, "fakturka.msi"),
                    loaded.GetComponentVersionTable().First().Installation.LocalPath);
                Assert.True(quality.Quality > 0);
                // The raw downloaded text is saved unchanged.
                Assert.Equal(Catalogue, restore.Saved);
            }

            // With the server closed, a new repository sharing the same restore object still loads
            // the saved text.
            Assert.Equal("1.2.0.0", LoadRemote(new ConfigurationRepository(restore)).Loaded.ClientVersion);
        }

        [Theory]
        [InlineData(404, "")]
        [InlineData(200, "<InstallerConfiguration><Component>")]
        public void FailedDownloadRaisesFailed(int status, string body)
        {
            var restore = new Restore();
            using (var server = new LocalServer(path => (status, body)))
            {
                Settings.Write(catalogue: server.Url + "catalogue.xml");
                var (loaded, failed, _) = LoadRemote(new ConfigurationRepository(restore));

                Assert.Null(loaded);
                // A 404 surfaces as a WebException and an unclosed document as an
                // InvalidOperationException; in neither case is anything saved.
                Assert.IsType(status == 404 ? typeof(WebException) : typeof(InvalidOperationException), failed.GetException());
                Assert.Null(restore.Saved);
            }
        }

        /// <summary>
        /// Starts a remote load and blocks until one of the two events fires or 20 seconds pass.
        /// The quality report arrives through the callback passed to LoadRemote.
        /// </summary>
        private static (InstallerConfiguration Loaded, ErrorEventArgs Failed, Download.DownloadQualityEventArgs Quality) LoadRemote(ConfigurationRepository repository)
        {
            InstallerConfiguration loaded = null;
            ErrorEventArgs failed = null;
            Download.DownloadQualityEventArgs quality = null;
            using (var done = new ManualResetEventSlim())
            {
                repository.DownloadedConfiguration += (s, e) => { loaded = e.InstallerConfiguration; done.Set(); };
                repository.Failed += (s, e) => { failed = e; done.Set(); };
                repository.LoadRemote(q => quality = q);
                Assert.True(done.Wait(TimeSpan.FromSeconds(20)));
            }

            return (loaded, failed, quality);
        }

        /// <summary>
        /// Keeps the saved catalogue text in memory. Restore returns it, or null before any Save.
        /// </summary>
        private class Restore : IConfigurationRepositoryRestore
        {
            public string Saved;

            string IConfigurationRepositoryRestore.Restore() => Saved;

            public void Save(string installerConfiguration) => Saved = installerConfiguration;
        }
    }
}
