/*
 * Registers a single Service1 instance with the Windows service control manager; Run blocks until
 * the service stops.
 */
using System.ServiceProcess;

namespace WakeUpMqttBrokerReceiver
{
    internal static class Program
    {
        private static void Main()
        {
            var servicesToRun = new ServiceBase[]
            {
                new Service1()
            };
            ServiceBase.Run(servicesToRun);
        }
    }
}
