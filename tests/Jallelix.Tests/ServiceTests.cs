using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using JALLELIX.Common.Helpers;
using JALLELIX.Common.LicenceValid;
using Xunit;

namespace Jallelix.Tests
{
    public class ServiceTests
    {
        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        [Fact]
        public void LicenceIsRefusedByTheServerAndWithoutAnAnswer()
        {
            var configuration = Settings.Reset();
            configuration.CompanyNIP = "1234563218";
            string message;
            Assert.False(LicenceChecker.IsLicenceValid(out message));

            configuration.LicenceServerUrl = "http://127.0.0.1:" + FreePort() + "/licence";
            Assert.False(LicenceChecker.IsLicenceValid(out message));
            Assert.Contains("nie odpowiada", message);

            var root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "RALSAVEL.sln")))
                root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
            var port = FreePort();
            using (var server = Process.Start(new ProcessStartInfo("python3",
                "\"" + Path.Combine(root, "stubs", "LicenceServer", "licence_server.py") + "\" " + port) { UseShellExecute = false }))
            {
                try
                {
                    for (var started = DateTime.Now; ; Thread.Sleep(100))
                    {
                        try { new TcpClient("127.0.0.1", port).Close(); break; }
                        catch (SocketException) when (DateTime.Now - started < TimeSpan.FromSeconds(10)) { }
                    }
                    configuration.LicenceServerUrl = "http://127.0.0.1:" + port + "/licence";
                    Assert.False(LicenceChecker.IsLicenceValid(out message));
                    Assert.Equal("Brak licencji dla tej instalacji.", message);
                }
                finally
                {
                    server.Kill();
                }
            }
        }

        [Fact]
        public void ScheduledExportStartsAtTheLastExport()
        {
            var configuration = Settings.Reset();
            var range = ExportRangeHelper.GetExportDateRange();
            Assert.Equal(DateTime.Today, range.Begin);
            Assert.Equal(DateTime.Today, range.End);

            configuration.LastExportDate = DateTime.Today.AddDays(-7).AddHours(6);
            range = ExportRangeHelper.GetExportDateRange();
            Assert.Equal(DateTime.Today.AddDays(-7), range.Begin);
            Assert.Equal(DateTime.Today, range.End);
        }
    }
}
