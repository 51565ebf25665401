/*
 * Starts the backend server as a child dotnet process on one loopback port, picked when the first
 * Backend is built, and points the app's base URL and the geocoder's places URL at it. The
 * constructor returns once a TCP connect succeeds, and throws if the server exits or polling runs
 * about 30 s. Dispose kills the server.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace BelteNex.Tests
{
    /// <summary>
    /// The backend stand-in (stubs/Server) for one test class, started afresh from its data.json,
    /// so each class begins with the same data. The app reads BELTENEX_BASE_URL once, so every
    /// class's server listens on the same loopback port, chosen when the first one starts.
    /// </summary>
    public sealed class Backend : IDisposable
    {
        static string s_url;
        readonly Process _process;

        public string Url => s_url;

        /// <summary>What the server printed (its LOG: lines among them).</summary>
        public ConcurrentQueue<string> Log { get; } = new ConcurrentQueue<string>();

        public Backend()
        {
            if (s_url == null)
            {
                // Port 0 makes the OS choose a free port, which is read back and released for the
                // server to take.
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                s_url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                Environment.SetEnvironmentVariable("BELTENEX_BASE_URL", s_url);
                Environment.SetEnvironmentVariable("BELTENEX_PLACES_URL", s_url);
            }
            var server = ServerDll();
            _process = Process.Start(new ProcessStartInfo("dotnet", $"\"{server}\" --urls {s_url}")
            {
                WorkingDirectory = Path.GetDirectoryName(server),
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
            });
            // These handlers run on other threads, hence the concurrent queue; a null line marks
            // the end of the stream and is skipped.
            _process.OutputDataReceived += (s, e) => { if (e.Data != null) Log.Enqueue(e.Data); };
            _process.ErrorDataReceived += (s, e) => { if (e.Data != null) Log.Enqueue(e.Data); };
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();
            var port = new Uri(s_url).Port;
            // waited counts only the sleeps, not the connect time. At 30000, or once the server
            // has exited, the filter fails and the SocketException leaves the constructor.
            for (var waited = 0; ; waited += 100)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", port))
                        break;
                }
                catch (SocketException) when (waited < 30000 && !_process.HasExited)
                {
                    Thread.Sleep(100);
                }
            }
        }

        static string ServerDll()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "BelteNex.sln")))
                dir = dir.Parent;
            // A Release folder in the test output path selects the Release server build; any other
            // path uses Debug.
            var config = AppContext.BaseDirectory.Contains(Path.DirectorySeparatorChar + "Release" + Path.DirectorySeparatorChar) ? "Release" : "Debug";
            return Path.Combine(dir.FullName, "stubs", "Server", "bin", config, "net10.0", "BelteNex.Server.dll");
        }

        public void Dispose()
        {
            try
            {
                // Kill(true) ends the whole process tree. An InvalidOperationException is ignored,
                // so Dispose can run twice, as the backend-down tests do.
                _process.Kill(true);
                _process.WaitForExit(10000);
            }
            catch (InvalidOperationException)
            {
            }
        }
    }
}
