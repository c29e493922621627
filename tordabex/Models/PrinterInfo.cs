/*
 * Shapes for printer data sent to and received from the server: a registered printer, a monitoring
 * request built from a printer's stored details, the rules that say what to read from a printer, a
 * rule lookup request, a searched printer record and a raw MIB upload. The monitoring request is
 * built by copying from a MonitoringPrinterInfo and pairing each of its rules with an empty result
 * slot. The rules are cloned, so the request can be filled and sent without touching the source
 * printer's rule list.
 */
using Newtonsoft.Json;

using System;
using System.Collections.Generic;

namespace tordabex.Models
{
    public class PrinterInfo
    {
        [JsonProperty("manufacturerName")]
        public string ManufacturerName { get; set; }

        [JsonProperty("modelName")]
        public string ModelName { get; set; }

        [JsonProperty("serialNo")]
        public string SerialNo { get; set; }

        [JsonProperty("ipAddress")]
        public string IpAddress { get; set; }

        [JsonProperty("macAddress")]
        public string MacAddress { get; set; }

        [JsonProperty("deviceSerial")]
        public string DeviceSerial { get; set; }

        [JsonProperty("vendor")]
        public string Vendor { get; set; }

        [JsonProperty("isLocal")]
        public bool IsLocal { get; set; }

        [JsonProperty("connectedType")]
        public int ConnectedType { get; set; }

        [JsonProperty("ciss")]
        public int Ciss { get; set; }

        [JsonProperty("usbPath")]
        public string UsbPath { get; set; }

        [JsonProperty("sync")]
        public string Sync { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        /// <summary>
        /// Non-nullable, so a payload without regDateTime leaves DateTime.MinValue here rather than
        /// null.
        /// </summary>
        [JsonProperty("regDateTime")]
        public DateTime RegDateTime { get; set; }
    }

    public class PrinterMonitoringDataRequest
    {
        /// <summary>
        /// printerInfo must not be null, or the first property read throws NullReferenceException.
        /// VendorName, Vendor, Revision and Status are not copied and keep their defaults.
        /// </summary>
        public PrinterMonitoringDataRequest(MonitoringPrinterInfo printerInfo)
        {
            this.RentalcompanyId = printerInfo.RentalcompanyId;
            this.ManufacturerName = printerInfo.ManufacturerName;
            this.ModelName = printerInfo.ModelName;
            this.IpAddress = printerInfo.IpAddress;
            this.DeviceSerial = printerInfo.DeviceSerial;
            this.SerialNo = printerInfo.SerialNo;

            this.Ciss = printerInfo.Ciss;
            this.PtlId = printerInfo.PtlId;
            this.ConnectedType = printerInfo.ConnectedType;
            this.IsLocal = printerInfo.IsLocal;
            // The source field is Nat; it is sent under the JSON key nation.
            this.Nation = printerInfo.Nat;
            this.Sensor = printerInfo.Sensor;
            this.UsbPath = printerInfo.UsbPath;

            this.IsAuth = printerInfo.IsAuth;
            this.IsSsl = printerInfo.IsSsl;

            this.PrinterSiteUserId = printerInfo.PrinterSiteUserId;
            this.PrinterSitePassword = printerInfo.PrinterSitePassword;
            this.AuthType = printerInfo.AuthType;

            // Created before the loop, so the list is empty but never null when the source has no
            // rules.
            this.PrinterRuleResults = new List<PrinterRuleResult>();
            // A null PrinterRuleInfos skips the loop. ForEach keeps source order, so result i
            // pairs with rule i.
            printerInfo.PrinterRuleInfos?.ForEach(p => {
                // Only the rule copy is set; Result stays null at this point.
                var result = new PrinterRuleResult
                {
                    PrinterRuleInfo = p.Clone()
                };

                this.PrinterRuleResults.Add(result);
            });
        }

        [JsonProperty("rentalcompanyId")]
        public int RentalcompanyId { get; set; }

        [JsonProperty("vendorName")]
        public string VendorName { get; set; }

        [JsonProperty("manufacturerName")]
        public string ManufacturerName { get; set; }

        [JsonProperty("modelName")]
        public string ModelName { get; set; }

        [JsonProperty("serialNo")]
        public string SerialNo { get; set; }

        [JsonProperty("ipAddress")]
        public string IpAddress { get; set; }

        [JsonProperty("deviceSerial")]
        public string DeviceSerial { get; set; }

        [JsonProperty("vendor")]
        public string Vendor { get; set; }

        [JsonProperty("ptlId")]
        public int? PtlId { get; set; }

        [JsonProperty("nation")]
        public string Nation { get; set; }

        [JsonProperty("revision")]
        public string Revision { get; set; }

        [JsonProperty("isLocal")]
        public bool IsLocal { get; set; }

        [JsonProperty("connectedType")]
        public int ConnectedType { get; set; }

        [JsonProperty("ciss")]
        public int Ciss { get; set; }

        [JsonProperty("sensor")]
        public int Sensor { get; set; }

        [JsonProperty("usbPath")]
        public string UsbPath { get; set; }

        /// <summary>
        /// These three carry no JsonProperty, so Json.NET uses Status, PrinterSiteUserId and
        /// PrinterSitePassword as their keys.
        /// </summary>
        public int Status { get; set; }
        public string PrinterSiteUserId { get; set; }
        public string PrinterSitePassword { get; set; }

        [JsonProperty("isSSL")]
        public bool IsSsl { get; set; }

        [JsonProperty("isAuth")]
        public bool IsAuth { get; set; }
        [JsonProperty("authType")]
        public int AuthType { get; set; }

        [JsonProperty("printerRuleResults")]
        public List<PrinterRuleResult> PrinterRuleResults { get; set; }
    }

    public class PrinterRuleInfo
    {
        /// <summary>
        /// Parameter order differs from property order (oid comes before xmlNamespaces, baseUrl and
        /// maxRow), so positional callers such as Clone must follow this list.
        /// </summary>
        public PrinterRuleInfo(int rid, int ptlId, int ruleCd, string ruleName, int protocol, int method, string oid, string xmlNamespaces, string baseUrl, int maxRow, string vendor)
        {
            Rid = rid;
            PtlId = ptlId;
            RuleCd = ruleCd;
            RuleName = ruleName;
            Protocol = protocol;
            Method = method;
            Oid = oid;
            XmlNamespaces = xmlNamespaces;
            BaseUrl = baseUrl;
            MaxRow = maxRow;
            Vendor = vendor;
        }

        /// <summary>
        /// Lets Json.NET create the object and then fill it through the setters.
        /// </summary>
        public PrinterRuleInfo()
        {
        }

        [JsonProperty("rId")]
        public int Rid { get; set; }

        [JsonProperty("ptlId")]
        public int PtlId { get; set; }

        [JsonProperty("ruleCd")]
        public int RuleCd { get; set; }

        [JsonProperty("ruleName")]
        public string RuleName { get; set; }

        [JsonProperty("protocol")]
        public int Protocol { get; set; }

        [JsonProperty("method")]
        public int Method { get; set; }

        [JsonProperty("baseUrl")]
        public string BaseUrl { get; set; }

        [JsonProperty("oid")]
        public string Oid { get; set; }

        [JsonProperty("maxRow")]
        public int MaxRow { get; set; }

        [JsonProperty("xmlNamespaces")]
        public string XmlNamespaces { get; set; }

        [JsonProperty("vendor")]
        public string Vendor { get; set; }

        /// <summary>
        /// Every field is an int or a string, so this member-by-member copy shares nothing mutable
        /// with the source. A new property must also be added to the constructor and here, or
        /// clones lose it.
        /// </summary>
        public PrinterRuleInfo Clone()
        {
        return new PrinterRuleInfo(
        this.Rid,
        this.PtlId,
        this.RuleCd,
        this.RuleName,
        this.Protocol,
        this.Method,
        this.Oid,
        this.XmlNamespaces,
        this.BaseUrl,
        this.MaxRow,
        this.Vendor);
        }
    }

    public class PrinterRuleRequest
    {
        [JsonProperty("ptlId")]
        public int PtlId { get; set; }

        [JsonProperty("printerModelName")]
        public string PrinterModelName { get; set; }

        [JsonProperty("printerVendorName")]
        public string PrinterVendorName { get; set; }

        [JsonProperty("printerSerialNo")]
        public string PrinterSerialNo { get; set; }

        [JsonProperty("ipAddress")]
        public string IpAddress { get; set; }

        [JsonProperty("deviceSerial")]
        public string DeviceSerial { get; set; }

        /// <summary>
        /// RentalcompanyId and RegDateTime are strings here, while other classes use int and
        /// DateTime, so callers format them before sending.
        /// </summary>
        [JsonProperty("rentalcompanyId")]
        public string RentalcompanyId { get; set; }

        [JsonProperty("regDateTime")]
        public string RegDateTime { get; set; }
    }

    public class PrinterRuleResult
    {
        [JsonProperty("printerRuleInfo")]
        public PrinterRuleInfo PrinterRuleInfo { get; set; }

        /// <summary>
        /// Null until something assigns it; the monitoring request constructor never does.
        /// </summary>
        [JsonProperty("result")]
        public Dictionary<string, string> Result { get; set; }
    }

    public class SearchedPrinter
    {
        [JsonProperty("searchedPrinterId")]
        public int SearchedPrinterId { get; set; }

        [JsonProperty("rentalcompanyId")]
        public int RentalcompanyId { get; set; }

        /// <summary>
        /// The C# name differs in spelling but binds to manufacturerName, so renaming the property
        /// leaves the JSON unchanged.
        /// </summary>
        [JsonProperty("manufacturerName")]
        public string ManufactorName { get; set; }

        [JsonProperty("modelName")]
        public string ModelName { get; set; }

        [JsonProperty("serialNo")]
        public string SerialNo { get; set; }

        [JsonProperty("ipAddress")]
        public string IpAddress { get; set; }

        [JsonProperty("macAddress")]
        public string MacAddress { get; set; }

        [JsonProperty("hasCiss")]
        public bool HasCiss { get; set; }

        [JsonProperty("isInkLimit")]
        public bool IsInkLimit { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("registStatus")]
        public string RegistStatus { get; set; }

        [JsonProperty("regDatetime")]
        public string RegDatetime { get; set; }

        [JsonProperty("uptDatetime")]
        public string UptDatetime { get; set; }

        [JsonProperty("register")]
        public string Register { get; set; }

        /// <summary>
        /// A string here, while MpsCommand holds TnDeviceId as an int.
        /// </summary>
        [JsonProperty("tnDeviceId")]
        public string TnDeviceId { get; set; }

    }
    public class SendMibData
    {
        [JsonProperty("deviceSerial")]
        public string DeviceSerial { get; set; }

        [JsonProperty("manufacturerName")]
        public string ManufacturerName { get; set; }

        [JsonProperty("modelName")]
        public string ModelName { get; set; }

        [JsonProperty("serial")]
        public string Serial { get; set; }

        /// <summary>
        /// A list of pairs rather than a dictionary, so it keeps order and allows repeated keys;
        /// Json.NET writes each pair as an object with Key and Value members.
        /// </summary>
        [JsonProperty("mib")]
        public List<KeyValuePair<string, string>> Mib { get; set; }

    }
}
