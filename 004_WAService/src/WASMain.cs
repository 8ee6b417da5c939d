using System.ServiceProcess;
using System.Configuration.Install;

namespace WAService
{
	static class WASMain
	{
		/// <summary>
		/// The main entry point for the process
		/// </summary>
		static void Main()
		{
			// Passes the single service to the service control manager; Run blocks until the
			// service stops.
			ServiceBase[] ServicesToRun;
			ServicesToRun = new ServiceBase[] { new WAService() };
			ServiceBase.Run(ServicesToRun);
		}
	}
}
