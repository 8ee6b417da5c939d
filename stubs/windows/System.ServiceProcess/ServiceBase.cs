// Stand-in for the Windows service host (System.ServiceProcess.ServiceBase; Mono's Run only says to use
// mono-service): Run marks each service's record (ServiceRecord.cs, created when the service was never
// registered) as running in this process, calls OnStart, and waits until a ServiceController asks a service to
// stop or the process gets SIGTERM or SIGINT; then it calls OnStop and marks the services stopped.
using System.ComponentModel;
using System.Reflection;
using Mono.Unix;
using Mono.Unix.Native;

namespace System.ServiceProcess
{
    public class ServiceBase : Component
    {
        private string serviceName = string.Empty;

        public string ServiceName
        {
            get { return serviceName; }
            set { serviceName = value; }
        }

        protected virtual void OnStart(string[] args)
        {
        }

        protected virtual void OnStop()
        {
        }

        // The host waits for OnStart however long it takes (it plays no start timeout), so there is nothing to extend.
        public void RequestAdditionalTime(int milliseconds)
        {
        }

        public static void Run(ServiceBase[] services)
        {
            WinHost.HostState.RegisterWirelessAdapter();
            UnixSignal[] signals = { new UnixSignal(Signum.SIGTERM), new UnixSignal(Signum.SIGINT) };
            bool[] running = new bool[services.Length];
            int left = 0;
            for (int i = 0; i < services.Length; i++)
            {
                running[i] = services[i].Start();
                if (running[i])
                    left++;
            }
            while (left > 0)
            {
                bool signalled = UnixSignal.WaitAny(signals, 200) < signals.Length;
                for (int i = 0; i < services.Length; i++)
                {
                    if (running[i] && (signalled || services[i].StopRequested()))
                    {
                        services[i].Stop();
                        running[i] = false;
                        left--;
                    }
                }
            }
        }

        private bool Start()
        {
            ServiceRecord r = ServiceRecord.Load(serviceName);
            if (r == null)
            {
                r = ServiceRecord.Create(serviceName);
                r["ImagePath"] = Assembly.GetEntryAssembly().Location;
            }
            r.Status = ServiceControllerStatus.StartPending;
            r["Pid"] = Syscall.getpid().ToString();
            r.Save();
            try
            {
                OnStart(new string[0]);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Service " + serviceName + " could not be started: " + e);
                MarkStopped();
                return false;
            }
            // A stop asked for while OnStart ran is kept: the wait in Run sees it.
            r = ServiceRecord.Load(serviceName);
            if (r.Status == ServiceControllerStatus.StartPending)
            {
                r.Status = ServiceControllerStatus.Running;
                r.Save();
            }
            return true;
        }

        private bool StopRequested()
        {
            ServiceRecord r = ServiceRecord.Load(serviceName);
            return r == null || r.Status == ServiceControllerStatus.StopPending;
        }

        private void Stop()
        {
            try
            {
                OnStop();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Service " + serviceName + " failed to stop cleanly: " + e);
            }
            MarkStopped();
        }

        private void MarkStopped()
        {
            ServiceRecord r = ServiceRecord.Load(serviceName);
            if (r == null)
                return;
            r.Status = ServiceControllerStatus.Stopped;
            r["Pid"] = string.Empty;
            r.Save();
        }
    }
}
