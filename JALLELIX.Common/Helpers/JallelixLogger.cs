/*
 * Writes the log of the service and its connectors to one file beside the program, through a
 * logger configured in code.
 */
using System;
using System.IO;
using NLog;
using NLog.Config;
using NLog.Targets;

namespace JALLELIX.Common.Helpers
{
    /// <summary>Log of the service and its connectors, written to Logs\Jallelix.log beside the program.</summary>
    public static class JallelixLogger
    {
        /// <summary>
        /// Built once, on first use of the class.
        /// </summary>
        private static readonly Logger Log = CreateLogger();

        private static Logger CreateLogger()
        {
            // A separate LogFactory, so this logger ignores LogManager's global configuration and
            // NLog.config.
            var factory = new LogFactory();
            var config = new LoggingConfiguration(factory);
            config.AddRuleForAllLevels(new FileTarget("file")
            {
                FileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs", "Jallelix.log"),
                Layout = "${longdate} ${level:uppercase=true} ${message}${onexception:${newline}${exception:format=tostring}}"
            });
            factory.Configuration = config;
            return factory.GetLogger("Jallelix");
        }

        public static void Trace(string message) { Log.Trace(message); }

        public static void Info(string message) { Log.Info(message); }

        public static void Error(string message, Exception exception) { Log.Error(exception, message); }
    }
}
