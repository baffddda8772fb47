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
            // Hosts VDRListenerService.
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[] 
			{ 
				new VDRListenerService()
			};
            // Blocks until every listed service stops.
            ServiceBase.Run(ServicesToRun);
        }
    }
}
