using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace KBpReconBD.Tests
{
    // Runs the stand-in Kactus application server under Mono on a free loopback port and keeps what it prints.
    public sealed class KactusServerFixture : IDisposable
    {
        /// <summary>
        /// Goes up five levels from bin/&lt;config&gt;/&lt;framework&gt; of the test project to the
        /// repository root. The server must be built before the tests run.
        /// </summary>
        static readonly string Exe = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory,
            "../../../../../stubs/KactusServer/bin/Debug/net48/KactusServer.exe"));
        readonly List<string> lines = new List<string>();
        Process server;

        public string Port { get; }

        public KactusServerFixture()
        {
            // Port 0 makes the OS pick a free port. The listener is stopped so that the server can
            // bind it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
            listener.Stop();
            Start();
        }

        public void Start()
        {
            var listening = new ManualResetEventSlim();
            server = Process.Start(new ProcessStartInfo("mono", $"\"{Exe}\" {Port}") { RedirectStandardOutput = true });
            server.OutputDataReceived += (_, e) =>
            {
                // Null Data marks the end of the output stream when the process exits.
                if (e.Data == null)
                    return;
                lock (lines)
                    lines.Add(e.Data);
                // Any line counts, and the server's first line is printed after host.Open.
                listening.Set();
            };
            server.BeginOutputReadLine();
            if (!listening.Wait(TimeSpan.FromSeconds(30)))
                throw new InvalidOperationException("The stand-in server did not start: " + Exe);
        }

        public void Stop()
        {
            server.Kill();
            // Waits for the exit so the port is free before the next Start.
            server.WaitForExit();
        }

        public bool Printed(string text)
        {
            // Polls up to 50 times, 100 ms apart (about 5 s), because the output arrives
            // asynchronously after the call returns.
            for (int i = 0; i < 50; i++, Thread.Sleep(100))
                lock (lines)
                    if (lines.Any(line => line.Contains(text)))
                        return true;
            return false;
        }

        public void Dispose() => Stop();
    }
}
