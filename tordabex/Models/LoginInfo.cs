using Newtonsoft.Json;
using System;

namespace tordabex.Models
{
    /// <summary>
    /// Login data for an installer, which also carries the box's identity and version details. The
    /// password is held as plain text and serialized under "password".
    /// </summary>
    public class LoginInfo
    {
        /// <summary>
        /// 렌탈회사 ID
        /// </summary>
        [JsonProperty("rentalCompanyId")]
        public int RentalCompanyId { get; set; }

        /// <summary>
        /// Non-nullable, so a missing value deserializes as 0.
        /// </summary>
        [JsonProperty("accountId")]
        public int AccountId { get; set; }

        /// <summary>
        /// 설치부서 ID (배송지 ID)
        /// </summary>
        [JsonProperty("installDept")]
        public string InstallDept { get; set; }

        /// <summary>
        /// 설치기사 ID (아이디)
        /// </summary>
        [JsonProperty("loginId")]
        public string LoginId { get; set; }

        /// <summary>
        /// 설치기사 비밀번호
        /// </summary>
        [JsonProperty("password")]
        public string Password { get; set; }

        /// <summary>
        /// GalroTix mac address
        /// </summary>
        [JsonProperty("mac")]
        public string Mac { get; set; }

        /// <summary>
        /// MPS_Monitoring 버전
        /// </summary>
        [JsonProperty("osVersion")]
        public string OsVersion { get; set; }

        /// <summary>
        /// 도커 버전
        /// </summary>
        [JsonProperty("pgVersion")]
        public string PgVersion { get; set; }

        /// <summary>
        /// 렌탈회사 이름
        /// </summary>
        [JsonProperty("rentalCompanyName")]
        public string RentalCompanyName { get; set; }

        /// <summary>
        /// GalroTix 시리얼
        /// </summary>
        [JsonProperty("deviceSerial")]
        public string DeviceSerial { get; set; }

        /// <summary>
        /// GalroTix IP Address
        /// </summary>
        [JsonProperty("ip")]
        public string Ip { get; set; }

        /// <summary>
        /// 수동 I/F 여부(Y, N)
        /// </summary>
        [JsonProperty("manualYn")]
        public string ManualYn { get; set; }

        /// <summary>
        /// iBlock 사용 여부(true, false)
        /// </summary>
        [JsonProperty("isUseIBlock")]
        public bool IsUseIBlock { get; set; }

        /// <summary>
        /// Must be kept separate from IsUseIBlock above, because one flag is per box and the other
        /// is per company.
        /// </summary>
        [JsonProperty("isUseIBlockRentalCompany")]
        public bool IsUseIBlockRentalCompany { get; set; }      //렌탈회사 iBlock 사용 여부

        /// <summary>
        /// 로그인 날짜
        /// </summary>
        [JsonProperty("lastLoginTime")]
        public DateTime LastLoginTime { get; set; }

        /// <summary>
        /// 장치 정보
        /// </summary>
        [JsonProperty("deviceType")]
        public string DeviceType { get; set; }
    }
}
