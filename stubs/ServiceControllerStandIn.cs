// Stand-in for the Windows service control manager's ServiceController, compiled into the updater
// (BrideRa) when it is not built on Windows: Mono's own throws NotImplementedException on
// Linux. It only keeps each service's status in this process; a service it has not seen yet is
// running.
using System;
using System.Collections.Generic;
using System.ServiceProcess;

namespace BrivoLin
{
    public class ServiceController : IDisposable
    {
        private static readonly Dictionary<string, ServiceControllerStatus> Statuses = new Dictionary<string, ServiceControllerStatus>();

        public string ServiceName { get; set; }

        public ServiceControllerStatus Status
        {
            get
            {
                lock (Statuses)
                {
                    return Statuses.TryGetValue(ServiceName, out var status) ? status : ServiceControllerStatus.Running;
                }
            }
        }

        public void Start()
        {
            SetStatus(ServiceControllerStatus.Running);
        }

        public void Stop()
        {
            SetStatus(ServiceControllerStatus.Stopped);
        }

        /// <summary>
        /// Start and Stop take effect at once, so there is nothing to wait for.
        /// </summary>
        public void WaitForStatus(ServiceControllerStatus desiredStatus)
        {
        }

        /// <summary>
        /// There is no service manager handle to release.
        /// </summary>
        public void Dispose()
        {
        }

        private void SetStatus(ServiceControllerStatus status)
        {
            lock (Statuses)
            {
                Statuses[ServiceName] = status;
            }
        }
    }
}
