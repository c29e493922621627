/*
 * Holds printer-lookup rule data read from JSON: a vendor name, model-name and serial OID lists,
 * and an optional SNMP version.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace tordabex.Models
{
    public class FindPrinterRuleResponse
    {
        public string VendorName;

        [JsonProperty("nameOid")]
        public List<string> ModelNameOid;
        
        [JsonProperty("serialOid")]
        public List<string> SerialOid;
        
        /// <summary>
        /// Has no JsonProperty, so Newtonsoft matches it by member name.
        /// </summary>
        public int? SnmpVersion;
    }
}
