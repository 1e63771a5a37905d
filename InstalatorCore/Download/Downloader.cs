/*
 * Downloads one file at a time over WebClient, which raises progress and completion on the
 * synchronisation context of the caller of DownloadAsync (the UI thread in the installer). Once a
 * second, on the same context, the speed of the last second and the quality of the whole download
 * are raised; when no bytes have arrived for Timeout, DownloadTimeout is raised and the download is
 * cancelled, so it completes as cancelled.
 */
using NLog;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Net;
using System.Threading;

namespace InstalatorCore.Download
{
    public interface IDownloader
    {
        event DownloadProgressChangedEventHandler DownloadProgress;

        event AsyncCompletedEventHandler DownloadCompleted;

        event EventHandler<DownloadTimeoutEventArgs> DownloadTimeout;

        event EventHandler<DownloadSpeedEventArgs> DownloadSpeed;

        event EventHandler<DownloadQualityEventArgs> DownloadQuality;

        void DownloadAsync(string url, string localPath);

        void Cancel();
    }

    public class Downloader : IDownloader
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
        private readonly WebClient _client = new WebClient();
        private readonly Stopwatch _watch = new Stopwatch();
        private Timer _timer;
        private long _received;
        private long _lastReceived;
        private TimeSpan _lastTick;
        private TimeSpan _lastData;

        public Downloader()
        {
            _client.DownloadProgressChanged += (s, e) =>
            {
                Interlocked.Exchange(ref _received, e.BytesReceived);
                DownloadProgress?.Invoke(this, e);
            };
            _client.DownloadFileCompleted += (s, e) =>
            {
                StopTimer();
                if (e.Error != null)
                {
                    _logger.Error(e.Error, "Pobieranie nie powiodło się");
                }

                DownloadCompleted?.Invoke(this, e);
            };
        }

        public event DownloadProgressChangedEventHandler DownloadProgress;

        public event AsyncCompletedEventHandler DownloadCompleted;

        public event EventHandler<DownloadTimeoutEventArgs> DownloadTimeout;

        public event EventHandler<DownloadSpeedEventArgs> DownloadSpeed;

        public event EventHandler<DownloadQualityEventArgs> DownloadQuality;

        /// <summary>
        /// How long a download may go without receiving a byte.
        /// </summary>
        internal TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(30);

        /// <summary>
        /// Starts the download; WebClient refuses a second one while this one runs.
        /// </summary>
        public void DownloadAsync(string url, string localPath)
        {
            _client.DownloadFileAsync(new Uri(url), localPath);
            _received = _lastReceived = 0;
            _lastTick = _lastData = TimeSpan.Zero;
            _watch.Restart();
            var context = SynchronizationContext.Current ?? new SynchronizationContext();
            Timer timer = null;
            timer = new Timer(_ => context.Post(__ => Tick(timer), null));
            _timer = timer;
            timer.Change(1000, 1000);
        }

        public void Cancel()
        {
            StopTimer();
            _client.CancelAsync();
        }

        private void Tick(Timer timer)
        {
            if (timer != _timer || !_client.IsBusy)
            {
                timer.Dispose();
                return;
            }

            var received = Interlocked.Read(ref _received);
            var now = _watch.Elapsed;
            if (received != _lastReceived)
            {
                _lastData = now;
            }

            DownloadSpeed?.Invoke(this, new DownloadSpeedEventArgs((long)((received - _lastReceived) / Math.Max((now - _lastTick).TotalSeconds, 0.001))));
            DownloadQuality?.Invoke(this, new DownloadQualityEventArgs(received, now));
            _lastReceived = received;
            _lastTick = now;
            if (now - _lastData >= Timeout)
            {
                _logger.Error($"Brak danych od {Timeout.TotalSeconds} s, pobieranie przerwane");
                DownloadTimeout?.Invoke(this, new DownloadTimeoutEventArgs());
                Cancel();
            }
        }

        private void StopTimer()
        {
            _timer?.Dispose();
            _timer = null;
        }
    }
}
