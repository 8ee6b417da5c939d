// Stand-in for the Windows service installers (System.ServiceProcess.ServiceInstaller, ServiceProcessInstaller;
// Mono's throw NotImplementedException): installing registers a new service in the control manager's records
// (ServiceRecord.cs) with the executable the setup engine names in Context.Parameters["assemblypath"], then the
// child installers run and AfterInstall is raised (System.Configuration.Install stand-in); uninstalling stops the
// service and removes its record.
using System.Collections;
using System.Configuration.Install;

namespace System.ServiceProcess
{
    public enum ServiceStartMode
    {
        Boot = 0,
        System = 1,
        Automatic = 2,
        Manual = 3,
        Disabled = 4
    }

    public enum ServiceAccount
    {
        LocalService = 0,
        NetworkService = 1,
        LocalSystem = 2,
        User = 3
    }

    public class ServiceInstaller : Installer
    {
        private string serviceName = string.Empty;
        private string displayName = string.Empty;
        private string description = string.Empty;
        private ServiceStartMode startType = ServiceStartMode.Manual;

        public string ServiceName
        {
            get { return serviceName; }
            set { serviceName = value; }
        }

        public string DisplayName
        {
            get { return displayName; }
            set { displayName = value; }
        }

        public string Description
        {
            get { return description; }
            set { description = value; }
        }

        public ServiceStartMode StartType
        {
            get { return startType; }
            set { startType = value; }
        }

        public override void Install(IDictionary stateSaver)
        {
            // As on Windows, a service is registered once (ERROR_SERVICE_EXISTS); it has to be uninstalled first.
            stateSaver["ServiceCreated"] = false;
            if (ServiceRecord.Load(serviceName) != null)
                throw new System.ComponentModel.Win32Exception(1073, "The specified service already exists");
            ServiceRecord r = ServiceRecord.Create(serviceName);
            stateSaver["ServiceCreated"] = true;
            r["ImagePath"] = System.IO.Path.GetFullPath(Context.Parameters["assemblypath"]);
            r["DisplayName"] = displayName == string.Empty ? serviceName : displayName;
            r["Description"] = description;
            r["StartType"] = startType.ToString();
            r.Save();
            Console.WriteLine("Service " + serviceName + " has been successfully installed.");
            base.Install(stateSaver);
        }

        // Only a service that this install registered is removed again.
        public override void Rollback(IDictionary savedState)
        {
            base.Rollback(savedState);
            ServiceRecord r = ServiceRecord.Load(serviceName);
            if (r != null && savedState["ServiceCreated"] is bool && (bool)savedState["ServiceCreated"])
                r.Delete();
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

    // The account is kept only as the installer's setting: the stand-in runs every service as the caller.
    public class ServiceProcessInstaller : Installer
    {
        private ServiceAccount account = ServiceAccount.User;
        private string username;
        private string password;

        public ServiceAccount Account
        {
            get { return account; }
            set { account = value; }
        }

        public string Username
        {
            get { return username; }
            set { username = value; }
        }

        public string Password
        {
            get { return password; }
            set { password = value; }
        }
    }
}
