/*
 * Holds one device's record as JSON, with each property bound to a fixed key by JsonProperty;
 * MpsConfigurationManager writes it to and reads it from deviceInfo.json. Nullable members come
 * back null when their key is missing or null.
 */
using System;
using Newtonsoft.Json;

namespace BrideRa.Models
{
    public class IoTDeviceInfo
    {
        [JsonProperty("tnDeviceId")]
        public int? TnDeviceId { get; set; }
        [JsonProperty("deviceId")]
        public string DeviceId { get; set; }
        [JsonProperty("accountKey")]
        public string AccountKey { get; set; }
        /// <summary>
        /// Not nullable: a missing key leaves it 0, and a JSON null here makes deserialization of
        /// the whole object fail.
        /// </summary>
        [JsonProperty("rentalCompanyId")]
        public int RentalCompanyId { get; set; }
        [JsonProperty("accountId")]
        public int? AccountId { get; set; }
        [JsonProperty("accountBranchId")]
        public int? AccountBranchId { get; set; }
        [JsonProperty("serialNo")]
        public string SerialNo { get; set; }
        [JsonProperty("macAddress")]
        public string MacAddress { get; set; }
        [JsonProperty("firmwareVersion")]
        public string FirmwareVersion { get; set; }
        [JsonProperty("tnDevicePassword")]
        public string TnDevicePassword { get; set; }
        /// <summary>
        /// Kept as text rather than DateTime, so whatever string the JSON holds is stored without
        /// parsing, unlike the DateTime? members, which must hold a date Json.NET can parse.
        /// </summary>
        [JsonProperty("saleDate")]
        public string SaleDate { get; set; }
        [JsonProperty("provisioned")] 
        public bool? Provisioned { get; set; }
        [JsonProperty("useYn")]
        public string UseYn { get; set; }
        [JsonProperty("status")]
        public string Status { get; set; }
        [JsonProperty("osVersion")]
        public string OsVersion { get; set; }
        [JsonProperty("pgVersion")]
        public string PgVersion { get; set; }
        [JsonProperty("installLocation")]
        public string InstallLocation { get; set; }
        [JsonProperty("uptStateDatetime")]
        public DateTime? UptStateDatetime { get; set; }
        [JsonProperty("ip")]
        public string Ip { get; set; }
        [JsonProperty("remoteIp")]
        public string RemoteIp { get; set; }
        [JsonProperty("memo")]
        public string Memo { get; set; }
        [JsonProperty("installDateTime")]
        public DateTime? InstallDateTime { get; set; }
        [JsonProperty("installWorkerId")]
        public int? InstallWorkerId { get; set; }
        [JsonProperty("deviceType")]
        public string DeviceType { get; set; }
        [JsonProperty("deleteYn")]
        public string DeleteYn { get; set; }
        [JsonProperty("register")]
        public string Register { get; set; }
        /// <summary>
        /// Its key starts with a capital letter, unlike the others; it is written exactly as
        /// "Updater", while reading matches the key regardless of case.
        /// </summary>
        [JsonProperty("Updater")]
        public string Updater { get; set; }
        [JsonProperty("genVersion")]
        public int? GenVersion { get; set; }
        [JsonProperty("regDateTime")]
        public DateTime? RegDateTime { get; set; }
        [JsonProperty("uptDateTime")]
        public DateTime? UptDateTime { get; set; }
    }
}
