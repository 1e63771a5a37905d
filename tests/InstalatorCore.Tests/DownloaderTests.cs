/*
 * Checks the downloader against the local HTTP server in three cases: a full download into a
 * temporary name, a 404, and a stalled response ended either by Cancel or by the downloader's own
 * timeout. Each test works in its own folder under the temp path, which Dispose removes with its
 * contents. The shared Download helper subscribes to completion, starts the download and waits for
 * the completion event. The file helpers then move and verify the result.
 */
using InstalatorCore.Download;
using InstalatorCore.Windows;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Xunit;

namespace InstalatorCore.Tests
{
    public class DownloaderTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(_folder))
            {
                Directory.Delete(_folder, true);
            }
        }

        [Fact]
        public void DownloadedFileIsMovedInPlaceAndCheckedBySizeAndHash()
        {
            // 40000 numbers of eight digits each give a 320000-character body. It is all ASCII, so
            // its UTF-8 length in bytes equals body.Length.
            var body = string.Concat(Enumerable.Range(0, 40000).Select(p => p.ToString("D8")));
            var hash = BitConverter.ToString(SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(body))).Replace("-", "").ToLowerInvariant();
            var path = Path.Combine(_folder, "pobrane", "setup.msi");
            var downloader = new Downloader();
            long progress = 0;
            // Progress events can come from another thread, hence the interlocked write and read.
            downloader.DownloadProgress += (s, e) => Interlocked.Exchange(ref progress, e.BytesReceived);
            using (var server = new LocalServer(p => p == "/setup.msi" ? (200, body) : (404, "")))
            {
                // Given the file's path, the helper makes sure its folder, including the new
                // subfolder, exists before the download writes there.
                Assert.True(FileHelper.DirectoryExistsOrTryCreate(path));
                var completed = Download(downloader, server.Url + "setup.msi", path + "tmp", () => Interlocked.Read(ref progress) == body.Length);

                Assert.Null(completed.Error);
                Assert.False(completed.Cancelled);
            }

            Assert.True(FileHelper.MoveRenameFile(path + "tmp", path));
            Assert.False(File.Exists(path + "tmp"));
            // Size and hash must both match, while a size of zero with null values passes. A size
            // one byte too large, another hash of the same length, or a missing file fails.
            Assert.True(FileHelper.CheckFileCondition(path, body.Length, "", hash));
            Assert.True(FileHelper.CheckFileCondition(path, 0, null, null));
            Assert.False(FileHelper.CheckFileCondition(path, body.Length + 1, "", hash));
            Assert.False(FileHelper.CheckFileCondition(path, body.Length, "", new string('0', 64)));
            Assert.False(FileHelper.CheckFileCondition(path + "x", 0, "", ""));
        }

        [Fact]
        public void MissingFileCompletesWithTheServersError()
        {
            using (var server = new LocalServer(p => (404, "")))
            {
                Directory.CreateDirectory(_folder);
                var completed = Download(new Downloader(), server.Url + "brak.msi", Path.Combine(_folder, "brak.msitmp"));

                Assert.False(completed.Cancelled);
                // The server's 404 ends the download as an error, not a cancellation, with the
                // status kept on the response.
                Assert.Equal(HttpStatusCode.NotFound, ((HttpWebResponse)Assert.IsType<WebException>(completed.Error).Response).StatusCode);
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void StalledDownloadIsCancelledByTheUserOrByTheTimeout(bool timeout)
        {
            // With a 1-second timeout the stalled response trips DownloadTimeout. With 30 seconds,
            // the helper cancels after 300 ms first.
            var downloader = new Downloader { Timeout = TimeSpan.FromSeconds(timeout ? 1 : 30) };
            var timedOut = false;
            long? speed = null;
            downloader.DownloadTimeout += (s, e) => timedOut = true;
            downloader.DownloadSpeed += (s, e) => speed = e.Bytes;
            using (var gate = new ManualResetEventSlim())
            using (var server = new LocalServer(p => { gate.Wait(TimeSpan.FromSeconds(20)); return (200, "za późno"); }))
            {
                Directory.CreateDirectory(_folder);
                var completed = Download(downloader, server.Url + "setup.msi", Path.Combine(_folder, "setup.msitmp"), cancel: !timeout);
                gate.Set();

                Assert.True(completed.Cancelled);
                Assert.Equal(timeout, timedOut);
                // A speed of zero is reported only on the timeout path; a user cancel reports no
                // speed.
                Assert.Equal(timeout ? 0 : (long?)null, speed);
            }
        }

        private static AsyncCompletedEventArgs Download(IDownloader downloader, string url, string path, Func<bool> progressSeen = null, bool cancel = false)
        {
            AsyncCompletedEventArgs completed = null;
            using (var done = new ManualResetEventSlim())
            {
                downloader.DownloadCompleted += (s, e) => { completed = e; done.Set(); };
                downloader.DownloadAsync(url, path);
                if (cancel)
                {
                    Thread.Sleep(300);
                    downloader.Cancel();
                }

                Assert.True(done.Wait(TimeSpan.FromSeconds(20)));
                // Progress is polled separately after completion, for up to 5 seconds; with no
                // condition this passes at once.
                Assert.True(SpinWait.SpinUntil(progressSeen ?? (() => true), TimeSpan.FromSeconds(5)));
            }

            return completed;
        }
    }
}
