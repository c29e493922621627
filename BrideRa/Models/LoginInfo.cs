/*
 * Carries login details for an account and device as JSON, each property bound to a fixed key by
 * JsonProperty. Value-type members are not nullable, so a missing key leaves them at 0, false or
 * DateTime.MinValue, and a JSON null in one of them fails deserialization.
 */
using System;
using Newtonsoft.Json;

namespace BrideRa.Models
{
    public class LoginInfo
    {
        [JsonProperty("rentalCompanyId")]
        public int RentalCompanyId { get; set; }
        [JsonProperty("accountId")]
        public int AccountId { get; set; }
        [JsonProperty("installDept")]
        public string InstallDept { get; set; }
        [JsonProperty("loginId")]
        public string LoginId { get; set; }
        [JsonProperty("password")]
        public string Password { get; set; }
        [JsonProperty("mac")]
        public string Mac { get; set; }
        [JsonProperty("osVersion")]
        public string OsVersion { get; set; }
        [JsonProperty("pgVersion")]
        public string PgVersion { get; set; }
        [JsonProperty("rentalCompanyName")]
        public string RentalCompanyName { get; set; }

        [JsonProperty("deviceSerial")]
        public string DeviceSerial { get; set; }
        [JsonProperty("ip")]
        public string Ip { get; set; }

        /// <summary>
        /// 재생성 여부
        /// </summary>
        [JsonProperty("manualYn")]
        public string ManualYn { get; set; }

        /// <summary>
        /// i-Block 사용자 여부
        /// </summary>
        [JsonProperty("isUseIBlock")]
        public bool IsUseIBlock { get; set; }

        /// <summary>
        /// 해당 사용자가 속한 지사가 i-Block 지사 여부
        /// </summary>
        [JsonProperty("isUseIBlockRentalCompany")]
        public bool IsUseIBlockRentalCompany { get; set; }
        /// <summary>
        /// The value must be a date Json.NET can parse; unparseable text fails the whole object.
        /// </summary>
        [JsonProperty("lastLoginTime")]
        public DateTime LastLoginTime { get; set; }
        [JsonProperty("deviceType")]
        public string DeviceType { get; set; }
    }
}
