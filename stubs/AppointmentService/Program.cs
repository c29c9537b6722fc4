// Stand-in for the appointment and authentication WCF services: hosts them until Enter is pressed.
// Arguments: the base address (http://localhost:8733 where none is given) and the data file.
using System;
using System.ServiceModel;
using System.Threading;
using Jalbeno.WCF.AppointmentService.Contracts.ServiceContracts;
using Jalbeno.WCF.AuthenticationService.Contracts.ServiceContracts;

namespace AppointmentServiceStandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var baseAddress = args.Length > 0 ? args[0] : "http://localhost:8733";
            var host = Open(baseAddress, args.Length > 1 ? args[1] : "appointments.xml");
            Console.WriteLine("Serving at {0}/AppointmentService and {0}/AuthenticationService; press Enter to stop.", baseAddress);
            if (Console.ReadLine() == null)
            {
                Thread.Sleep(Timeout.Infinite);
            }
            host.Close();
        }

        public static ServiceHost Open(string baseAddress, string dataFile)
        {
            var host = new ServiceHost(new AppointmentService(dataFile));
            host.AddServiceEndpoint(typeof(IAppointmentService), new BasicHttpBinding(), baseAddress + "/AppointmentService");
            host.AddServiceEndpoint(typeof(IAuthenticationService), new BasicHttpBinding(), baseAddress + "/AuthenticationService");
            host.Open();
            return host;
        }
    }
}
