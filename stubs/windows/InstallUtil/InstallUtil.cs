// Stand-in for the .NET setup engine on Windows (installutil.exe; Mono's rejects /Name=Value and its Installer does
// nothing): installutil.exe [/u] [/Name=Value ...] assembly ...
// Creates every public [RunInstaller(true)] Installer class of each assembly and runs, with a Context whose
// Parameters hold the /Name=Value arguments and "assemblypath" (the assembly's full path), either Install of
// all of them or with /u their Uninstall. Relative assembly paths are taken from the current folder; an argument
// starting with "/" that names a file is an assembly. Exit code 0 on success, 1 on a failure.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;
using System.Reflection;

namespace InstallUtil
{
    static class InstallUtil
    {
        [STAThread]
        static int Main(string[] args)
        {
            bool uninstall = false;
            var options = new List<string>();
            var assemblies = new List<string>();
            foreach (string arg in args)
            {
                // On Linux an absolute assembly path starts with "/" as well.
                if (arg == "/u")
                    uninstall = true;
                else if (arg.StartsWith("/") && !File.Exists(arg))
                    options.Add(arg);
                else
                    assemblies.Add(arg);
            }
            foreach (string file in assemblies)
                if (!Run(Path.GetFullPath(file), options, uninstall))
                    return 1;
            return 0;
        }

        static bool Run(string path, List<string> options, bool uninstall)
        {
            Installer root = new Installer();
            try
            {
                Assembly assembly = Assembly.LoadFrom(path);
                foreach (Type t in assembly.GetTypes())
                {
                    if (!t.IsPublic || t.IsAbstract || !typeof(Installer).IsAssignableFrom(t))
                        continue;
                    object[] attrs = t.GetCustomAttributes(typeof(RunInstallerAttribute), false);
                    if (attrs.Length > 0 && ((RunInstallerAttribute)attrs[0]).RunInstaller)
                        root.Installers.Add((Installer)Activator.CreateInstance(t));
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception occurred while initializing the installation:");
                Console.WriteLine(e.GetType().FullName + ": Unable to load file or assembly " + path + ": " + e.Message);
                return false;
            }
            var parameters = new List<string>(options);
            parameters.Add("/assemblypath=" + path);
            root.Context = new InstallContext(null, parameters.ToArray());
            IDictionary state = new Hashtable();

            if (uninstall)
            {
                Console.WriteLine("The uninstall is beginning: " + path);
                try
                {
                    root.Uninstall(state);
                }
                catch (Exception e)
                {
                    Console.WriteLine("An exception occurred during the uninstallation of " + path + ":");
                    Console.WriteLine(e);
                    return false;
                }
                Console.WriteLine("The uninstall has completed.");
                return true;
            }

            Console.WriteLine("Running a transacted installation: " + path);
            try
            {
                root.Install(state);
            }
            catch (Exception e)
            {
                Console.WriteLine("An exception occurred during the Install phase:");
                Console.WriteLine(e);
                return false;
            }
            Console.WriteLine("The transacted install has completed.");
            return true;
        }
    }
}
