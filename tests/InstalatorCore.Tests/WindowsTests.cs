/*
 * Exercises three Windows helpers against real machine resources. The online probe runs against a
 * local HTTP server and against a port that nothing listens on. The restart check reads a marker
 * key created and removed in the registry. The resource extractor writes a file from the test
 * assembly next to the program and deletes it again.
 */
using InstalatorCore.Windows;
using Microsoft.Win32;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace InstalatorCore.Tests
{
    public class WindowsTests
    {
        [Fact]
        public void OnlineProbeAnswersOnlyWhenTheAddressAnswers()
        {
            using (var server = new LocalServer(path => (200, "online")))
            {
                Assert.True(OSHelper.CheckOnline(server.Url + "storage/offline.html"));
            }

            // Binding to port 0 makes the system pick a free port. Stopping the listener straight
            // away leaves that port closed, so the probe must report offline.
            var closed = new TcpListener(IPAddress.Loopback, 0);
            closed.Start();
            var port = ((IPEndPoint)closed.LocalEndpoint).Port;
            closed.Stop();
            Assert.False(OSHelper.CheckOnline($"http://127.0.0.1:{port}/storage/offline.html"));
        }

        [Fact]
        public void PendingRestartIsSeenInTheRegistry()
        {
            const string key = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Component Based Servicing\RebootPending";
            Registry.LocalMachine.CreateSubKey(key).Dispose();
            // The key is removed in finally, so the machine's registry goes back to its earlier
            // state even when the positive assertion fails.
            try
            {
                Assert.True(new RestartPending().Check());
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(key);
            }

            Assert.False(new RestartPending().Check());
        }

        [Fact]
        public void EmbeddedResourceIsWrittenBesideTheProgramAndDeleted()
        {
            var path = Path.Combine(Settings.Folder, "Extracted.cs");

            // The embedded resource is this test project's own LocalServer source, so its text
            // contains a known class declaration to search for.
            EmbeddedResourceExtractor.ExtractAndSaveResource("InstalatorCore.Tests.LocalServer.cs", "Extracted.cs");
            Assert.Contains("internal sealed class LocalServer", File.ReadAllText(path));

            EmbeddedResourceExtractor.DeleteResource("Extracted.cs");
            Assert.False(File.Exists(path));
            // Deleting a file that is already gone must not throw; the test fails on any exception
            // here.
            EmbeddedResourceExtractor.DeleteResource("Extracted.cs");
        }
    }
}
