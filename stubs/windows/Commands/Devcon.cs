// Stand-in for the Windows device console (devcon.exe) as the service runs it: "devcon disable <id>" and
// "devcon enable <id>". The devices are the network adapters of the machine's registry, the subkeys of
// HKLM\SYSTEM\CurrentControlSet\Control\Class\{4D36E972-E325-11CE-BFC1-08002bE10318} with a ComponentId (the
// hardware ID, compared without case); each one matched gets the state Disabled or Enabled in
// $WINHOST_STATE/devices.txt (lines "<subkey>=Disabled|Enabled"). Prints each device and the count, as devcon does.
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;
using WinHost;

namespace WinCommands
{
    static class Devcon
    {
        const string NetClass = @"SYSTEM\CurrentControlSet\Control\Class\{4D36E972-E325-11CE-BFC1-08002bE10318}";

        public static int Run(string[] args)
        {
            if (args.Length != 2 || (args[0] != "disable" && args[0] != "enable"))
            {
                Console.WriteLine("Device Console Help: devcon disable <id> | devcon enable <id>");
                return 1;
            }
            string state = args[0] == "disable" ? "Disabled" : "Enabled";
            string file = Path.Combine(HostState.Folder(""), "devices.txt");
            Dictionary<string, string> devices = HostState.Read(file)
                ?? new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            int count = 0;
            RegistryKey root = Registry.LocalMachine.OpenSubKey(NetClass);
            if (root != null)
            {
                foreach (string sub in root.GetSubKeyNames())
                {
                    RegistryKey dev = root.OpenSubKey(sub);
                    string id = dev == null ? null : dev.GetValue("ComponentId") as string;
                    if (id != null && id.Equals(args[1], StringComparison.OrdinalIgnoreCase))
                    {
                        devices[sub] = state;
                        Console.WriteLine(id + @"\" + sub + ": " + state);
                        count++;
                    }
                }
                root.Close();
            }
            if (count == 0)
            {
                Console.WriteLine("No devices " + state.ToLowerInvariant() + ".");
                return 1;
            }
            HostState.Write(file, devices);
            Console.WriteLine(count + " device(s) " + state.ToLowerInvariant() + ".");
            return 0;
        }
    }
}
