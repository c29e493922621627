/*
 * Maps one JSON interval entry: an identifier, a numeric code, a name and its interval value.
 */
using Newtonsoft.Json;

namespace tordabex.Models
{
    public class MonitoringInterval
    {
        [JsonProperty("iid")] public int Iid { get; set; }
        [JsonProperty("code")] public int Code { get; set; }
        [JsonProperty("name")] public string Name { get; set; }
        [JsonProperty("interval")] public int Interval { get; set; }
    }
}
