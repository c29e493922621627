using Newtonsoft.Json;
using System;

namespace tordabex.Models
{
    /// <summary>
    /// Registration record of the box as held by the server. Most ids are nullable, so a field the
    /// server omits stays null instead of becoming 0. accountBranchId is kept apart from accountId
    /// because, from version 21 on, they can differ.
    /// </summary>
    public class IoTDeviceInfo
    {
        /// <summary>
        /// TnDeviceId
        /// </summary>
        [JsonProperty("tnDeviceId")]
        public int? TnDeviceId { get; set; }

        /// <summary>
        /// IoT Device ID (IoT Central)
        /// </summary>
        [JsonProperty("deviceId")]
        public string DeviceId { get; set; }

        /// <summary>
        /// IoT Central Account key
        /// </summary>
        [JsonProperty("accountKey")]
        public string AccountKey { get; set; }

        /// <summary>
        /// 렌탈회사 ID
        /// </summary>
        [JsonProperty("rentalcompanyId")]
        public int? RentalcompanyId { get; set; }

        /// <summary>
        /// 렌탈회사 / 영업처 / 기사 / 배송지 ID
        /// </summary>
        [JsonProperty("accountId")]
        public int? AccountId { get; set; }

        /// <summary>
        /// 버전21 이후 배송지 ID, accountId != accountBranchId
        /// </summary>
        [JsonProperty("accountBranchId")]
        public int? AccountBranchId { get; set; }

        /// <summary>
        /// GalroTix 시리얼
        /// </summary>
        [JsonProperty("serialNo")]
        public string SerialNo { get; set; }

        /// <summary>
        /// GalroTix Mac Address
        /// </summary>
        [JsonProperty("macAddress")]
        public string MacAddress { get; set; }

        /// <summary>
        /// 펌웨어 버전
        /// </summary>
        [JsonProperty("firmwareVersion")]
        public string FirmwareVersion { get; set; }

        /// <summary>
        /// GalroTix 비밀번호 (Admin / Installer)
        /// </summary>
        [JsonProperty("tnDevicePassword")]
        public string TnDevicePassword { get; set; }

        /// <summary>
        /// 고객 판매/ 고객사 설치 날짜
        /// </summary>
        [JsonProperty("saleDate")]
        public string SaleDate { get; set; }

        /// <summary>
        /// 프로비저닝 여부 (미사용됨)
        /// </summary>
        [JsonProperty("provisioned")]
        public bool? Provisioned { get; set; }

        /// <summary>
        /// 사용 여부 (미사용됨)
        /// </summary>
        [JsonProperty("useYn")]
        public string UseYn { get; set; }

        /// <summary>
        /// 상태 (미사용됨)
        /// </summary>
        [JsonProperty("status")]
        public string Status { get; set; }

        /// <summary>
        /// Mps Monitoring 펌웨어 Version
        /// </summary>
        [JsonProperty("osVersion")]
        public string OsVersion { get; set; }

        /// <summary>
        /// 도커 Version
        /// </summary>
        [JsonProperty("pgVersion")]
        public string PgVersion { get; set; }

        /// <summary>
        /// Tn Box 설치 위치
        /// </summary>
        [JsonProperty("installLocation")]
        public string InstallLocation { get; set; }

        /// <summary>
        /// 상태 갱신 시간 (미사용됨)
        /// </summary>
        [JsonProperty("uptStateDatetime")]
        public DateTime? UptStateDatetime { get; set; }

        /// <summary>
        /// 디바이스 고정 (미사용됨)
        /// </summary>
        [JsonProperty("ipAddress")]
        public string Ip { get; set; }

        /// <summary>
        /// 원격 접속 IP
        /// </summary>
        [JsonProperty("remoteIp")]
        public string RemoteIp { get; set; }

        /// <summary>
        /// 비고
        /// </summary>
        [JsonProperty("memo")]
        public string Memo { get; set; }

        /// <summary>
        /// 설치 날짜
        /// </summary>
        [JsonProperty("installDateTime")]
        public DateTime? InstallDateTime { get; set; }

        /// <summary>
        /// 설치 기사 ID
        /// </summary>
        [JsonProperty("installWorkerId")]
        public int? InstallWorkerId { get; set; }

        /// <summary>
        /// 디바이스 타입
        /// </summary>
        [JsonProperty("deviceType")]
        public string DeviceType { get; set; }

        /// <summary>
        /// 삭제 여부 0 : 정상, 1 : 삭제
        /// </summary>
        [JsonProperty("deleteYn")]
        public string DeleteYn { get; set; }

        /// <summary>
        /// 등록 주체 (OX, RE : 렌탈사, CU : 고객사, AG : 에이전시 대리점)
        /// </summary>
        [JsonProperty("register")]
        public string Register { get; set; }

        /// <summary>
        /// 갱신자 (버전21 이후부터 사용)
        /// </summary>
        [JsonProperty("Updater")]
        public string Updater { get; set; }

        /// <summary>
        /// 장비 세대 (1 : 기존TnBox,  2 : 신제품 RK3328, 3 : 신제품 IMX6ULL, 4 : QRcode GalroTix, 5 : QRcode GalroTix  Wifi 장착제품)
        /// </summary>
        [JsonProperty("genVersion")]
        public int? GenVersion { get; set; }

        /// <summary>
        /// 등록날짜
        /// </summary>
        [JsonProperty("regDateTime")]
        public DateTime? RegDateTime { get; set; }

        /// <summary>
        /// 갱신날짜
        /// </summary>
        [JsonProperty("uptDateTime")]
        public DateTime? UptDateTime { get; set; }
    }
}
