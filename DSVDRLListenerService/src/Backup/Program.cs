using System.ServiceProcess;
using Seldara.LVDR.Backup;

namespace Seldara.LVDR.Backup
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            // Hosts VDRListenerService and LVDRSchedulerService (mono-service -n: picks one).
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[] 
			{ 
				new VDRListenerService(), new LVDRSchedulerService()
			};
            // Blocks until every listed service stops.
            ServiceBase.Run(ServicesToRun);
        }
    }
}
