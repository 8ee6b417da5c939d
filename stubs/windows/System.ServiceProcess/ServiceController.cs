// Stand-in for the client side of the Windows service control manager (System.ServiceProcess.ServiceController),
// which Mono leaves unimplemented on Linux: works on the service records of ServiceRecord.cs. Start of a service
// that has an executable runs it under Mono (its ServiceBase.Run is the host, ServiceBase.cs) with its output
// going to the record's .log file; Stop asks that host to stop. Only the members the project's code uses.
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        StartPending = 2,
        StopPending = 3,
        Running = 4
    }

    public class ServiceController : Component
    {
        private string name;

        public ServiceController(string name) : this(name, ".")
        {
        }

        public ServiceController(string name, string machineName)
        {
            this.name = name;
        }

        public string ServiceName
        {
            get { return name; }
        }

        public ServiceControllerStatus Status
        {
            get { return Record().Status; }
        }

        public static ServiceController[] GetServices()
        {
            var list = ServiceRecord.All();
            ServiceController[] services = new ServiceController[list.Count];
            for (int i = 0; i < services.Length; i++)
                services[i] = new ServiceController(list[i].Name);
            return services;
        }

        public void Start()
        {
            ServiceRecord r = Record();
            if (r.Status != ServiceControllerStatus.Stopped)
                throw new InvalidOperationException("An instance of the service " + r.Name + " is already running.");
            if (r["ImagePath"] == string.Empty)
            {
                r.Status = ServiceControllerStatus.Running;
                r.Save();
                return;
            }
            r.Status = ServiceControllerStatus.StartPending;
            r["Pid"] = string.Empty;
            r.Save();
            // Detached from the caller's console, as a service is: no input, output appended to the log.
            ProcessStartInfo psi = new ProcessStartInfo("/bin/sh",
                "-c 'exec mono \"$0\" </dev/null >>\"$1\" 2>&1' \"" + r["ImagePath"] + "\" \"" + r.LogFile + "\"");
            psi.UseShellExecute = false;
            psi.WorkingDirectory = System.IO.Path.GetDirectoryName(r["ImagePath"]);
            Process.Start(psi).Dispose();
        }

        // A running host is asked to stop through the record (it calls OnStop and marks the service stopped); a
        // service without a host of its own just stops.
        public void Stop()
        {
            ServiceRecord r = Record();
            r.Status = r["Pid"] == string.Empty ? ServiceControllerStatus.Stopped : ServiceControllerStatus.StopPending;
            r.Save();
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            DateTime end = DateTime.UtcNow + timeout;
            while (Status != desiredStatus)
            {
                if (DateTime.UtcNow >= end)
                    throw new TimeoutException("Time out has expired and the operation has not been completed.");
                Thread.Sleep(100);
            }
        }

        public void Close()
        {
        }

        private ServiceRecord Record()
        {
            ServiceRecord r = ServiceRecord.Load(name);
            if (r == null)
                throw new InvalidOperationException("Service " + name + " was not found on computer '.'.");
            return r;
        }
    }
}
