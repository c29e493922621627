/*
 * Runs the monitoring agent as a console loop. It builds an NLog-backed logger, then calls the
 * device client's Run, waits a fixed interval and repeats until SIGINT or SIGTERM arrives.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using tordabex;
using tordabex.Models;

namespace GalrotixMpsMonitoringAgentService
{
    using Microsoft.Extensions.DependencyInjection;
    using Microsoft.Extensions.Logging;
    using NLog.Extensions.Logging;


    static class Program
    {
        static async Task Main()
        {
            var serviceCollection = new ServiceCollection();
            ConfigureServices(serviceCollection);

            var serviceProvider = serviceCollection.BuildServiceProvider();
            var logger = serviceProvider.GetService<ILogger<DeviceClient>>();

            logger?.LogInformation("This is a Galrotix Monitoring Agent Service start log message.");

            // Ctrl+C and SIGTERM end the wait between two cycles.
            using var stop = new CancellationTokenSource();
            // Setting signal.Cancel stops the runtime's default termination, so the process lives
            // on until the loop checks the token.
            using var onInterrupt = PosixSignalRegistration.Create(PosixSignal.SIGINT, signal => { signal.Cancel = true; stop.Cancel(); });
            using var onTerminate = PosixSignalRegistration.Create(PosixSignal.SIGTERM, signal => { signal.Cancel = true; stop.Cancel(); });

            var deviceClient = new DeviceClient(logger);
            while (!stop.IsCancellationRequested)
            {
                await deviceClient.Run();
                // ContinueWith swallows the cancellation a signal causes in the delay, so the loop
                // ends through its while check instead of throwing. A Run already in progress is
                // not interrupted.
                await Task.Delay(TimeSpan.FromMinutes(IntervalConstants.CmdGet), stop.Token).ContinueWith(_ => { });
            }
        }

        private static void ConfigureServices(IServiceCollection services)
        {
            services.AddLogging(builder =>
            {
                builder.ClearProviders();
                builder.SetMinimumLevel(LogLevel.Debug);
                // The config path is built from the application base directory, so it does not
                // depend on the working directory.
                builder.AddNLog(Path.Combine(AppContext.BaseDirectory, "nlog.config"));
            });
        }
    }
}
