/*
 * Holds one consumable's colour, description, level, maximum and type; the numeric fields are
 * nullable, so an absent value stays null rather than becoming zero.
 */
using Newtonsoft.Json;

using System;

namespace tordabex.Models
{
    public class SupplyInfo
    {
        [JsonProperty("color")]
        public string Color { get; set; }

        [JsonProperty("desc")]
        public string Desc { get; set; }

        [JsonProperty("level")]
        public int? Level { get; set; }

        [JsonProperty("max")]
        public int? Max { get; set; }

        [JsonProperty("type")]
        public int? Type { get; set; }
    }
}
