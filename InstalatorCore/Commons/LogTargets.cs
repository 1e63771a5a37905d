/*
 * Sends the installer's log to HTTP APIs through two NLog targets that share one LogApiClient,
 * which adds a bearer token to each post. LogApiTarget renders each event as a JSON object stamped
 * with the session and posts it on the thread pool. FileLogApiTarget reacts only to the first
 * event written to it. It asks the user through an IPrompt found by reflection and, on yes,
 * uploads the whole file that the given FileTarget writes. A 401 from any post drops the cached
 * token, so the next post fetches a new one.
 */
using InstalatorCore.Logging;
using NLog;
using NLog.Common;
using NLog.Layouts;
using NLog.Targets;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace InstalatorCore.Commons
{
    /// <summary>
    /// Posts to the log APIs with the bearer token from the token address, fetched when first needed
    /// and fetched again after the API refuses it.
    /// </summary>
    internal class LogApiClient
    {
        private readonly string _tokenUrl;
        private readonly object _padlock = new object();
        /// <summary>
        /// Null means the token is fetched on the next post; it is read and written only under
        /// _padlock.
        /// </summary>
        private string _token;

        public LogApiClient(string tokenUrl)
        {
            _tokenUrl = tokenUrl;
        }

        public void Post(string url, string contentType, byte[] body)
        {
            using (var client = new WebClient())
            {
                var token = GetToken();
                // GetToken gives null when no token address is set, and the post then goes without
                // an Authorization header.
                if (token != null)
                {
                    client.Headers[HttpRequestHeader.Authorization] = "Bearer " + token;
                }

                client.Headers[HttpRequestHeader.ContentType] = contentType;
                try
                {
                    client.UploadData(url, body);
                }
                catch (WebException ex) when ((ex.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.Unauthorized)
                {
                    // Only a 401 is caught. The token is cleared and the error rethrown, so this
                    // post still fails and there is no retry here; the next post fetches a fresh
                    // token.
                    lock (_padlock)
                    {
                        _token = null;
                    }

                    throw;
                }
            }
        }

        private string GetToken()
        {
            if (string.IsNullOrEmpty(_tokenUrl))
            {
                return null;
            }

            lock (_padlock)
            {
                // The download runs inside the lock, so posts that arrive together wait for one
                // fetch instead of each fetching. Trim removes a trailing newline from the
                // response.
                if (_token == null)
                {
                    using (var client = new WebClient())
                    {
                        _token = client.DownloadString(_tokenUrl).Trim();
                    }
                }

                return _token;
            }
        }
    }

    /// <summary>
    /// Sends each event to the log API as JSON.
    /// </summary>
    internal class LogApiTarget : AsyncTaskTarget
    {
        private readonly string _url;
        private readonly LogApiClient _client;

        public LogApiTarget(string url, LogApiClient client, string session)
        {
            Name = "logApi";
            _url = url;
            _client = client;
            Layout = new JsonLayout
            {
                Attributes =
                {
                    new JsonAttribute("session", session),
                    new JsonAttribute("time", "${date:universalTime=true:format=o}"),
                    new JsonAttribute("level", "${level}"),
                    new JsonAttribute("logger", "${logger}"),
                    new JsonAttribute("message", "${message}"),
                    new JsonAttribute("exception", "${exception:format=tostring}")
                }
            };
        }

        protected override Task WriteAsyncTask(LogEventInfo logEvent, CancellationToken cancellationToken)
        {
            // The JSON is rendered here, before the post is handed to the thread pool. The token
            // only cancels a post that has not yet started.
            var body = Encoding.UTF8.GetBytes(RenderLogEvent(Layout, logEvent));
            return Task.Run(() => _client.Post(_url, "application/json", body), cancellationToken);
        }
    }

    /// <summary>
    /// At the first error of the run asks the user, through the program's IPrompt, whether the log
    /// file may be sent, and sends it to the file-log API when the answer is yes.
    /// </summary>
    internal class FileLogApiTarget : Target
    {
        private readonly string _url;
        private readonly LogApiClient _client;
        private readonly FileTarget _file;
        private int _asked;

        public FileLogApiTarget(string url, LogApiClient client, string session, FileTarget file)
        {
            Name = "fileLogApi";
            // Adds the session to the query, so logs becomes logs?session=S and logs?a=1 becomes
            // logs?a=1&session=S.
            _url = url + (url.Contains("?") ? "&" : "?") + "session=" + session;
            _client = client;
            _file = file;
        }

        protected override void Write(LogEventInfo logEvent)
        {
            // Exchange stores 1 and returns the old value, so only the first call sees 0. Even
            // when events arrive together on several threads, the user is asked once per target,
            // and every later event is dropped here.
            if (Interlocked.Exchange(ref _asked, 1) == 1)
            {
                return;
            }

            // The FileTarget's file name layout is rendered for this event, so the path is the
            // file that this event was written to.
            var path = _file.FileName.Render(logEvent);
            // When no IPrompt class is found, nothing is asked or sent, and since the flag is
            // already set it never will be.
            FindPrompt()?.ShowPrompt(send =>
            {
                if (send)
                {
                    Task.Run(() => Send(path));
                }
            });
        }

        private void Send(string path)
        {
            try
            {
                // ReadWrite and Delete sharing lets the file open while the FileTarget still holds
                // it for writing.
                using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                using (var memory = new MemoryStream())
                {
                    stream.CopyTo(memory);
                    _client.Post(_url, "text/plain; charset=utf-8", memory.ToArray());
                }
            }
            catch (Exception ex)
            {
                // The error goes to NLog's internal log rather than to a logger, so it does not
                // pass through these targets again.
                InternalLogger.Error(ex, "Log file not sent");
            }
        }

        /// <summary>
        /// The program implements the prompt; it is found in the program's assembly.
        /// </summary>
        private static IPrompt FindPrompt()
        {
            // GetEntryAssembly can be null, and then no prompt is used. The first concrete class
            // implementing IPrompt is taken, and passing true allows a non-public parameterless
            // constructor.
            var type = Assembly.GetEntryAssembly()?.GetTypes()
                .FirstOrDefault(p => typeof(IPrompt).IsAssignableFrom(p) && p.IsClass && !p.IsAbstract);
            return type == null ? null : (IPrompt)Activator.CreateInstance(type, true);
        }
    }
}
