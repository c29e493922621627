using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace tordabex.Models
{
    /// <summary>
    /// A printer found by the box, with its counters and its SNMP rules. The counters Total, Color
    /// and Mono are plain ints, so a counter that was not read shows as 0, not null. Properties
    /// without a JsonProperty attribute, such as Status, PrinterSiteUserId and PrinterRuleInfos,
    /// are serialized under their C# names.
    /// </summary>
    public class MonitoringPrinterInfo
    {
        /// <summary>
        /// 렌탈회사 ID
        /// </summary>
        [JsonProperty("rentalcompanyId")]
        public int RentalcompanyId { get; set; }

        /// <summary>
        /// 프린터 제조사1
        /// </summary>
        [JsonProperty("manufacturerName")]
        public string ManufacturerName { get; set; }

        /// <summary>
        /// 프린터 모델명
        /// </summary>
        [JsonProperty("modelName")]
        public string ModelName { get; set; }

        /// <summary>
        /// 프린터 시리얼 번호
        /// </summary>
        [JsonProperty("serialNo")]
        public string SerialNo { get; set; }

        /// <summary>
        /// 프린터 Ip Address
        /// </summary>
        [JsonProperty("ipAddress")]
        public string IpAddress { get; set; }

        /// <summary>
        /// GalroTix 시리얼
        /// </summary>
        [JsonProperty("deviceSerial")]
        public string DeviceSerial { get; set; }

        /// <summary>
        /// 프린터 제조사2
        /// </summary>
        [JsonProperty("vendor")]
        public string Vendor { get; set; }

        /// <summary>
        /// 프린터 면매수
        /// </summary>
        [JsonProperty("ptlId")]
        public int? PtlId { get; set; }

        /// <summary>
        /// 함수 변환된 값중 토탈
        /// </summary>
        [JsonProperty("total")]
        public int Total { get; set; }

        /// <summary>
        /// 함수 변환된 값중 칼라
        /// </summary>
        [JsonProperty("color")]
        public int Color { get; set; }

        /// <summary>
        /// 함수 변환된 값중 단색
        /// </summary>
        [JsonProperty("mono")]
        public int Mono { get; set; }

        /// <summary>
        /// (미사용됨)
        /// </summary>
        [JsonProperty("nat")]
        public string Nat { get; set; }

        /// <summary>
        /// 펌웨어 버전
        /// </summary>
        [JsonProperty("revision")]
        public string Revision { get; set; }

        /// <summary>
        /// IsLocal has an empty JSON name.
        /// </summary>
        [JsonProperty("")]
        public bool IsLocal { get; set; }

        /// <summary>
        /// (미사용됨)
        /// </summary>
        [JsonProperty("connectedType")]
        public int ConnectedType { get; set; }

        /// <summary>
        /// (미사용됨)
        /// </summary>
        [JsonProperty("eStat")]
        public int EStat { get; set; }

        /// <summary>
        /// (미사용됨)
        /// </summary>
        [JsonProperty("dStat")]
        public int DStat { get; set; }

        /// <summary>
        /// (미사용됨)
        /// </summary>
        [JsonProperty("pStat")]
        public int PStat { get; set; }


        /// <summary>
        /// (미사용됨)
        /// </summary>
        [JsonProperty("ciss")]
        public int Ciss { get; set; }

        /// <summary>
        /// (미사용됨)
        /// </summary>
        [JsonProperty("sensor")]
        public int Sensor { get; set; }

        /// <summary>
        /// usb 포트
        /// </summary>
        [JsonProperty("usbPath")]
        public string UsbPath { get; set; }

        /// <summary>
        /// (미사용됨)
        /// </summary>
        [JsonProperty("statusMsg")]
        public string SatusMsg { get; set; }

        /// <summary>
        /// 토너, 드럼 정보
        /// </summary>
        [JsonProperty("supplyInfos")]
        public SupplyInfo SupplyInfo { get; set; }

        /// <summary>
        /// 프린터의 전원 상태 On : 1, OFF : 0
        /// </summary>
        public int Status { get; set; }

        /// <summary>
        /// 프린터 사이트 아이디
        /// </summary>
        public string PrinterSiteUserId { get; set; }

        /// <summary>
        /// 프린터 사이트 패스워드
        /// </summary>
        public string PrinterSitePassword { get; set; }

        /// <summary>
        /// SSL 사용 여부
        /// </summary>
        [JsonProperty("isSSL")]
        public bool IsSsl { get; set; }

        /// <summary>
        /// 인증방식 사용 여부
        /// </summary>
        [JsonProperty("isAuth")]
        public bool IsAuth { get; set; }

        /// <summary>
        /// 인증방식 (None : 0, Basic : 1)
        /// </summary>
        [JsonProperty("authType")]
        public int AuthType { get; set; }

        /// <summary>
        /// SNMP 정보
        /// </summary>
        public List<PrinterRuleInfo> PrinterRuleInfos { get; set; }

        /// <summary>
        /// 발견 시간
        /// </summary>
        [JsonProperty("regDateTime")]
        public DateTime RegDateTime { get; set; }
    }

    public class MonitoringPrinterStatus
    {
        public const int Offline = 10;
        public const int ExceptionError = 11;
    }

    public class MpsSendingErrorData
    {
        [JsonProperty("deviceSerial")]
        public string DeviceSerial { get; set; }

        [JsonProperty("rentalCompanyId")]
        public int RentalCompanyId { get; set; }

        [JsonProperty("accountId")]
        public int AccountId { get; set; }

        [JsonProperty("exceptionMessage")]
        public string ExceptionMessage { get; set; }

        [JsonProperty("stackTrace")]
        public string StackTrace { get; set; }

        [JsonProperty("dumy")]
        public string Dumy { get; set; }
    }
}
