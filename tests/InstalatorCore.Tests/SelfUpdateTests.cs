/*
 * Checks self-update end to end. A copy of the test assembly is placed in a temp folder as the
 * program, and the catalogue's client version is compared with the assembly's own version. When
 * the catalogue version is newer, Update downloads the program from the catalogue's address and
 * raises FileSubstituted once the file is replaced.
 */
using InstalatorCore.Configuration;
using InstalatorCore.Download;
using InstalatorCore.Update;
using System;
using System.IO;
using System.Threading;
using Xunit;

namespace InstalatorCore.Tests
{
    public class SelfUpdateTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private readonly string _localCopy = Path.Combine(Settings.Folder, "catalogue.xml");

        public void Dispose()
        {
            File.Delete(_localCopy);
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void NewerClientVersionIsDownloadedInPlaceOfTheProgram()
        {
            Directory.CreateDirectory(_folder);
            var program = Path.Combine(_folder, "Instalator.exe");
            File.Copy(typeof(SelfUpdateTests).Assembly.Location, program);
            var running = typeof(SelfUpdateTests).Assembly.GetName().Version;
            using (var server = new LocalServer(p => p == "/Instalator.exe" ? (200, "nowy program") : (404, "")))
            {
                // An equal version is not newer; raising the build by one is.
                Assert.False(Load(running.ToString(), server.Url).IsNewer());

                var update = Load(new Version(running.Major, running.Minor, running.Build + 1).ToString(), server.Url);
                Assert.True(update.IsNewer());
                using (var substituted = new ManualResetEventSlim())
                {
                    update.FileSubstituted += (s, e) => substituted.Set();
                    update.Update();
                    Assert.True(substituted.Wait(TimeSpan.FromSeconds(20)));
                }
            }

            Assert.Equal("nowy program", File.ReadAllText(program));
            // The previous program is kept with an .old suffix, and the intermediate .new file is
            // gone.
            Assert.True(File.Exists(program + ".old"));
            Assert.False(File.Exists(program + ".new"));

            // Writes the settings and a local catalogue with the given version and download
            // address. It then loads the catalogue without a restore object and aims the update at
            // the copied program.
            SelfUpdate Load(string clientVersion, string url)
            {
                Settings.Write();
                File.WriteAllText(_localCopy, $"<InstallerConfiguration><ClientVersion>{clientVersion}</ClientVersion>" +
                    $"<ClientUrlPath>{url}Instalator.exe</ClientUrlPath></InstallerConfiguration>");
                var repository = new ConfigurationRepository(null);
                repository.LoadLocal();
                return new SelfUpdate(new Downloader(), repository) { ProgramPath = program };
            }
        }
    }
}
