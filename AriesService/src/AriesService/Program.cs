using System.ServiceProcess;

namespace AriesService
{
    internal static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        private static void Main()
        {
            // ServiceBase.Run blocks until the service control manager stops every listed service.
            ServiceBase.Run(new ServiceBase[]
            {
                new MainService()
            });
        }
    }
}
