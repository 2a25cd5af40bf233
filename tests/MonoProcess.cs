/*
 * Starts a project executable under mono with redirected standard output and collects its lines,
 * so tests can poll them with WaitFor. Optional frames are written to a temp file named by
 * DHT_FRAMES, and lang goes into LANG. Dispose kills the process if it is still running and
 * deletes that temp file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace DHTLogger.Tests
{
    // Startet ein Programm des Projekts mit mono, wie seine Benutzer es starten, und sammelt seine Ausgabe
    public sealed class MonoProcess : IDisposable
    {
        /// <summary>
        /// Written from the read callback's thread and read by the test thread, so every access
        /// locks it.
        /// </summary>
        private readonly StringBuilder output = new StringBuilder();
        private readonly string frames;
        public readonly Process Process;

        public MonoProcess(string exe, string args, string frames = null, string lang = null)
        {
            var start = new ProcessStartInfo("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exe) + " " + args)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            if (frames != null)
            {
                this.frames = Path.GetTempFileName();
                File.WriteAllText(this.frames, frames);
                start.EnvironmentVariables["DHT_FRAMES"] = this.frames;
            }
            if (lang != null)
                start.EnvironmentVariables["LANG"] = lang;

            Process = Process.Start(start);
            // AppendLine(null) at end of stream adds just a line break. Lines end in
            // Environment.NewLine, which multi-line WaitFor texts with \n match only where that is
            // \n.
            Process.OutputDataReceived += (sender, e) => { lock (output) output.AppendLine(e.Data); };
            // The handler is attached before reading begins, so no line arrives unhandled.
            Process.BeginOutputReadLine();
        }

        public string Output
        {
            get { lock (output) return output.ToString(); }
        }

        public bool WaitFor(string text, int seconds)
        {
            // Polls every 100 ms and returns false once the deadline passes without the text
            // appearing.
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!Output.Contains(text))
            {
                if (DateTime.Now > end)
                    return false;
                Thread.Sleep(100);
            }
            return true;
        }

        // Der Stand-in für IP-Symcon auf einem freien Port, mit user@user / pw
        public static MonoProcess StartIps(out string port)
        {
            port = FreePort();
            var ips = new MonoProcess("IpsServer.exe", port + " user@user pw");
            // The result is ignored, so a server that never prints "listening" just costs 20
            // seconds before the test goes on.
            ips.WaitFor("listening", 20);
            return ips;
        }

        public static string FreePort()
        {
            // Port 0 lets the system pick an unused loopback port, and stopping releases it so the
            // started program can bind it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port.ToString();
        }

        public void Dispose()
        {
            if (!Process.HasExited)
                Process.Kill();
            if (frames != null)
                File.Delete(frames);
        }
    }
}
