/*
 * Gives the rest of the program typed async calls for a remote monitoring server, one method per
 * server operation. On first use of the singleton, the constructor points the shared
 * DeviceHttpService at a base URL. Each method then wraps its argument in a Message together with
 * a relative path constant and awaits the HTTP service, returning the reply as the method's
 * declared type. Configure therefore has to run before any request. Using Instance guarantees this
 * because the Lazy wrapper runs the constructor before handing out the object.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using tordabex.Models;

namespace tordabex
{
    public class DeviceService
    {
        /// <summary>
        /// Only GetDeviceSettings uses this path. Unlike the other path constants it is private, so
        /// code outside this class cannot reference it.
        /// </summary>
        private const string GetDeviceSettingsUrl = "/getDeviceSettings";
        public const string GetPrinterRulesUrl = "/getPrinterRules";
        public const string GetMonitoringPrinterUrl = "/getMonitoringPrinter";
        public const string FindPrinterUrl = "/getFindPrinterRule";
        public const string DoDeviceProvisionUrl = "/doDeviceProvision";
        /// <summary>
        /// Unlike its neighbours, this name has no Url suffix. It is the path used by
        /// SyncSearchedPrinters.
        /// </summary>
        public const string SyncSearchedPrinter = "/syncSearchedPrinter";
        public const string GetRegisteredPrinterByDeviceUrl = "/getRegisteredPrinterByDevice";
        public const string GetRegisteredPrintersWithRuleInfosUrl = "/getRegisteredPrintersWithRuleInfos";
        public const string SetCommandResultUrl = "/setCommandResult";
        public const string GetCommandsUrl = "/getCommands";
        public const string SyncClearedPrinterUrl = "/syncClearedPrinter";
        public const string SyncRegisteredPrinterUrl = "/syncRegisteredPrinter";
        public const string SendMonitoringDataToServerUrl = "/sendMonitoringData";
        public const string UpdateCollectedTimesUrl = "/updateCollectedTimes";
        public const string SendMonitoringErrorToServerUrl = "/sendMpsErrorData";
        public const string SendMibToServerUrl = "/sendMIBToServer";
        public const string SetOffPrinterStatusUrl = "/setOffPrinterStatus";
        public const string GetLatestInstallerVersionUrl = "/getLatestInstallerVersion";
        
        #region Path Constants
        /// <summary>
        /// The value is read once, when the type is initialized, so later changes to the
        /// environment variable have no effect. The fallback applies only when the variable is
        /// unset (null). A variable set to an empty string is passed to Configure as is.
        /// </summary>
        private static readonly string BaseUrl = Environment.GetEnvironmentVariable("GALROTIX_COLLECTOR_URL") ?? "https://api2.collector.example/api/v3/iotdevicemonitoring";

        public const string GetRegisteredAccountPrintersUrl = "/getRegisteredAccountPrinters";

        public const string LoginUrl = "/login";
        
        public const string GetManuallyPrintersUrl = "/getManuallyAddPrinters";
        #endregion
        
        /// <summary>
        /// Lazy&lt;T&gt; uses its thread-safe default mode, so concurrent first reads of Instance
        /// build exactly one DeviceService. That single construction is also the one Configure call
        /// made through Instance.
        /// </summary>
        private static readonly Lazy<DeviceService> _instance =
            new Lazy<DeviceService>(() => new DeviceService());
        
        public static DeviceService Instance => _instance.Value;

        /// <summary>
        /// Field initializers run before the constructor body, so this reference is already set
        /// when Configure is called. The HTTP service object is shared, so configuring it here also
        /// affects every other caller of DeviceHttpService.Instance.
        /// </summary>
        private readonly DeviceHttpService _deviceHttpService = DeviceHttpService.Instance;
        
        /// <summary>
        /// The constructor is public, so code can create instances apart from Instance. Each
        /// construction calls Configure again on the same shared HTTP service with the same
        /// BaseUrl.
        /// </summary>
        public DeviceService()
        {
            _deviceHttpService.Configure(BaseUrl);
        }
        
        /// <summary>
        /// Every request method follows this shape. The path picks the server operation, Data
        /// carries the payload, and the type argument of SendMessage decides what the reply is
        /// turned into.
        /// </summary>
        public async Task<DeviceSettings> GetDeviceSettings(DeviceClientRequest request)
        {
            return await _deviceHttpService.SendMessage<DeviceSettings>(new Message()
            {
                UrlPathName = GetDeviceSettingsUrl,
                Data = request
            });
        }
        /// <summary>
        /// The reply type is object, so callers get no typed result and typically only await
        /// completion or failure.
        /// </summary>
        public async Task<object> SyncSearchedPrinters(List<PrinterInfo> printerInfos)
        {
            return await _deviceHttpService.SendMessage<object>(new Message()
            {
                UrlPathName = SyncSearchedPrinter,
                Data = printerInfos
            });
        }
        
        public async Task<List<PrinterInfo>> GetRegisteredPrintersByDevice(IoTDeviceInfo deviceInfo)
        {
            return await _deviceHttpService.SendMessage<List<PrinterInfo>>(new Message()
            {
                UrlPathName = GetRegisteredPrinterByDeviceUrl,
                Data = deviceInfo
            });
        }
        
        public async Task<List<MonitoringPrinterWithRules>> GetRegisteredPrintersWithRuleInfos(IoTDeviceInfo deviceInfo)
        {
            return await _deviceHttpService.SendMessage<List<MonitoringPrinterWithRules>>(new Message()
            {
                UrlPathName = GetRegisteredPrintersWithRuleInfosUrl,
                Data = deviceInfo
            });
        }
        
        public async Task<MonitoringPrinter> GetMonitoringPrinter(PrinterInfo printer)
        {
            return await _deviceHttpService.SendMessage<MonitoringPrinter>(new Message
            {
                UrlPathName = GetMonitoringPrinterUrl,
                Data = printer,
            });
        }
        
        public async Task<List<PrinterRuleInfo>> GetPrinterRules(PrinterRuleRequest request)
        {
            return await _deviceHttpService.SendMessage<List<PrinterRuleInfo>>(new Message
            {
                UrlPathName = GetPrinterRulesUrl,
                Data = request,
            });
        }
        
        /// <summary>
        /// The dictionary's keys and values are sent as the payload as they are. Any keys the
        /// server expects are the caller's responsibility.
        /// </summary>
        public async Task<FindPrinterRuleResponse> GetFindPrinterRuleAsync(Dictionary<string, string> dicData)
        {
            return await _deviceHttpService.SendMessage<FindPrinterRuleResponse>(new Message
            {
                UrlPathName = FindPrinterUrl,
                Data = dicData,
            });
        }

        public async Task<List<SearchedPrinter>> GetRegisteredAccountPrinters(IoTDeviceInfo deviceInfo)
        {
            return await _deviceHttpService.SendMessage<List<SearchedPrinter>>(new Message
            {
                UrlPathName = GetRegisteredAccountPrintersUrl,
                Data = deviceInfo,
            });
        }
        
        /// <summary>
        /// This method, SetCommandResult and GetCommands read DeviceHttpService.Instance at call
        /// time instead of the field captured at construction. Any change to what Instance returns
        /// would make them diverge from the other methods.
        /// </summary>
        public async Task<IoTDeviceInfo> DoDeviceProvision(IoTDeviceInfo deviceInfo)
        {
            return await DeviceHttpService.Instance.SendMessage<IoTDeviceInfo>(new Message()
            {
                UrlPathName = DoDeviceProvisionUrl,
                Data = deviceInfo
            });
        }
        
        public async Task<object> SetCommandResult(CommandResult request)
        {
            return await DeviceHttpService.Instance.SendMessage<object>(new Message
            {
                UrlPathName = SetCommandResultUrl,
                Data = request
            });
        }

        /// <summary>
        /// The list of commands is returned directly to the caller. The caller reports the outcome
        /// of each command separately through SetCommandResult.
        /// </summary>
        public async Task<List<MpsCommand>> GetCommands(IoTDeviceInfo request)
        {
            return await DeviceHttpService.Instance.SendMessage<List<MpsCommand>>(new Message
            {
                UrlPathName = GetCommandsUrl,
                Data = request
            });
        }

        /// <summary>
        /// SendMonitoringDataToServer, UpdateCollectedTimes and SetOffPrinterStatus all take a
        /// PrinterMonitoringDataRequest. Only the path decides which server operation handles the
        /// same kind of payload.
        /// </summary>
        public async Task<object> SendMonitoringDataToServer(PrinterMonitoringDataRequest monitoringDataRequest)
        {
           return await _deviceHttpService.SendMessage<object>(new Message
            {
                UrlPathName = SendMonitoringDataToServerUrl,
                Data = monitoringDataRequest,
            });
        }
        
        public async Task<object> UpdateCollectedTimes(PrinterMonitoringDataRequest monitoringDataRequest)
        {
           return await _deviceHttpService.SendMessage<object>(new Message
            {
                UrlPathName = UpdateCollectedTimesUrl,
                Data = monitoringDataRequest,
            });
        }
        
        /// <summary>
        /// The payload is a bare string, not a wrapper object. The result is a nullable int, so
        /// callers should check for null before using it.
        /// </summary>
        public async Task<int?> SyncClearedPrinters(string deviceSerial)
        {
            return await _deviceHttpService.SendMessage<int?>(new Message
            {
                UrlPathName = SyncClearedPrinterUrl,
                Data = deviceSerial,
            });
        }

        /// <summary>
        /// Like SyncClearedPrinters, this returns a nullable int, so the same null check applies.
        /// </summary>
        public async Task<int?> SyncRegisteredPrinters(List<PrinterInfo> printerInfos)
        {
            return await _deviceHttpService.SendMessage<int?>(new Message
            {
                UrlPathName = SyncRegisteredPrinterUrl,
                Data = printerInfos,
            });
        }

        public async Task<object> SendMonitoringErrorToServer(MpsSendingErrorData mpsSendingErrorData)
        {
            return await _deviceHttpService.SendMessage<object>(new Message
            {
                UrlPathName = SendMonitoringErrorToServerUrl,
                Data = mpsSendingErrorData,
            });
        }
        
        /// <summary>
        /// The only call here that uses SendMessageToStringResponse. It hands back the reply as a
        /// string instead of deserializing into a model, and explicitly sends no payload.
        /// </summary>
        public async Task<string> GetLatestInstallerVersion()
        {
            return await _deviceHttpService.SendMessageToStringResponse(new Message
            {
                UrlPathName = GetLatestInstallerVersionUrl,
                Data = null,
            });
        }

        /// <summary>
        /// Unlike the fire-and-forget object replies, this one is deserialized into MpsApiResponse
        /// so the caller can inspect the server's answer.
        /// </summary>
        public async Task<MpsApiResponse> SendMibToServer(SendMibData param)
        {
            return await _deviceHttpService.SendMessage<MpsApiResponse>(new Message
            {
                UrlPathName = SendMibToServerUrl,
                Data = param,
            });
        }

        public async Task<object> SetOffPrinterStatus(PrinterMonitoringDataRequest monitoringDataRequest)
        {
            return await _deviceHttpService.SendMessage<object>(new Message
            {
                UrlPathName = SetOffPrinterStatusUrl,
                Data = monitoringDataRequest,
            });
        }
        
        /// <summary>
        /// The login reply comes back typed as LoginAgentResponse. Callers read whatever the server
        /// returns for the agent from this object.
        /// </summary>
        public async Task<LoginAgentResponse> DeviceLogin(LoginInfo loginInfo)
        {
            return await _deviceHttpService.SendMessage<LoginAgentResponse>(new Message
            {
                UrlPathName = LoginUrl,
                Data = loginInfo,
            });
        }

        /// <summary>
        /// Data is never assigned here, so the message carries whatever default Message gives that
        /// property.
        /// </summary>
        public async Task<List<string>> GetManuallyAddPrinters()
        {
            return await _deviceHttpService.SendMessage<List<string>>(new Message
            {
                UrlPathName = GetManuallyPrintersUrl,
            });
        }
    }
}
