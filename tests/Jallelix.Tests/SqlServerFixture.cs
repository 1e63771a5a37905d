/*
 * Gives each instance its own temp folder, free port and server process. The constructor blocks
 * until the server accepts connections, then resets Settings and points the connection string and
 * the export and import folders into that folder. Tests read results back through ExportedFile and
 * Scalar. Dispose stops the process, resets Settings again and deletes the folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using JALLELIX.Common;
using JALLELIX.Common.Helpers;

namespace Jallelix.Tests
{
    /// <summary>Starts the SQL Server stand-in (stubs/SqlServer) on a free port of 127.0.0.1 with a fresh database:
    /// the ERP schema and the given data script; and points fresh settings at it, with export and import folders of their own.</summary>
    public sealed class SqlServerFixture : IDisposable
    {
        private readonly Process _server;
        /// <summary>
        /// The GUID in "N" format is 32 hex digits without hyphens, so every instance gets a
        /// distinct folder under the temp path.
        /// </summary>
        public string Folder { get; } = Path.Combine(Path.GetTempPath(), "jallelix-" + Guid.NewGuid().ToString("N"));
        public JallelixConfiguration Configuration { get; }

        public SqlServerFixture(string connectorVersion, string dataScript)
        {
            var stub = Path.Combine(Root, "stubs", "SqlServer");
            // First throws if no built SqlServer.dll exists under stubs/SqlServer/bin. If there
            // are several builds, whichever GetFiles lists first is used.
            var dll = Directory.GetFiles(Path.Combine(stub, "bin"), "SqlServer.dll", SearchOption.AllDirectories).First();
            var port = FreePort();
            Directory.CreateDirectory(Folder);
            // The arguments are the dll, port, database file, schema script and data script, with
            // each path quoted so spaces survive.
            _server = Process.Start(new ProcessStartInfo("dotnet",
                string.Format("\"{0}\" {1} \"{2}\" \"{3}\" \"{4}\"", dll, port, Path.Combine(Folder, "erp.db"),
                    Path.Combine(stub, "erp.sql"), Path.Combine(Root, "tests", "Jallelix.Tests", "Data", dataScript)))
            { UseShellExecute = false });
            WaitForPort(port, _server);

            Configuration = Settings.Reset();
            Configuration.ConnectorVersion = connectorVersion;
            // The port follows a comma, which is SQL Server's host,port form.
            Configuration.ConnectionString = "Server=127.0.0.1," + port + ";Database=ERP;User Id=sa;Password=stand-in;";
            Configuration.ExportFolder = Path.Combine(Folder, "Export");
            Configuration.ImportFolder = Path.Combine(Folder, "Import");
            Directory.CreateDirectory(Configuration.ImportFolder);
        }

        /// <summary>The folder of the solution, above the tests' program folder.</summary>
        public static string Root
        {
            get
            {
                var root = AppDomain.CurrentDomain.BaseDirectory;
                // Walks up from the program folder. Trimming the trailing separator makes
                // GetDirectoryName return the parent, e.g. "/r/tests/bin/" becomes "/r/tests". If
                // no folder has the file, root becomes null and Path.Combine throws.
                while (!File.Exists(Path.Combine(root, "RALSAVEL.sln")))
                    root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
                return root;
            }
        }

        public static int FreePort()
        {
            // Port 0 makes the OS choose an unused port, which is read back and then released for
            // the caller's server to bind.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>Waits until the started server accepts connections on the port (30 s at most, or until it exits).</summary>
        public static void WaitForPort(int port, Process server)
        {
            // Tries every 200 ms. The exception filter swallows a SocketException only while under
            // 30 s and the server is still running; after that the exception reaches the caller.
            for (var started = DateTime.Now; ; Thread.Sleep(200))
            {
                try { new TcpClient("127.0.0.1", port).Close(); break; }
                catch (SocketException) when (DateTime.Now - started < TimeSpan.FromSeconds(30) && !server.HasExited) { }
            }
        }

        public string ExportedFile(string kind)
        {
            // Single throws unless exactly one file named kind_* exists, so each kind must be
            // exported once.
            return File.ReadAllText(Directory.GetFiles(Configuration.ExportFolder, kind + "_*").Single());
        }

        public object Scalar(string sql)
        {
            // Runs through the shared SqlHelper.Instance rather than through a connection held by
            // the fixture.
            return SqlHelper.Instance.GetScalar(sql);
        }

        public void Dispose()
        {
            if (!_server.HasExited)
                _server.Kill();
            // Waiting for the exit ensures the process no longer holds files in Folder when it is
            // deleted.
            _server.WaitForExit();
            Settings.Reset();
            // Only an IOException is swallowed, leaving the folder behind. Other exceptions still
            // propagate.
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }
}
