/*
 * Entry point: hands a single RPSLibService to ServiceBase.Run, which blocks until the service
 * stops.
 */
using System.ServiceProcess;

namespace Ralvirix.ClientPortal.RPSLibService
{
    static class Program
    {
        static void Main()
        {
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[]
            {
                new RPSLibService()
            };
            ServiceBase.Run(ServicesToRun);
        }
    }
}
