namespace Instalator.SilentMode
{
    /// <summary>
    /// Exit codes of the silent mode. A finished installation exits with its status, 0; 3 and 6 are
    /// taken by the windowed program (closed on the summary, unsupported system).
    /// </summary>
    internal enum ExitCode
    {
        Success = 0,
        InvalidLicense = 10,
        ConfigurationFailed = 11,
        DownloadFailed = 12,
        RunningProcesses = 13,
        RestartRequeried = 14,
        InstallationFailed = 15
    }
}
