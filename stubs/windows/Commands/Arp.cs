// Stand-in for the Windows command "arp -a": prints this machine's neighbour table (the kernel's, /proc/net/arp,
// complete entries only) plus the static entries the machine was given in $WINHOST_STATE/arp.txt (lines
// "<IP address> <physical address> [<interface>]", the interface lo when none is named), grouped by interface in
// the layout of Windows: "Interface: <address> --- 0x<index>", then "  Internet Address  Physical Address  Type"
// rows with aa-bb-cc-dd-ee-ff addresses and "dynamic" or "static".
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using WinHost;

namespace WinCommands
{
    static class Arp
    {
        const int ATF_COM = 0x2, ATF_PERM = 0x4;

        public static int Run(string[] args)
        {
            if (args.Length != 1 || args[0] != "-a")
            {
                Console.WriteLine("Displays and modifies the IP-to-Physical address translation tables: arp -a");
                return 1;
            }
            // interface -> rows of address, physical address, type
            var table = new SortedDictionary<string, List<string[]>>();
            if (File.Exists("/proc/net/arp"))
            {
                string[] lines = File.ReadAllLines("/proc/net/arp");
                for (int i = 1; i < lines.Length; i++)
                {
                    string[] f = lines[i].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    if (f.Length < 6)
                        continue;
                    int flags = Convert.ToInt32(f[2], 16);
                    if ((flags & ATF_COM) == 0)
                        continue;
                    Add(table, f[5], f[0], f[3], (flags & ATF_PERM) != 0 ? "static" : "dynamic");
                }
            }
            string file = Path.Combine(HostState.Folder(""), "arp.txt");
            if (File.Exists(file))
            {
                foreach (string line in File.ReadAllLines(file))
                {
                    string[] f = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    if (f.Length >= 2)
                        Add(table, f.Length > 2 ? f[2] : "lo", f[0], f[1], "static");
                }
            }
            if (table.Count == 0)
            {
                Console.WriteLine("No ARP Entries Found.");
                return 1;
            }
            foreach (var entry in table)
            {
                Console.WriteLine();
                Console.WriteLine("Interface: " + AddressOf(entry.Key) + " --- 0x" + IndexOf(entry.Key));
                Console.WriteLine("  Internet Address      Physical Address      Type");
                foreach (string[] row in entry.Value)
                    Console.WriteLine("  " + row[0].PadRight(22) + row[1].PadRight(22) + row[2]);
            }
            return 0;
        }

        static void Add(SortedDictionary<string, List<string[]>> table, string dev, string ip, string mac, string type)
        {
            if (!table.ContainsKey(dev))
                table[dev] = new List<string[]>();
            table[dev].Add(new[] { ip, mac.Replace(':', '-').ToLowerInvariant(), type });
        }

        static string AddressOf(string dev)
        {
            foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
                if (ni.Name == dev)
                    foreach (UnicastIPAddressInformation a in ni.GetIPProperties().UnicastAddresses)
                        if (a.Address.AddressFamily == AddressFamily.InterNetwork)
                            return a.Address.ToString();
            return "0.0.0.0";
        }

        static string IndexOf(string dev)
        {
            string file = "/sys/class/net/" + dev + "/ifindex";
            return File.Exists(file) ? int.Parse(File.ReadAllText(file).Trim()).ToString("x") : "0";
        }
    }
}
