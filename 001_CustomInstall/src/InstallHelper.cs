using System;
using System.Collections;
using System.Configuration.Install;
using System.ComponentModel;
using System.IO;
using System.ServiceProcess;
using System.Diagnostics;

namespace CustomInstall
{
    /// <summary>
    /// Picked up by the setup engine because of RunInstaller(true); Install and Uninstall run as
    /// custom actions with the "PathDir" parameter supplied in Context.Parameters.
    /// </summary>
    [RunInstaller(true)]
    public class InstallHelper : Installer
    {
        public InstallHelper() : base() {

        }

        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);
            // Read from the Machine target so the appended entry lands in the machine-wide Path,
            // not the user one.
            string oldVal = System.Environment.GetEnvironmentVariable("Path",EnvironmentVariableTarget.Machine);
            string newVal = string.Empty;
            // Read the installation DIR from the context Parameters
            string dir = Context.Parameters["PathDir"];
            try{

                // Check
                if (!Directory.Exists(dir))
                    throw new Exception("The installation directory " + dir + " does not exist!");

                newVal = dir;
                // Whole entries are compared, so a directory that is a prefix of an existing
                // entry (for example C:\App inside C:\App2) does not count as present.
                int idx = (";" + oldVal + ";").IndexOf(";" + newVal + ";", StringComparison.CurrentCultureIgnoreCase);
                // If the installation directory is already in the Path variable
                // there is nothing to add; the service is still registered below.
                if (idx < 0)
                {
                    // Only add a separator when one is missing, so a Path ending in ";" does not get
                    // an empty entry.
                    if (oldVal.EndsWith(";"))
                        oldVal += newVal;
                    else
                        oldVal = oldVal + ";" + newVal;

                    System.Environment.SetEnvironmentVariable("Path", oldVal, EnvironmentVariableTarget.Machine);
                }
                    }catch(Exception ex){
                        
                      // A missing directory or a failed Path write is only printed; service
                      // registration below still runs.
                      Console.WriteLine("exception " + ex.Message);
                    }

            // Register the service from the installation directory
            Process proCMD = new Process();
            proCMD.StartInfo.WorkingDirectory = dir;
            // installutil.exe is resolved by the shell, so it must be reachable on the Path or in
            // the working directory.
            proCMD.StartInfo.FileName = @"installutil.exe";
            proCMD.StartInfo.Arguments = "waservice.exe";
            proCMD.StartInfo.CreateNoWindow = false;
            proCMD.StartInfo.UseShellExecute = true;
            // Start!
			proCMD.Start();
            // Wait for ends
            proCMD.WaitForExit();
            // Start the service

            try
            {
                ServiceController scService;
                {
                    scService = new ServiceController("waservice");
                }
                    // Start is attempted only when the service is not already running; any failure
                    // is swallowed.
                    if (scService != null && scService.Status != ServiceControllerStatus.Running)
                    {
                        scService.Start();
                    }
            }
            catch (Exception ex)
            {
            }   
        }

        public override void Uninstall(IDictionary stateSaver)
        {

            try{

                ServiceController scService;
                {

                    scService = new ServiceController("waservice");
                }

                // The service is stopped before installutil /u so the executable is not in use
                // while being unregistered.
                if (scService != null && scService.Status == ServiceControllerStatus.Running)
                {

                    scService.Stop();
                }
            }catch(Exception ex){

            }

            string oldVal = System.Environment.GetEnvironmentVariable("Path",EnvironmentVariableTarget.Machine);
            // Read the installation DIR from the context Parameters
            string dir = Context.Parameters["PathDir"];
            try{
            // Check
            if (!Directory.Exists(dir))
                throw new Exception("The installation directory " + dir + " does not exist!");

            // Uninstall the service from the installation directory
            Process proCMD = new Process();
            proCMD.StartInfo.WorkingDirectory = dir;
            proCMD.StartInfo.FileName = @"installutil.exe";
            proCMD.StartInfo.Arguments = "/u waservice.exe";
            proCMD.StartInfo.CreateNoWindow = false;
            proCMD.StartInfo.UseShellExecute = true;
            // Start!
			proCMD.Start();
            // Wait for ends
            proCMD.WaitForExit();
            // Remove the installation directory from the Path variable
            // The index of the whole entry, not of a longer entry that starts with dir.
            int idx = (";" + oldVal + ";").IndexOf(";" + dir + ";", StringComparison.CurrentCultureIgnoreCase);

            if (idx >= 0)
            {
                int lungh = dir.Length;
                // Also remove the trailing ";" when one follows. With Path "A;B;C" and dir "B",
                // idx 2 and length 2 give "A;C".
                if (oldVal.Length > idx + lungh)
                    if (oldVal[idx + lungh] == ';')
                        lungh ++;

                // At the start of Path, dropping dir plus its separator leaves the remainder as
                // is.
                if (idx == 0)
                    oldVal = oldVal.Substring(lungh);

                else if (oldVal.Length == idx + lungh + 1 ||
                    oldVal.Length == idx + lungh)
                    oldVal = oldVal.Substring(0, idx);

                else oldVal = oldVal.Substring(0, idx) + oldVal.Substring(idx + lungh);

                System.Environment.SetEnvironmentVariable("Path", oldVal, EnvironmentVariableTarget.Machine);
            }
                     
            }
            catch (Exception ex) {
                
                Console.WriteLine("exception " + ex.Message);
            }
            finally{

                // Always runs so the base uninstall completes even if the folder is missing or Path
                // cleanup throws.
                base.Uninstall(stateSaver); 
            }
            
        }
    }
}
