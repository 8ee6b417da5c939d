// Part of the stand-in for the Windows host (stubs/windows): the folder where the stand-ins keep the machine's
// state (service records, device states), named by the environment variable WINHOST_STATE (else the current
// folder, as for stubs/wlanapi), so that console, service and installer processes see one machine. Records are
// text files of "Name=Value" lines. The machine's registry is Mono's own (MONO_REGISTRY_PATH).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Microsoft.Win32;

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

        // The lines of the wlanapi stand-in's state ($WINHOST_STATE/wlan.txt, format at the top of
        // stubs/wlanapi/wlanapi.c); without the file, the interface line it writes on its first call.
        public static string[] WlanLines()
        {
            string file = Path.Combine(Folder(""), "wlan.txt");
            return File.Exists(file) ? File.ReadAllLines(file, Encoding.UTF8)
                : new[] { "interface\t{5C1E7B3A-2F4D-4E8B-9A61-0D3C8F2B7E14}\t00:1B:2C:3D:4E:5F\tWireless Network Adapter" };
        }

        // Windows keeps a subkey for each network adapter under the network adapter class key (DriverDesc, the
        // adapter's description; ComponentId, its hardware ID). Made for the wireless interface of stubs/wlanapi
        // (WlanLines) when no subkey holds it.
        public static void RegisterWirelessAdapter()
        {
            string[] intf = WlanLines()[0].Split('\t');
            using (RegistryKey root = Registry.LocalMachine.CreateSubKey(
                @"SYSTEM\CurrentControlSet\Control\Class\{4D36E972-E325-11CE-BFC1-08002bE10318}"))
            {
                string[] subs = root.GetSubKeyNames();
                foreach (string sub in subs)
                    using (RegistryKey dev = root.OpenSubKey(sub))
                        if (intf[3].Equals(dev.GetValue("DriverDesc")))
                            return;
                using (RegistryKey dev = root.CreateSubKey(subs.Length.ToString("0000")))
                {
                    dev.SetValue("DriverDesc", intf[3]);
                    dev.SetValue("ComponentId", @"root\wlan_" + intf[1].Trim('{', '}').ToLowerInvariant());
                    dev.Flush();
                }
            }
        }
    }
}
