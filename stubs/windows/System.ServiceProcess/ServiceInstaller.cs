// Stand-in for the Windows service installers (System.ServiceProcess.ServiceInstaller, ServiceProcessInstaller;
// Mono's throw NotImplementedException): installing registers the service in the control manager's records
// (ServiceRecord.cs) with the executable the setup engine names in Context.Parameters["assemblypath"], then the
// child installers run and AfterInstall is raised (System.Configuration.Install stand-in); uninstalling stops the
// service and removes its record.
using System.Collections;
using System.Configuration.Install;

namespace System.ServiceProcess
{
    public enum ServiceStartMode
    {
        Automatic = 2
    }

    public enum ServiceAccount
    {
        LocalSystem = 2
    }

    // Description and StartType are only the installer's settings: the stand-in records neither.
    public class ServiceInstaller : Installer
    {
        private string serviceName = string.Empty;

        public string ServiceName
        {
            get { return serviceName; }
            set { serviceName = value; }
        }

        public string Description { get; set; }

        public ServiceStartMode StartType { get; set; }

        public override void Install(IDictionary stateSaver)
        {
            ServiceRecord r = ServiceRecord.Create(serviceName);
            r["ImagePath"] = System.IO.Path.GetFullPath(Context.Parameters["assemblypath"]);
            r.Save();
            Console.WriteLine("Service " + serviceName + " has been successfully installed.");
            base.Install(stateSaver);
        }

        public override void Uninstall(IDictionary savedState)
        {
            base.Uninstall(savedState);
            ServiceController sc = new ServiceController(serviceName);
            ServiceRecord r = ServiceRecord.Load(serviceName);
            if (r == null)
                throw new InvalidOperationException("The specified service " + serviceName + " does not exist as an installed service.");
            if (r.Status != ServiceControllerStatus.Stopped)
            {
                sc.Stop();
                sc.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30));
            }
            ServiceRecord.Load(serviceName).Delete();
            Console.WriteLine("Service " + serviceName + " was successfully removed from the system.");
        }
    }

    // The account is only the installer's setting: the stand-in runs every service as the caller.
    public class ServiceProcessInstaller : Installer
    {
        public ServiceAccount Account { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }
    }
}
