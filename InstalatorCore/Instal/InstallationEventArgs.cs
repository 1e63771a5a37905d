using System;
using System.Collections.Generic;

namespace InstalatorCore.Instal
{
    public class InstallationCompletedEventArgs : EventArgs
    {
        public InstallationCompletedEventArgs(int status)
        {
            Status = status;
        }

        /// <summary>
        /// The exit code: of one installer, or 0 when the whole installation succeeded.
        /// </summary>
        public int Status { get; }
    }

    public class InstallationFailedEventArgs : EventArgs
    {
        public InstallationFailedEventArgs(string installationList, List<string> logFiles)
        {
            InstallationList = installationList;
            LogFiles = logFiles;
        }

        /// <summary>
        /// The names of the versions that failed, one a line.
        /// </summary>
        public string InstallationList { get; }

        public List<string> LogFiles { get; }
    }

    public class InstallationException : Exception
    {
        public InstallationException(string message) : base(message)
        {
        }
    }

    public enum InstallationStatus
    {
        Ok,
        Failed
    }

    /// <summary>
    /// The outcome of the operating system update that brings TLS 1.1 and 1.2.
    /// </summary>
    public class TlsInstallationEventArgs : EventArgs
    {
        public TlsInstallationEventArgs(InstallationStatus status)
        {
            Status = status;
        }

        public InstallationStatus Status { get; }
    }
}
