/*
 * Describes an app package version, bound to JSON keys through JsonProperty;
 * MpsConfigurationManager stores it in versions.json and installerversion.json and falls back to
 * built-in defaults when those files cannot be read.
 */
using System;
using Newtonsoft.Json;

namespace BrideRa.Models
{
    public class UpdateVersionInfo
    {
        [JsonProperty("tnDeviceId")]
        public int? TnDeviceId { get; set; }
        [JsonProperty("deviceSerial")]
        public string DeviceSerial { get; set; }
        [JsonProperty("downloadUrl")]
        public string DownloadUrl { get; set; }
        [JsonProperty("deviceType")]
        public string DeviceType { get; set; }
        [JsonProperty("version")]
        public string Version { get; set; }
        [JsonProperty("appType")]
        public string AppType { get; set; }
        /// <summary>
        /// The JSON key is "start" although the property is IsStart; a missing key leaves it false.
        /// </summary>
        [JsonProperty("start")]
        public bool IsStart { get; set; }
        [JsonProperty("fileType")]
        public string FileType { get; set; }
        [JsonProperty("appName")]
        public string AppName { get; set; }
        [JsonProperty("serviceName")]
        public string ServiceName { get; set; }

        /// <summary>
        /// Prints every property except DeviceSerial.
        /// </summary>
        public override string ToString()
        {
            return $"tnDeviceId: {TnDeviceId}, DownloadUrl: {DownloadUrl}, DeviceType: {DeviceType}, Version: {Version}, AppType: {AppType}, IsStart: {IsStart}, FileType: {FileType}, AppName: {AppName}, ServiceName: {ServiceName}";
        }
    }
}
