// Part of the stand-in for the Windows service control manager (stubs/windows): one file per service,
// $WINHOST_STATE/services/<name in lower case>.txt, with the lines ServiceName=, Status= (Stopped, StartPending,
// StopPending, Running), ImagePath= (the service's executable, started under Mono; empty for the system's own
// services, which only change status), Pid= (the running service host).
// A machine without records gets the system services the code names: winmgmt and Wlansvc, running.
using System.Collections.Generic;
using System.IO;
using WinHost;

namespace System.ServiceProcess
{
    class ServiceRecord
    {
        private readonly string file;
        private readonly Dictionary<string, string> values;

        private ServiceRecord(string file, Dictionary<string, string> values)
        {
            this.file = file;
            this.values = values;
        }

        public string this[string name]
        {
            get { string v; return values.TryGetValue(name, out v) ? v : string.Empty; }
            set { values[name] = value ?? string.Empty; }
        }

        public string Name
        {
            get { return this["ServiceName"]; }
        }

        // A service whose host process has gone counts as stopped, as the control manager sees its process end.
        public ServiceControllerStatus Status
        {
            get
            {
                string pid = this["Pid"];
                if (pid != string.Empty && !Directory.Exists("/proc/" + pid))
                    return ServiceControllerStatus.Stopped;
                return (ServiceControllerStatus)Enum.Parse(typeof(ServiceControllerStatus), this["Status"]);
            }
            set { this["Status"] = value.ToString(); }
        }

        public static string Folder
        {
            get
            {
                string dir = HostState.Folder("services");
                if (Directory.GetFiles(dir, "*.txt").Length == 0)
                {
                    foreach (string name in new[] { "winmgmt", "Wlansvc" })
                    {
                        ServiceRecord r = Create(dir, name);
                        r.Status = ServiceControllerStatus.Running;
                        r.Save();
                    }
                }
                return dir;
            }
        }

        // Service names are case-insensitive, as on Windows.
        public static ServiceRecord Load(string name)
        {
            string file = Path.Combine(Folder, name.ToLowerInvariant() + ".txt");
            Dictionary<string, string> values = HostState.Read(file);
            return values == null ? null : new ServiceRecord(file, values);
        }

        public static ServiceRecord Create(string name)
        {
            return Create(Folder, name);
        }

        private static ServiceRecord Create(string dir, string name)
        {
            ServiceRecord r = new ServiceRecord(Path.Combine(dir, name.ToLowerInvariant() + ".txt"),
                new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase));
            r["ServiceName"] = name;
            r.Status = ServiceControllerStatus.Stopped;
            return r;
        }

        public static List<ServiceRecord> All()
        {
            var list = new List<ServiceRecord>();
            foreach (string file in Directory.GetFiles(Folder, "*.txt"))
            {
                Dictionary<string, string> values = HostState.Read(file);
                if (values != null)
                    list.Add(new ServiceRecord(file, values));
            }
            return list;
        }

        public void Save()
        {
            HostState.Write(file, values);
        }

        public void Delete()
        {
            File.Delete(file);
        }

        public string LogFile
        {
            get { return Path.ChangeExtension(file, ".log"); }
        }
    }
}
