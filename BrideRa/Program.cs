/*
 * Starts the Windows service. Main builds a dependency-injection container only to supply
 * NLog-backed logging and writes a start message. It then hands a BrivoLin.BrivoLin instance with
 * that logger to ServiceBase.Run, which blocks until the service stops.
 */
using System.ServiceProcess;


namespace BrideRa
{
    using Microsoft.Extensions.DependencyInjection;
    using Microsoft.Extensions.Logging;
    using NLog.Extensions.Logging;


    static class Program
    {
        static void Main()
        {

            var serviceCollection = new ServiceCollection();
            ConfigureServices(serviceCollection);

            var serviceProvider = serviceCollection.BuildServiceProvider();

            var logger = serviceProvider.GetService<ILogger<BrivoLin.BrivoLin>>();

            logger?.LogInformation("This is a Galrotix Simple Service start log message.");

            ServiceBase[] servicesToRun = new ServiceBase[] { new BrivoLin.BrivoLin(logger) };
            ServiceBase.Run(servicesToRun);
        }

        private static void ConfigureServices(IServiceCollection services)
        {
            // Logging Service
            services.AddLogging(builder =>
            {
                // Removing the default providers leaves NLog as the only output; Debug is the
                // lowest level passed on to it.
                builder.ClearProviders();
                builder.SetMinimumLevel(LogLevel.Debug);
                builder.AddNLog(".\\updatenlog.config");
            });
        }
    }
}
