using Newtonsoft.Json;
using System.Collections.Generic;

namespace tordabex.Models
{
    /// <summary>
    /// Printer record sent together with its SNMP rules. Status here is a string holding "0" or
    /// "1", while MonitoringPrinterInfo.Status is an int. The serial number is read from "serial",
    /// not "serialNo".
    /// </summary>
    public class MonitoringPrinterWithRules
    {
        /// <summary>
        /// 렌탈회사 ID
        /// </summary>
        [JsonProperty("rentalCompanyId")]
        public int RentalCompanyId;

        /// <summary>
        /// 프린터 제조사
        /// </summary>
        [JsonProperty("manufacturerName")]
        public string ManufacturerName;

        /// <summary>
        /// 프린터 모델명
        /// </summary>
        [JsonProperty("modelName")]
        public string ModelName;

        /// <summary>
        /// 시리얼 번호
        /// </summary>
        [JsonProperty("serial")]
        public string SerialNo;

        /// <summary>
        /// IP Address
        /// </summary>
        [JsonProperty("ipAddress")]
        public string IpAddress;

        /// <summary>
        /// GalroTix 시리얼
        /// </summary>
        [JsonProperty("deviceSerial")]
        public string DeviceSerial;

        /// <summary>
        /// 프린터 상태 (Off : 0, On : 1)
        /// </summary>
        [JsonProperty("status")]
        public string Status;

        /// <summary>
        /// 프린터 SNMP 룰 정보
        /// </summary>
        [JsonProperty("ruleInfos")]
        public List<PrinterRuleInfo> RuleInfos;
    }
}
