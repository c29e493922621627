/*
 * Carries device and client identifiers as a JSON object, with Newtonsoft property names setting
 * the keys.
 */
using Newtonsoft.Json;

namespace tordabex.Models
{
    public class DeviceClientRequest
    {
        [JsonProperty("deviceId")]
        public string DeviceId { get; set; }

        [JsonProperty("clientId")]
        public string ClientId { get; set; }

        /// <summary>
        /// The JSON key is serialNo, not deviceSerial.
        /// </summary>
        [JsonProperty("serialNo")]
        public string DeviceSerial { get; set; }

        /// <summary>
        /// Nullable, so the device id can be left unset.
        /// </summary>
        [JsonProperty("tnDeviceId")]
        public int? TnDeviceId { get; set; }
    }
}
