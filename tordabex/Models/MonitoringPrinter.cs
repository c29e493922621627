using Newtonsoft.Json;
using System;


namespace tordabex.Models
{
    /// <summary>
    /// Printer state as reported to the server. All numbers are nullable, so counts that could not
    /// be read are sent as null rather than 0. The property names differ in casing
    /// ("RentalcompanyId", "AccountBranchId"), so they must match the server exactly.
    /// </summary>
    public class MonitoringPrinter
    {
        /// <summary>
        /// 미사용(0)
        /// </summary>
        [JsonProperty("accountId")]
        public int? AccountId { get; set; }

        /// <summary>
        /// 렌탈회사 Id
        /// </summary>
        [JsonProperty("RentalcompanyId")]
        public int? RentalcompanyId { get; set; }

        /// <summary>
        /// 배송지 Id
        /// </summary>
        [JsonProperty("AccountBranchId")]
        public int? AccountBranchId { get; set; }

        /// <summary>
        /// Nullable id of the printer model.
        /// </summary>
        [JsonProperty("printerModelId")]
        public int? PrinterModelId { get; set; }

        /// <summary>
        /// 모델명
        /// </summary>
        [JsonProperty("printerModelName")]
        public string PrinterModelName { get; set; }

        /// <summary>
        /// 프로토콜 아이디
        /// </summary>
        [JsonProperty("protocolId")]
        public int? ProtocolId { get; set; }

        /// <summary>
        /// Id of the box that monitors this printer.
        /// </summary>
        [JsonProperty("tnDeviceId")]
        public int? TnDeviceId { get; set; }

        /// <summary>
        /// 시리얼 번호
        /// </summary>
        [JsonProperty("printerSerialNo")]
        public string PrinterSerialNo { get; set; }

        /// <summary>
        /// 무상 여부(Y, N)
        /// </summary>
        [JsonProperty("unlimitedInkYn")]
        public string UnlimitedInkYn { get; set; }

        /// <summary>
        /// 구매매수 또는 한도(A4)
        /// </summary>
        [JsonProperty("basePagecount")]
        public int? BasePagecount { get; set; }

        /// <summary>
        /// 미사용(NULL)
        /// </summary>
        [JsonProperty("pagesetDate")]
        public DateTime? PagesetDate { get; set; }

        /// <summary>
        /// 총 사용매수(A4)
        /// </summary>
        [JsonProperty("usedPagecount")]
        public int? UsedPagecount { get; set; }

        /// <summary>
        /// 에러 문자열(ecode 전송, 프린터별 ecode)
        /// </summary>
        [JsonProperty("printerStateMessage")]
        public string PrinterStateMessage { get; set; }

        /// <summary>
        /// 프린터 상태코드
        /// </summary>
        [JsonProperty("printerStateCode")]
        public string PrinterStateCode { get; set; }

        /// <summary>
        /// 에러 타입(GLOBAL_ERROR, PLENTY_INK, NEEDINK, ERROR, PRINTERIC_ERROR, NOINK, NODRUM, EXCHANGE_DRUM_COUNT, TONER_HARDENING, INK_UNIT_ERROR)
        /// </summary>
        [JsonProperty("errorType")]
        public string ErrorType { get; set; }

        /// <summary>
        /// T (임대) / S (판매)
        /// </summary>
        [JsonProperty("rentalType")]
        public string RentalType { get; set; }

        /// <summary>
        /// 설치 위치
        /// </summary>
        [JsonProperty("installLocation")]
        public string InstallLocation { get; set; }

        /// <summary>
        /// 프린터 연결 상태 (ON: 전원 OFF, CONNECT: 연결됨, DISCONNECT: 연결끊킴, NETWORK_ERROR: 네트워크 에러 등)
        /// </summary>
        [JsonProperty("printerDetectedState")]
        public string PrinterDetectedState { get; set; }

        /// <summary>
        /// 미사용
        /// </summary>
        [JsonProperty("deviceStatus")]
        public int? DeviceStatus { get; set; }

        /// <summary>
        /// 9100, Printer_SiteUserID, Printer_PrinterSitePassword, Printer_LocalUsb (미사용됨)
        /// </summary>
        [JsonProperty("printerDesc")]
        public string PrinterDesc { get; set; }

        /// <summary>
        /// (미사용됨)
        /// </summary>
        [JsonProperty("black")]
        public int? Black { get; set; }

        /// <summary>
        /// (미사용됨)
        /// </summary>
        [JsonProperty("cyan")]
        public int? Cyan { get; set; }

        /// <summary>
        /// (미사용됨)
        /// </summary>
        [JsonProperty("magenta")]
        public int? Magenta { get; set; }

        /// <summary>
        /// (미사용됨)
        /// </summary>
        [JsonProperty("yellow")]
        public int? Yellow { get; set; }

        /// <summary>
        /// (미사용됨)
        /// </summary>
        [JsonProperty("blackDr")]
        public int? BlackDr { get; set; }

        /// <summary>
        /// (미사용됨)
        /// </summary>
        [JsonProperty("cyanDr")]
        public int? CyanDr { get; set; }

        /// <summary>
        /// (미사용됨)
        /// </summary>
        [JsonProperty("magentaDr")]
        public int? MagentaDr { get; set; }

        /// <summary>
        /// (미사용됨)
        /// </summary>
        [JsonProperty("yellowDr")]
        public int? YellowDr { get; set; }

        /// <summary>
        /// 전체 카운트
        /// </summary>
        [JsonProperty("totalPagecount")]
        public int? TotalPagecount { get; set; }

        /// <summary>
        /// 전체 컬러 카운트
        /// </summary>
        [JsonProperty("totalColorPagecount")]
        public int? TotalColorPagecount { get; set; }

        /// <summary>
        /// 전체 흑백 카운트
        /// </summary>
        [JsonProperty("totalMonoPagecount")]
        public int? TotalMonoPagecount { get; set; }

        /// <summary>
        /// 흑백 A4 총페이지 카운트
        /// </summary>
        [JsonProperty("totalMonoPagecountA4")]
        public int? TotalMonoPagecountA4 { get; set; }

        /// <summary>
        /// 컬러 A4 총페이지 카운트
        /// </summary>
        [JsonProperty("totalColorPagecountA4")]
        public int? TotalColorPagecountA4 { get; set; }

        /// <summary>
        /// 흑백 A3 총페이지 카운트
        /// </summary>
        [JsonProperty("totalMonoPagecountA3")]
        public int? TotalMonoPagecountA3 { get; set; }

        /// <summary>
        /// 컬러 A3 총페이지 카운트
        /// </summary>
        [JsonProperty("totalColorPagecountA3")]
        public int? TotalColorPagecountA3 { get; set; }

        /// <summary>
        /// A3 카운트 포함 여부(Y, N)
        /// </summary>
        [JsonProperty("a3MonitoringYn")]
        public string A3MonitoringYn { get; set; }

        /// <summary>
        /// MPS_Monitoring 이벤트 시간
        /// </summary>
        [JsonProperty("uptStateDatetime")]
        public DateTime? UptStateDatetime { get; set; }

        /// <summary>
        /// 프린터 펌웨어 버전
        /// </summary>
        [JsonProperty("firmwareVersion")]
        public string FirmwareVersion { get; set; }

        /// <summary>
        /// 프린터 펌웨어 버전(날짜)
        /// </summary>
        [JsonProperty("firmwareVersionDate")]
        public string FirmwareVersionDate { get; set; }

        /// <summary>
        /// 라벨지 지원 유무(A도 T 구분 현재는 모르는것 같음)
        /// </summary>
        [JsonProperty("inkSensorYn")]
        public string InkSensorYn { get; set; }

        /// <summary>
        /// (미사용됨)
        /// </summary>
        [JsonProperty("autoLangTrans")]
        public string AutoLangTrans { get; set; }

        /// <summary>
        /// 프린터 IP Address
        /// </summary>
        [JsonProperty("ip")]
        public string Ip { get; set; }

        /// <summary>
        /// (미사용됨)
        /// </summary>
        [JsonProperty("printerFunction")]
        public string PrinterFunction { get; set; }

        /// <summary>
        /// (미사용됨)
        /// </summary>
        [JsonProperty("paperType")]
        public string PaperType { get; set; }

        /// <summary>
        /// (미사용됨)
        /// </summary>
        [JsonProperty("printerStatus")]
        public int? PrinterStatus { get; set; }

        /// <summary>
        /// (미사용됨)
        /// </summary>
        [JsonProperty("purchasedAmount")]
        public int? PurchasedAmount { get; set; }

        /// <summary>
        /// 주체?
        /// </summary>
        [JsonProperty("deleteYn")]
        public string DeleteYn { get; set; }

        /// <summary>
        /// (미사용됨)
        /// </summary>
        [JsonProperty("removeYn")]
        public string RemoveYn { get; set; }

        /// <summary>
        /// (미사용됨)
        /// </summary>
        [JsonProperty("removeDate")]
        public DateTime? RemoveDate { get; set; }

        /// <summary>
        /// (미사용됨)
        /// </summary>
        [JsonProperty("workitemId")]
        public int? WorkitemId { get; set; }

        /// <summary>
        /// 드럼이 존재시 1(전체타입), 미사용(단순카운터 타입)
        /// </summary>
        [JsonProperty("hasDrumData")]
        public string HasDrumData { get; set; }

        /// <summary>
        /// 토너가 존재시 1(전체타입), 미사용(단순카운터 타입)
        /// </summary>
        [JsonProperty("hasInkData")]
        public string HasInkData { get; set; }

        /// <summary>
        /// (미사용됨)
        /// </summary>
        [JsonProperty("memo")]
        public string Memo { get; set; }

        /// <summary>
        /// Printer_MonitoringDataType 0 : 전체 타입, 1 : 단순 카운트 타입
        /// </summary>
        [JsonProperty("printerDataType")]
        public string PrinterDataType { get; set; }

        /// <summary>
        /// (미사용됨)
        /// </summary>
        [JsonProperty("printerInkType")]
        public string PrinterInkType { get; set; }

        /// <summary>
        /// (미사용됨)
        /// </summary>
        [JsonProperty("installDate")]
        public DateTime? InstallDate { get; set; }

        /// <summary>
        /// (미사용됨)
        /// </summary>
        [JsonProperty("installWorkerId")]
        public int? InstallWorkerId { get; set; }

        /// <summary>
        /// 미사용(0)
        /// </summary>
        [JsonProperty("refillHistory")]
        public int? RefillHistory { get; set; }

        /// <summary>
        /// (미사용됨)
        /// </summary>
        [JsonProperty("lastErrorDatetime")]
        public DateTime? LastErrorDatetime { get; set; }

        /// <summary>
        /// (미사용됨)
        /// </summary>
        [JsonProperty("regDatetime")]
        public DateTime? RegDatetime { get; set; }

        /// <summary>
        /// (미사용됨)
        /// </summary>
        [JsonProperty("uptDatetime")]
        public DateTime? UptDatetime { get; set; }

        /// <summary>
        /// 이벤트 발생 주체 OX, RE : 렌탈사, CU : 고객사, AG : 에이전시 대리점
        /// </summary>
        [JsonProperty("register")]
        public string Register { get; set; }

        /// <summary>
        /// A4 기준 Pagecount
        /// </summary>
        [JsonProperty("baseA3Pagecount")]
        public int? BaseA3Pagecount { get; set; }

        /// <summary>
        /// (미사용됨)
        /// </summary>
        [JsonProperty("predictablePagecount")]
        public int? PredictablePagecount { get; set; }

        /// <summary>
        /// (미사용됨)
        /// </summary>
        [JsonProperty("wsd")]
        public string Wsd { get; set; }

        /// <summary>
        /// (미사용됨)
        /// </summary>
        [JsonProperty("p9100")]
        public string P9100 { get; set; }

        /// <summary>
        /// (미사용됨)
        /// </summary>
        [JsonProperty("engineCount")]
        public Double? EngineCount { get; set; }

        /// <summary>
        /// (미사용됨)
        /// </summary>
        [JsonProperty("a3DoubleCountYn")]
        public string A3DoubleCountYn { get; set; }

        /// <summary>
        /// (미사용됨)
        /// </summary>
        [JsonProperty("languageCode")]
        public string LanguageCode { get; set; }

        /// <summary>
        /// 구형 / 신형 모델 타입 (OLD / NEW)
        /// </summary>
        [JsonProperty("printerModelType")]
        public string PrinterModelType { get; set; }

        /// <summary>
        /// 모델 칼라여부 IB_Printermodel ModelColorCode 참조(blank,0 : 모류팩스, 1 : 컬러복합기, 2 : 컬러복합기 저가형, 3 : 컬러프린터)
        /// </summary>
        [JsonProperty("modelColor")]
        public string ModelColor { get; set; }
    }
}
