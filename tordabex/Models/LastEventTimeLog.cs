/*
 * Records when monitoring, device settings and device commands last ran; DateTime.MinValue marks a
 * time never set.
 */
using System;

namespace tordabex.Models
{
    public class LastEventTimeLog
    {
        public DateTime LastMonitoringTime { get; set; } = DateTime.MinValue;
        public DateTime LastDeviceSettingTime { get; set; } = DateTime.MinValue;
        public DateTime LastDeviceCommandTime { get; set; } = DateTime.MinValue;
    }
}
