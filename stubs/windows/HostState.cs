// Part of the stand-in for the Windows host (stubs/windows): the folder where the stand-ins keep the machine's
// state (service records, device states), named by the environment variable WINHOST_STATE (else the current
// folder, as for stubs/wlanapi), so that console, service and installer processes see one machine. Records are
// text files of "Name=Value" lines.
using System;
using System.Collections.Generic;
using System.IO;

namespace WinHost
{
    static class HostState
    {
        public static string Folder(string sub)
        {
            string root = Environment.GetEnvironmentVariable("WINHOST_STATE");
            if (string.IsNullOrEmpty(root))
                root = Directory.GetCurrentDirectory();
            string dir = Path.Combine(root, sub);
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static Dictionary<string, string> Read(string file)
        {
            if (!File.Exists(file))
                return null;
            var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string line in File.ReadAllLines(file))
            {
                int eq = line.IndexOf('=');
                if (eq > 0)
                    values[line.Substring(0, eq)] = line.Substring(eq + 1);
            }
            return values;
        }

        // Written to a temporary file and renamed over the record, so a reader never sees half a record.
        public static void Write(string file, Dictionary<string, string> values)
        {
            var lines = new List<string>();
            foreach (var pair in values)
                lines.Add(pair.Key + "=" + pair.Value);
            string tmp = file + "." + System.Diagnostics.Process.GetCurrentProcess().Id + ".tmp";
            File.WriteAllLines(tmp, lines.ToArray());
            if (File.Exists(file))
                File.Replace(tmp, file, null);
            else
                File.Move(tmp, file);
        }
    }
}
