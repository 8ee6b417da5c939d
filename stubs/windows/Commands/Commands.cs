// Stand-in for Windows commands the code runs (started through the scripts stubs/windows/arp and devcon.exe):
//   arp -a                       this machine's neighbour table in the Windows layout (Arp.cs)
//   devcon disable|enable <id>   disables/enables the network devices with that hardware ID (Devcon.cs)
using System;

namespace WinCommands
{
    static class Commands
    {
        static int Main(string[] args)
        {
            string[] rest = new string[args.Length - 1];
            Array.Copy(args, 1, rest, 0, rest.Length);
            if (args[0] == "arp")
                return Arp.Run();
            return Devcon.Run(rest);
        }
    }
}
