/*
 * Runs real short commands through the installation service. It checks that the exit code is
 * returned and reported, and that a process outliving the timeout gives null without the completed
 * event.
 */
using InstalatorCore.Instal;
using System;
using System.Diagnostics;
using Xunit;

namespace InstalatorCore.Tests
{
    public class InstallationServiceTests
    {
        /// <summary>
        /// Chooses between cmd and sh so the same commands work on Windows and elsewhere.
        /// </summary>
        private static readonly bool Windows = Environment.OSVersion.Platform == PlatformID.Win32NT;

        [Fact]
        public void InstallerExitCodeIsReturnedAndReported()
        {
            var service = new InstallationService();
            int? reported = null;
            service.InstallationCompleted += (s, e) => reported = e.Status;

            var exitCode = Windows ? service.Install("cmd", "/c exit 3", true, 1) : service.Install("sh", "-c \"exit 3\"", true, 1);

            Assert.Equal(3, exitCode);
            Assert.Equal(3, reported);
        }

        [Fact]
        public void InstallerThatDoesNotEndInTimeGivesNoExitCode()
        {
            // With a 300 ms unit and a count of 1, a command lasting about five seconds is
            // abandoned well before it ends.
            var service = new InstallationService { TimeoutUnit = TimeSpan.FromMilliseconds(300) };
            var reported = false;
            service.InstallationCompleted += (s, e) => reported = true;
            var watch = Stopwatch.StartNew();

            var exitCode = Windows ? service.Install("ping", "-n 6 127.0.0.1", true, 1) : service.Install("sleep", "5", true, 1);

            Assert.Null(exitCode);
            Assert.False(reported);
            Assert.InRange(watch.Elapsed.TotalSeconds, 0.25, 4);
        }
    }
}
