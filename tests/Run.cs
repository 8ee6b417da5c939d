using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace Tests
{
    static class Run
    {
        public static readonly string Root = FindRoot();

        static string FindRoot()
        {
            string d = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(d, "README.md"))) d = Path.GetDirectoryName(d);
            return d;
        }

        // a loopback port nothing listens on
        public static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        // A device on a loopback port that answers every request with 500; Stop() takes it away.
        public static HttpListener RefusingDevice(out int port)
        {
            var device = new HttpListener();
            device.Prefixes.Add("http://127.0.0.1:" + (port = FreePort()) + "/");
            device.Start();
            System.Threading.Tasks.Task.Run(() => { while (true) { var c = device.GetContext(); c.Response.StatusCode = 500; c.Response.Close(); } });
            return device;
        }

        // Starts a program of the build under Mono as the README does and returns what it printed.
        public static string Mono(string exe, string args, int timeoutMs = 60000)
        {
            var psi = new ProcessStartInfo("mono", "\"" + exe + "\" " + args)
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true
            };
            using (var p = Process.Start(psi))
            {
                string output = p.StandardOutput.ReadToEnd() + p.StandardError.ReadToEnd();
                p.WaitForExit(timeoutMs);
                return output;
            }
        }
    }
}
