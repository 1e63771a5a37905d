/*
 * Runs LicenceChecker.IsLicenceValid and ExportRangeHelper.GetExportDateRange against the global
 * Settings. The licence check is made to fail in four ways: with no server URL set, with an
 * unanswered port, with a malformed URL and with a local Python licence server. Each test starts
 * from Settings.Reset and changes the returned configuration in place between calls.
 */
using System;
using System.Diagnostics;
using System.IO;
using JALLELIX.Common.Helpers;
using JALLELIX.Common.LicenceValid;
using Xunit;

namespace Jallelix.Tests
{
    public class ServiceTests
    {
        [Fact]
        public void LicenceIsRefusedByTheServerAndWithoutAnAnswer()
        {
            var configuration = Settings.Reset();
            configuration.CompanyNIP = "1234563218";
            string message;
            Assert.False(LicenceChecker.IsLicenceValid(out message));

            // FreePort releases its port before returning, so nothing listens there and the check
            // must fail with a message containing this text.
            configuration.LicenceServerUrl = "http://127.0.0.1:" + SqlServerFixture.FreePort() + "/licence";
            Assert.False(LicenceChecker.IsLicenceValid(out message));
            Assert.Contains("nie odpowiada", message);

            // With no scheme in the URL, the check fails and the message must start with this
            // text.
            configuration.LicenceServerUrl = "127.0.0.1:1/x";
            Assert.False(LicenceChecker.IsLicenceValid(out message));
            Assert.StartsWith("Błędny adres serwera licencji", message);

            var port = SqlServerFixture.FreePort();
            using (var server = Process.Start(new ProcessStartInfo("python3",
                "\"" + Path.Combine(SqlServerFixture.Root, "stubs", "LicenceServer", "licence_server.py") + "\" " + port) { UseShellExecute = false }))
            {
                try
                {
                    // If the script never listens, WaitForPort throws once 30 s pass or the
                    // process exits, and the asserts below never run.
                    SqlServerFixture.WaitForPort(port, server);
                    configuration.LicenceServerUrl = "http://127.0.0.1:" + port + "/licence";
                    Assert.False(LicenceChecker.IsLicenceValid(out message));
                    Assert.Equal("Brak licencji dla tej instalacji.", message);
                }
                finally
                {
                    // Disposing a Process only frees its handle, so the Python server is killed
                    // here, even when an assert fails.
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

            // The last export was seven days ago at 06:00. Begin is that day at midnight, so the
            // time of day is dropped, and End stays today.
            configuration.LastExportDate = DateTime.Today.AddDays(-7).AddHours(6);
            range = ExportRangeHelper.GetExportDateRange();
            Assert.Equal(DateTime.Today.AddDays(-7), range.Begin);
            Assert.Equal(DateTime.Today, range.End);
        }
    }
}
