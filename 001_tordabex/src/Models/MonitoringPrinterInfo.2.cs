using Newtonsoft.Json;

namespace tordabex.Models
{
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
