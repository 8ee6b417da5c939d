// Stand-in for the Windows command "arp -a": prints this machine's neighbour table (the kernel's, /proc/net/arp,
// complete entries only) plus the static entries the machine was given in $WINHOST_STATE/arp.txt (lines
// "<IP address> <physical address>"), as the rows of Windows' table: "  <address>  aa-bb-cc-dd-ee-ff  <type>".
using System;
using System.IO;
using WinHost;

namespace WinCommands
{
    static class Arp
    {
        const int ATF_COM = 0x2;

        public static int Run()
        {
            string[] lines = File.ReadAllLines("/proc/net/arp");
            for (int i = 1; i < lines.Length; i++)
            {
                string[] f = lines[i].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (f.Length >= 4 && (Convert.ToInt32(f[2], 16) & ATF_COM) != 0)
                    Row(f[0], f[3], "dynamic");
            }
            string file = Path.Combine(HostState.Folder(""), "arp.txt");
            if (File.Exists(file))
            {
                foreach (string line in File.ReadAllLines(file))
                {
                    string[] f = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    if (f.Length >= 2)
                        Row(f[0], f[1], "static");
                }
            }
            return 0;
        }

        static void Row(string ip, string mac, string type)
        {
            Console.WriteLine("  " + ip.PadRight(22) + mac.Replace(':', '-').ToLowerInvariant().PadRight(22) + type);
        }
    }
}
