/*
 * Hosts the update check as a Windows service: OnStart runs one check on the thread pool and
 * starts a timer that repeats it every CheckPeriod, and OnStop halts the timer. Each check goes
 * through the single UpdateManager created in the constructor.
 */
using Microsoft.Extensions.Logging;
using System;
using System.ServiceProcess;
using System.Threading.Tasks;
using System.Timers;

namespace BrivoLin
{
    /// <summary>
    /// The update service: checks for an update once when it starts and then on a fixed period.
    /// </summary>
    public class BrivoLin : ServiceBase
    {
        private static readonly TimeSpan CheckPeriod = TimeSpan.FromMinutes(10);

        private readonly ILogger _logger;
        private readonly UpdateManager _updateManager;
        private readonly Timer _timer = new Timer(CheckPeriod.TotalMilliseconds);

        public BrivoLin(ILogger logger)
        {
            ServiceName = "GalrotixMpsUpdateService";
            _logger = logger;
            _updateManager = new UpdateManager(logger);
            _timer.Elapsed += async (sender, e) => await _updateManager.OnScheduledTimedEvent();
        }

        protected override void OnStart(string[] args)
        {
            _logger?.LogInformation("Update service started, checking every " + CheckPeriod);
            // This runs on the thread pool so OnStart returns without waiting for the check, and
            // the timer's first tick comes only one full period after start.
            Task.Run(() => _updateManager.OnScheduledTimedEvent());
            _timer.Start();
        }

        protected override void OnStop()
        {
            _timer.Stop();
            _logger?.LogInformation("Update service stopped");
        }
    }
}
