/*
 * Console entry point that prints one progress message and then exits.
 */
using System;
using System.ServiceProcess;

namespace CustomInstall
{
    public class CustomInstall
    {
        static void Main(string[] args)
        {
            Console.WriteLine("postinstalling...");
        }
    }
}
