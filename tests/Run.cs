using System;
using System.Diagnostics;
using System.IO;

namespace Tests
{
    // Starts a program of the build under Mono as the README does and returns what it printed.
    static class Run
    {
        public static readonly string Root = FindRoot();

        static string FindRoot()
        {
            string d = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(d, "README.md"))) d = Path.GetDirectoryName(d);
            return d;
        }

        public static string Mono(string exe, string args, int timeoutMs = 60000)
        {
            var psi = new ProcessStartInfo("mono", "\"" + exe + "\" " + args)
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true
            };
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (var p = Process.Start(psi))
            {
                string output = p.StandardOutput.ReadToEnd() + p.StandardError.ReadToEnd();
                p.WaitForExit(timeoutMs);
                return output;
            }
        }
    }
}
