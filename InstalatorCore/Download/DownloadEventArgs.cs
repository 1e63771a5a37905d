using System;

namespace InstalatorCore.Download
{
    public class DownloadSpeedEventArgs : EventArgs
    {
        internal DownloadSpeedEventArgs(long bytes)
        {
            Bytes = bytes;
        }

        /// <summary>
        /// Bytes received per second.
        /// </summary>
        public long Bytes { get; }
    }

    /// <summary>
    /// No byte arrived for the downloader's timeout; the download is cancelled.
    /// </summary>
    public class DownloadTimeoutEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Every file of a list was downloaded and checked, or some failed.
    /// </summary>
    public class ProductDownloadedEventArgs : EventArgs
    {
        public ProductDownloadedEventArgs(bool success)
        {
            Success = success;
        }

        public bool Success { get; }
    }

    /// <summary>
    /// A downloaded file is being checked (Running) or its check has ended.
    /// </summary>
    public class DownloadVerificationEventArgs : EventArgs
    {
        public bool Running { get; set; }
    }

    /// <summary>
    /// The folder of a download cannot be reached or created.
    /// </summary>
    public class DownloadPathErrorEventArgs : EventArgs
    {
        public DownloadPathErrorEventArgs(string path)
        {
            Path = path;
        }

        public string Path { get; }
    }
}
