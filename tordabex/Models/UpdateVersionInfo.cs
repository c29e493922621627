/*
 * Describes one available update, giving its download location, version, type and target app or
 * service, and can render all eleven fields as one line of text.
 */
using Newtonsoft.Json;

using System;

namespace tordabex.Models
{
    public class UpdateVersionInfo
    {
        /// <summary>
        /// The key starts with a capital R, unlike the camelCase keys around it; Json.NET reads it
        /// case-insensitively but writes it exactly as spelled.
        /// </summary>
        [JsonProperty("RentalcompanyId")]
        public int RentalcompanyId { get; set; }

        [JsonProperty("accountId")]
        public int? AccountId { get; set; }

        [JsonProperty("downloadUrl")]
        public string DownloadUrl { get; set; }

        [JsonProperty("deviceType")]
        public string DeviceType { get; set; }

        [JsonProperty("version")]
        public string Version { get; set; }

        [JsonProperty("appType")]
        public string AppType { get; set; }

        /// <summary>
        /// The C# name IsStart maps to the JSON key start.
        /// </summary>
        [JsonProperty("start")]
        public bool IsStart { get; set; }

        [JsonProperty("fileType")]
        public string FileType { get; set; }

        [JsonProperty("appName")]
        public string AppName { get; set; }

        [JsonProperty("serviceName")]
        public string ServiceName { get; set; }

        [JsonProperty("deviceSerial")]
        public string DeviceSerial { get; set; }

        public override string ToString()
        {
            // Null strings and a null AccountId appear as empty text after their labels; no field
            // is masked, so DownloadUrl prints as-is.
            return $"RentalcompanyId: {RentalcompanyId}, AccountId: {AccountId}, DownloadUrl: {DownloadUrl}, DeviceType: {DeviceType}, Version: {Version}, AppType: {AppType}, IsStart: {IsStart}, FileType: {FileType}, AppName: {AppName}, ServiceName: {ServiceName}, DeviceSerial: {DeviceSerial}";
        }
    }
}
