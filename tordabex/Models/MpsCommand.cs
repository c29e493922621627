/*
 * Carries one command exchanged with the server, along with integer codes for its result, its
 * processing status and the command kinds. Properties without a JsonProperty attribute use their
 * C# names as JSON keys.
 */
using Newtonsoft.Json;
using System;

namespace tordabex.Models
{
    public class MpsCommand
    {
        /// <summary>
        /// Result is int?, so besides these two codes it is null when the JSON omits it or sends
        /// null.
        /// </summary>
        public const int RESULT_FAIL = 0;
        public const int RESULT_OK = 1;

        /// <summary>
        /// Status is a plain int, so values outside 1 to 4 deserialize without error.
        /// </summary>
        public const int STATUS_REQ = 1;
        public const int STATUS_PROC = 2;
        public const int STATUS_END = 3;
        public const int STATUS_TIMEOUT = 4;

        public const int CMD_PRINTER_ADD = 100;
        public const int CMD_PRINTER_DEL = 101;
        public const int CMD_PRINTER_UPT = 102;
        public const int CMD_PRINTER_REQ_REGLIST = 105;
        public const int CMD_PRINTER_REQ_SNMP = 901;

        [JsonProperty("cmdId")]
        public int CmdId { get; set; }

        [JsonProperty("status")]
        public int Status { get; set; }

        [JsonProperty("result")]
        public int? Result { get; set; }

        [JsonProperty("resultData")]
        public string ResultData { get; set; }

        /// <summary>
        /// Key is rentalCompanyId, while MonitoringSettingsRequest uses rentalcompanyId; Json.NET
        /// matches either case-insensitively when reading but writes each exactly as spelled.
        /// </summary>
        [JsonProperty("rentalCompanyId")]
        public int RentalcompanyId { get; set; }

        public int MonitoringPrinterId { get; set; }

        public int TnDeviceId { get; set; }

        [JsonProperty("printerSerialNo")]
        public string PrinterSerialNo { get; set; }

        [JsonProperty("printerIp")]
        public string PrinterIp { get; set; }

        public string ModelName { get; set; }

        public string Register { get; set; }

        [JsonProperty("cmd")]
        public int Cmd { get; set; }

        public DateTime? StartDatetime { get; set; }

        public DateTime? EndDatetime { get; set; }

        public string PrcId { get; set; }

        public int GetCnt { get; set; }

        /// <summary>
        /// A new instance holds 0, not null; it becomes null only when set or deserialized that
        /// way.
        /// </summary>
        public int? AccountId { get; set; } = 0;

        public DateTime? RegDatetime { get; set; }

        public DateTime? UptDatetime { get; set; }

        [JsonProperty("data")]
        public string Data { get; set; }
    }
}
