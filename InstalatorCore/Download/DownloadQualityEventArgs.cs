using System;

namespace InstalatorCore.Download
{
    public class DownloadQualityEventArgs : EventArgs
    {
        internal DownloadQualityEventArgs(long bytes, TimeSpan elapsed)
        {
            Quality = bytes * 8 / 1e6 / Math.Max(elapsed.TotalSeconds, 0.001);
        }

        /// <summary>
        /// Speed in megabits per second: below 2 a download counts as slow, above 4 as good again.
        /// </summary>
        public double Quality { get; }
    }
}
