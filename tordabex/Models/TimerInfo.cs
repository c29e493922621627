/*
 * Per-timer bookkeeping: a threading Timer, its current interval, its last run time and a busy
 * flag.
 */
using System;
using System.Threading;

namespace tordabex.Models
{
    public class TimerInfo
    {
        public TimerInfo()
        {
            // Starting an hour back makes a lastTime check for any interval under 60 minutes
            // report the first run as due.
            LastExecuteTime = DateTime.UtcNow.AddHours(-1);
        }

        public string Name { get; set; }

        public Timer Timer { get; set; }

        public int? CurrentInterval { get; set; }

        public DateTime LastExecuteTime { get; set; }

        public bool IsBusy { get; set; }
    }
}
