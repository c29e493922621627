/*
 * Holds the JSON shapes for the monitoring API: a request that identifies this device, a reply
 * envelope with header status fields and a loosely typed body, and monitoring settings. Each of
 * the settings' three checks finds its interval by code, falls back to a default when the list or
 * the entry is absent, and reports whether lastTime is older than that many minutes before now.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace tordabex.Models
{
    public class MonitoringSettings
    {
        [JsonProperty("intervalList")]
        public List<MonitoringInterval> Intervals { get; set; }

        public bool IsGetSettingsIntervalExceeded(DateTime lastTime)
        {
            // Example: with an interval of 5 and UtcNow at 12:00, the cutoff is 11:55, so a
            // lastTime of 11:54 returns true and exactly 11:55 returns false, since the comparison
            // is strict.
            var getSettingsMin = this.Intervals?.FirstOrDefault(i => i.Code == IntervalConstants.SettingTimer)?.Interval ?? IntervalConstants.DefaultIntervalGetSettings;
            var settingsTime = DateTime.UtcNow - TimeSpan.FromMinutes(getSettingsMin);

            // DateTime comparison ignores Kind, so lastTime must already be UTC or the result
            // shifts by the local offset.
            return lastTime < settingsTime;
        }

        public bool IsGetCommandIntervalExceeded(DateTime lastTime)
        {
            // Matches the literal code 1; if several entries share a code, FirstOrDefault takes
            // the first.
            var getCommandMin = this.Intervals?.FirstOrDefault(i => i.Code == 1)?.Interval ?? IntervalConstants.DefaultIntervalCmdGet;
            var commandTime = DateTime.UtcNow - TimeSpan.FromMinutes(getCommandMin);

            return lastTime < commandTime;
        }

        public bool IsCollectMonitoringDataIntervalExceeded(DateTime lastTime)
        {
            var monitoringCollectionMin = this.Intervals?.FirstOrDefault(i => i.Code == IntervalConstants.MonitoringTimer)?.Interval ?? IntervalConstants.DefaultIntervalMonitoring;
            var monitoringTime = DateTime.UtcNow - TimeSpan.FromMinutes(monitoringCollectionMin);

            return lastTime < monitoringTime;
        }
    }

    public class DeviceSettings
    {
        public MonitoringSettings MonitoringSettings { get; set; }
    }


    public class MonitoringSettingsRequest
    {
        [JsonProperty("rentalcompanyId")]
        public int? RentalCompanyId { get; set; }

        [JsonProperty("deviceId")]
        public string DeviceId { get; set; }

        [JsonProperty("macAddress")]
        public string MacAddress { get; set; }

        [JsonProperty("deviceSerial")]
        public string DeviceSerial { get; set; }

        [JsonProperty("deviceType")]
        public string DeviceType { get; set; }
    }

    public class Header
    {
        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("statusCode")]
        public string StatusCode { get; set; }

        [JsonProperty("statusMessage")]
        public string StatusMessage { get; set; }
    }

    public class Body
    {
        /// <summary>
        /// Typed as object, so Json.NET fills it with a JToken or a primitive that callers must
        /// convert themselves.
        /// </summary>
        [JsonProperty("content")]
        public object Content { get; set; }
    }

    public class MpsApiResponse
    {
        public Header Header;
        public Body Body;
    }
}
