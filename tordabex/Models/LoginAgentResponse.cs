using Newtonsoft.Json;

namespace tordabex.Models
{
    /// <summary>
    /// Server reply after an installer logs in.
    /// </summary>
    public class LoginAgentResponse
    {
        /// <summary>
        /// GalroTix 시리얼 (TN-A6비,7B091134)
        /// </summary>
        [JsonProperty("deviceSerial")]
        public string DeviceSerial { get; set; }

        /// <summary>
        /// 렌탈회사 이름
        /// </summary>
        [JsonProperty("rentalCompanyName")]
        public string RentalCompanyName { get; set; }

        /// <summary>
        /// 렌탈회사 ID
        /// </summary>
        [JsonProperty("rentalCompanyId")]
        public int RentalCompanyId { get; set; }

        /// <summary>
        /// Non-nullable, so a missing accountId reads as 0.
        /// </summary>
        [JsonProperty("accountId")]
        public int AccountId { get; set; }

        /// <summary>
        /// Whether the rental company uses iBlock, as opposed to LoginInfo.IsUseIBlock for this
        /// box.
        /// </summary>
        [JsonProperty("useIBlockRentalCompany")]
        public bool IsUseIBlockRentalCompany { get; set; }      //렌탈회사 iBlock 사용 여부
    }
}
