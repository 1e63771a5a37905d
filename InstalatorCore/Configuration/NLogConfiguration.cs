using InstalatorCore.Commons;
using NLog;
using NLog.Config;
using NLog.Targets;
using System;

namespace InstalatorCore.Configuration
{
    /// <summary>
    /// Logging of the installer: a daily file in the temporary folder, every event sent to the log
    /// API, and after the first error, if the user agrees, the log file sent to the file-log API.
    /// Both APIs take the bearer token given by the token address. Every event carries the session.
    /// An empty address leaves its part out.
    /// </summary>
    public static class NLogConfiguration
    {
        public static LoggingConfiguration GetLoggingConfiguration(string logApiUrl, string tokenUrl, string fileLogApiUrl, Guid sessionGuid)
        {
            var session = sessionGuid.ToString();
            var configuration = new LoggingConfiguration();
            var file = new FileTarget("file")
            {
                FileName = "${tempdir}/Instalator/Instalator_${shortdate}.log",
                Layout = "${longdate}|${level:uppercase=true}|" + session + "|${logger}|${message}${onexception:inner=|${exception:format=tostring}}"
            };
            configuration.AddRule(LogLevel.Debug, LogLevel.Fatal, file);

            var client = new LogApiClient(tokenUrl);
            if (!string.IsNullOrEmpty(logApiUrl))
            {
                configuration.AddRule(LogLevel.Info, LogLevel.Fatal, new LogApiTarget(logApiUrl, client, session));
            }

            if (!string.IsNullOrEmpty(fileLogApiUrl))
            {
                configuration.AddRule(LogLevel.Error, LogLevel.Fatal, new FileLogApiTarget(fileLogApiUrl, client, session, file));
            }

            return configuration;
        }
    }
}
