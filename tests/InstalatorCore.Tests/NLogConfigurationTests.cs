/*
 * Builds the logging configuration against the local server and sends one info event. It checks
 * that the event reaches both the file target and the log API, carrying the session id and a
 * bearer token fetched from the token address.
 */
using InstalatorCore.Configuration;
using Newtonsoft.Json.Linq;
using NLog;
using NLog.Targets;
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace InstalatorCore.Tests
{
    public class NLogConfigurationTests
    {
        [Fact]
        public void EventsGoToTheFileAndToTheLogApiWithSessionAndToken()
        {
            var session = Guid.NewGuid();
            // The token reply ends with a newline, which must not reach the Authorization header.
            using (var server = new LocalServer(path => (200, path == "/token" ? "abc\n" : "")))
            {
                var configuration = NLogConfiguration.GetLoggingConfiguration(server.Url + "log", server.Url + "token", "", session);
                var file = configuration.FindTargetByName<FileTarget>("file").FileName.Render(LogEventInfo.CreateNullEvent());
                using (var factory = new LogFactory())
                {
                    factory.Configuration = configuration;
                    factory.GetLogger("Test").Info("Start {0}", "instalacji");
                    // Flushing before the factory is disposed lets the web target send the event
                    // before the requests are read.
                    factory.Flush(TimeSpan.FromSeconds(10));
                }

                var sent = server.Requests.Single(p => p.Path == "/log");
                Assert.Equal("Bearer abc", sent.Authorization);
                var json = JObject.Parse(sent.Body);
                Assert.Equal(session.ToString(), (string)json["session"]);
                Assert.Equal("Start instalacji", (string)json["message"]);
                Assert.Contains($"|INFO|{session}|Test|Start instalacji", File.ReadAllText(file));
            }
        }
    }
}
