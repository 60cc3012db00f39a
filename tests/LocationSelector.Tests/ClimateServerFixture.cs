/*
 * Finds a free port by binding a TcpListener to loopback port 0 and reading back the port the
 * system chose, then starts ClimateServer.exe on that port as a child process. It blocks until the
 * server prints its first line and only then sets CLIMATE_SERVER_URL. Dispose kills the process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace LocationSelector.Tests
{
    /// <summary>
    /// Starts the stand-in climate server in its own process on a free loopback port and points
    /// WeatherService at it through CLIMATE_SERVER_URL.
    /// </summary>
    public class ClimateServerFixture : IDisposable
    {
        private readonly Process m_server;

        public ClimateServerFixture()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            string prefix = $"http://localhost:{((IPEndPoint)probe.LocalEndpoint).Port}/";
            probe.Stop();

            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ClimateServer.exe");
            bool onMono = Type.GetType("Mono.Runtime") != null;
            // Under Mono the executable is run through the mono command, with the quoted path
            // ahead of the prefix. Elsewhere the path is started directly and the prefix is the
            // only argument.
            m_server = Process.Start(new ProcessStartInfo(onMono ? "mono" : exe, (onMono ? "\"" + exe + "\" " : "") + prefix)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            // The server prints "Listening on" only after its listener has started, so once this
            // read returns, requests reach a listening server.
            m_server.StandardOutput.ReadLine();
            Environment.SetEnvironmentVariable("CLIMATE_SERVER_URL", prefix);
        }

        public void Dispose()
        {
            m_server.Kill();
        }
    }
}
