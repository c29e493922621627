/*
 * Collects printer usage and status data and reports it to a server through DeviceService, and
 * also finds printers on the local network by a ping and SNMP sweep. A manager is built around a
 * DeviceClient, whose device info supplies the device serial and rental company, or around a
 * logger alone, in which case those values come from the login info held by
 * MpsConfigurationManager. A monitoring run gets the printer list, fills each rule result over
 * SNMP or HTTP XML, adds common, supply and alert SNMP data, and validates the result. It then
 * sends the full data, only the collection times, or an offline status. The _prevMrs map keeps the
 * last sent JSON per IP across runs on the same instance, and SyncPrinters fills the _mPrinters
 * cache that the scan log and the IP-change check read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Lextm.SharpSnmpLib;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using tordabex.Models;

namespace tordabex
{
    public class MpsMonitoringManager
    {
        /// <summary>
        /// Registered printers as loaded by SyncPrinters; null until SyncPrinters runs on this
        /// instance.
        /// </summary>
        private List<PrinterInfo>? _mPrinters;
        
        private readonly DeviceService _deviceService;
        private readonly DeviceClient? _deviceClient;
        private readonly SnmpService _snmpService;
        private readonly PrinterXmlService _printerXmlService;
        private readonly IoTDeviceInfo? _deviceInfo;
        private LoginInfo? _loginInfo;
        private readonly VersionCode _snmpVersion;
        /// <summary>
        /// Date string ("yyyy/MM/dd") of the last IP-change check, so that check runs at most once
        /// per calendar day per instance.
        /// </summary>
        private string _checkedIp = string.Empty;
        /// <summary>
        /// Maps a printer IP to the JSON of the last monitoring request sent for it; it lives as
        /// long as this instance, so duplicates are detected only across runs of the same manager.
        /// </summary>
        private readonly Dictionary<string, string> _prevMrs = new Dictionary<string, string>();

        /// <summary>
        /// Used only by the log lines that pass it, so the PrinterSitePassword property is left out
        /// of the logged JSON.
        /// </summary>
        private static readonly JsonSerializerSettings LogJsonSettings = new JsonSerializerSettings
        {
            ContractResolver = new SecretIgnoringContractResolver()
        };


        private ILogger? Logger { get; }
        /// <summary>
        /// Device info, serial and logger all come from the client; login info is left null and
        /// loaded lazily by the methods that need it.
        /// </summary>
        public MpsMonitoringManager(DeviceClient deviceClient)
        {
            _deviceClient = deviceClient;
            _deviceInfo = deviceClient.DeviceInfo;
            _deviceService = _deviceClient.DeviceService;
            _snmpService = new SnmpService();
            Logger = deviceClient.Logger;
            _printerXmlService = new PrinterXmlService();
        }

        /// <summary>
        /// No client is kept here, so every later "client ?? login" lookup falls back to the login
        /// info read now from configuration.
        /// </summary>
        public MpsMonitoringManager(ILogger logger)
        {
            _deviceClient = null;
            _deviceService = DeviceService.Instance;
            _snmpService = new SnmpService();
            Logger = logger;
            _printerXmlService = new PrinterXmlService();
            _loginInfo = MpsConfigurationManager.GetLoginInfo();
        }

        /// <summary>
        /// Passing null makes the run fetch registered printers and their rules from the server; a
        /// non-null list is used as given.
        /// </summary>
        public async Task CollectAndSendMonitoringData(List<PrinterInfo>? registerPrinterInfos = null)
        {
            Logger?.LogInformation("CollectAndSendMonitoringData start....");
            await MpsMonitoringServiceAsync(registerPrinterInfos);
        }

        /// <summary>
        /// Loads login info on first use, then asks the server for registered printers with their
        /// collection rules for this device.
        /// </summary>
        private async Task<List<MonitoringPrinterWithRules>> GetRegisteredPrintersWithRuleInfos()
        {
            if (_loginInfo == null)
            {
                _loginInfo = MpsConfigurationManager.GetLoginInfo();
            }
            // Device info from the client wins; otherwise a request is built that carries only the
            // serial from login info.
            var printerInfoRequest = _deviceClient?.DeviceInfo ?? new IoTDeviceInfo { SerialNo = _loginInfo?.DeviceSerial };
            // Without a serial the server cannot be asked, so an empty list is returned and the
            // monitoring loop does nothing.
            if (printerInfoRequest.SerialNo == null)
            {
                Logger?.LogError("DeviceInfo is null or SerialNo is null");
                return new List<MonitoringPrinterWithRules>();
            }
            var registeredPrinters = await _deviceService.GetRegisteredPrintersWithRuleInfos(printerInfoRequest);
            // A null server answer becomes an empty list, so callers never have to check for null.
            return registeredPrinters ?? new List<MonitoringPrinterWithRules>();
        }

        public List<MonitoringPrinterInfo> ConvertMonitoringPrinterToPrinterInfos(
            List<MonitoringPrinterWithRules> registeredPrinters)
        {
            // An empty input gives a new empty list rather than the input instance.
            if (!registeredPrinters.Any())
            {
                return new List<MonitoringPrinterInfo>();
            }
            // PtlId is taken from the first rule, or stays null when there are no rules; printers
            // with a null PtlId are skipped by the monitoring loop.
            return registeredPrinters.Select(sp =>
                new MonitoringPrinterInfo
                {
                    ManufacturerName = sp.ManufacturerName,
                    ModelName = sp.ModelName,
                    SerialNo = sp.SerialNo,
                    IpAddress = sp.IpAddress,
                    PrinterRuleInfos = sp.RuleInfos,
                    PtlId = sp.RuleInfos?.FirstOrDefault()?.PtlId
                }).ToList();
        }

        /// <summary>
        /// A null list means the server's registered printers are used; otherwise the given
        /// printers are turned into monitoring entries and their rules are requested one by one.
        /// </summary>
        private async Task<List<MonitoringPrinterInfo>> GetPrinters(List<PrinterInfo>? printerInfos)
        {
            if (printerInfos == null)
            {
                var printers = await GetRegisteredPrintersWithRuleInfos();
                return ConvertMonitoringPrinterToPrinterInfos(printers);
            }

            return await SyncMonitoringPrinters(printerInfos);
        }

        private async Task<List<MonitoringPrinterInfo>> SyncMonitoringPrinters(List<PrinterInfo> printerInfos)
        {
            // Printers that throw while being built or while their rules are looked up are left
            // out of this list, and the remaining printers still go through.
            List<MonitoringPrinterInfo> syncedPrinters = new List<MonitoringPrinterInfo>();

            foreach (var printerInfo in printerInfos)
            {
                try
                {
                    var monitoringPrinterInfo = new MonitoringPrinterInfo()
                    {
                        ManufacturerName = printerInfo.ManufacturerName,
                        ModelName = printerInfo.ModelName,
                        SerialNo = printerInfo.SerialNo,
                        IpAddress = printerInfo.IpAddress,
                        Vendor = printerInfo.Vendor,
                        IsLocal = printerInfo.IsLocal,
                        Ciss = printerInfo.Ciss,
                        UsbPath = printerInfo.UsbPath,
                        RegDateTime = printerInfo.RegDateTime
                    };


                    // Without login info the printer is added with no rules and no PtlId, so the
                    // monitoring loop skips it.
                    if (_loginInfo != null)
                    {
                        // The rental company and device serial prefer the client's device info and
                        // fall back to login info; RegDateTime is sent as text like "2024-01-31
                        // 13:05:00".
                        var rentalCompanyId = _deviceClient?.DeviceInfo?.RentalcompanyId ?? _loginInfo.RentalCompanyId;
                        var printerRuleRequest = new PrinterRuleRequest
                        {
                            PrinterModelName = monitoringPrinterInfo.ModelName,
                            PrinterVendorName = monitoringPrinterInfo.ManufacturerName,
                            DeviceSerial = _deviceClient?.DeviceInfo.SerialNo ?? _loginInfo?.DeviceSerial,
                            IpAddress = monitoringPrinterInfo.IpAddress,
                            PrinterSerialNo = monitoringPrinterInfo.SerialNo,
                            RentalcompanyId = rentalCompanyId.ToString(),
                            RegDateTime = monitoringPrinterInfo.RegDateTime.ToString("yyyy-MM-dd HH:mm:ss")
                        };
                        Logger?.LogInformation("프린터 사용량 수집 규칙 조회 : " + JsonConvert.SerializeObject(printerRuleRequest));
                        // Rules are requested only when the entry has no rule list yet, so a list
                        // that is already set is kept as it is.
                        if (monitoringPrinterInfo.PrinterRuleInfos == null)
                        {
                            // 매핑정보 조회
                            monitoringPrinterInfo.PrinterRuleInfos = await _deviceService.GetPrinterRules(printerRuleRequest);
                        }
                        Logger?.LogInformation("프린터 사용량 수집 규칙 조회 결과 : " + JsonConvert.SerializeObject(monitoringPrinterInfo.PrinterRuleInfos));

                        // Only a non-empty rule list sets PtlId, again from its first rule.
                        if (monitoringPrinterInfo.PrinterRuleInfos is { Count: > 0 })
                        {
                            monitoringPrinterInfo.PtlId = monitoringPrinterInfo.PrinterRuleInfos.FirstOrDefault()?.PtlId;
                        }
                    }

                    syncedPrinters.Add(monitoringPrinterInfo);
                }
                catch (Exception ex)
                {
                    Logger?.LogError("Error sync monitoring printers: " + ex.Message);
                }
            }

            return syncedPrinters;
        }

        /// <summary>
        /// Runs a full subnet scan and sends the printers it found to the server; nothing is sent
        /// when none are found.
        /// </summary>
        public async Task ScanAndSyncToServer()
        {
            var printerInfos = await Scan();
            if (printerInfos.Count > 0)
            {
                Logger?.LogInformation("검색된 프린터 등록 요청 : " + JsonConvert.SerializeObject(printerInfos));
                await _deviceService.SyncSearchedPrinters(printerInfos);
            }
        }

        /// <summary>
        /// Probes one address: a ping with a 500 ms timeout, then an SNMP printer lookup only for
        /// hosts that reply with Success. Any exception is logged and swallowed, so one bad address
        /// never stops the sweep.
        /// </summary>
        private async Task ScanTaskAsync(string ipAddr, List<PrinterInfo> searchedPrinterList)
        {
            Logger?.LogInformation("Searching Printer:" + ipAddr + " ....");
            try
            {
                using Ping ping = new Ping();
                PingReply? pingReply = ping.Send(ipAddr, 500);
                if (pingReply is { Status: IPStatus.Success })
                {
                    Logger?.LogInformation("After Ping:" + ipAddr + " ....");
                    PrinterInfo? findPrinter = await Utils.GetPrinter(_snmpService, _deviceService, ipAddr);
                    if (findPrinter != null)
                    {
                        Logger?.LogInformation("After Searched Printer:" + ipAddr + " ....");

                        // Each printer found is stamped with this device's serial so the server
                        // can tie it to the device.
                        findPrinter.DeviceSerial = _deviceClient?.DeviceInfo.SerialNo ?? _loginInfo?.DeviceSerial;

                        // Up to 20 probes run at once and share this list, so every add is done
                        // under a lock on it.
                        lock (searchedPrinterList)
                        {
                            searchedPrinterList.Add(findPrinter);
                        }

                        Logger?.LogInformation("searchedPrinterList Added : ip:" + ipAddr + ":" + findPrinter.ModelName +
                                               " : " + findPrinter.SerialNo + "\r\n");
                    }
                }
            }
            catch (Exception ex)
            {
                Logger?.LogError("Scan Exception:ip:" + ipAddr + ":" + ex.Message + "\r\n" + ex.StackTrace + "....");
            }
        }

        /// <summary>
        /// Sweeps the /24 range of each local IPv4 address, host numbers 1 to 254, and returns
        /// every printer found.
        /// </summary>
        private async Task<List<PrinterInfo>> Scan()
        {
            Logger?.LogInformation("Start Scan....");

            // _mPrinters may still be null here, in which case the count prints as empty.
            Logger?.LogInformation($"Searching Printer:등록된 프린터:{_mPrinters?.Count} ....");

            var searchedPrinterList = new List<PrinterInfo>();

            var ipAddrs = Utils.GetLocalIPs();

            List<string> ips = new List<string>();
            foreach (var localIp in ipAddrs)
            {
                var baseIp = localIp.Substring(0, localIp.LastIndexOf(".", StringComparison.Ordinal));
                for (int i = 1; i < 255; i++)
                {
                    var currentIp = string.Format("{0}.{1}", baseIp, i);
                    ips.Add(currentIp);
                }
            }

            try
            {
                // At most 20 addresses are probed at a time; the release in finally frees a slot
                // even when a probe throws.
                var semaphore = new SemaphoreSlim(20);
                await Task.WhenAll(ips.Select(async ip =>
                {
                    await semaphore.WaitAsync();
                    try
                    {
                        await ScanTaskAsync(ip, searchedPrinterList);
                    }
                    finally
                    {
                        semaphore.Release();
                    }
                }));
            }
            catch (OperationCanceledException)
            {
                Logger?.LogInformation("Scan operation was canceled.");
            }
            catch (Exception ex)
            {
                Logger?.LogError("Error during scanning: " + ex.Message);
            }

            // Returns whatever was collected, including a partial list if the sweep ended early
            // through one of the catches.
            return searchedPrinterList;
        }
        /// <summary>
        /// Kept as a separate entry point; it only runs SyncPrinters.
        /// </summary>
        public async Task SendRegList()
        {
            await SyncPrinters();
        }

        public async Task SyncPrinters()
        {
            // Reloads the registered list from configuration and caches it for the scan log and
            // the IP-change check.
            _mPrinters = MpsConfigurationManager.GetPrinterInfos();
            if (_mPrinters.Count == 0)
            {
                // An empty local list is reported as "cleared" for this device's serial rather
                // than sending an empty list.
                await _deviceService.SyncClearedPrinters(_deviceClient?.DeviceInfo.SerialNo ?? _loginInfo?.DeviceSerial);
            }
            else
            {
                // Every printer gets this device's serial before the whole list is sent.
                _mPrinters.ForEach(p =>
                {
                    p.DeviceSerial = _deviceClient?.DeviceInfo.SerialNo ?? _loginInfo?.DeviceSerial;
                });
                await _deviceService.SyncRegisteredPrinters(_mPrinters);
            }
        }

        /// <summary>
        /// Runs one monitoring pass and returns the failure messages of single printers joined by
        /// newlines, or "" when there were none or when nothing could run.
        /// </summary>
        public async Task<string> MpsMonitoringServiceAsync(List<PrinterInfo>? printerInfos = null)
        {
            var result = new StringBuilder();
            Logger?.LogInformation("MpsMonitoringServiceSync:Start...");
            if (_loginInfo == null)
            {
                _loginInfo = MpsConfigurationManager.GetLoginInfo();
            }

            // Monitoring needs either a client or login info to fill in the serial and rental
            // company; without both the pass ends at once.
            if (_deviceClient == null && _loginInfo == null)
            {
                Logger?.LogInformation("MpsMonitoringServiceSync:Have not deviceInfo and loginInfo to do...");
                return "";
            }

            try
            {

                // A failure while getting the list reaches the outer catch, which reports it to
                // the server with no printer serial.
                var monitoringPrinters = await GetPrinters(printerInfos);

                foreach (var monitoringPrinter in monitoringPrinters)
                {
                    Logger?.LogInformation("monitoringPrinter :" + JsonConvert.SerializeObject(monitoringPrinter, LogJsonSettings));
                    // Printers without a PtlId have no usable rules and are skipped without any
                    // message.
                    if (monitoringPrinter.PtlId is not null)
                    {
                        monitoringPrinter.DeviceSerial = _deviceClient?.DeviceInfo?.SerialNo ?? _loginInfo.DeviceSerial;
                        monitoringPrinter.RentalcompanyId = _deviceClient?.DeviceInfo?.RentalcompanyId ?? _loginInfo.RentalCompanyId;

                        try
                        {
                            // Errors for one printer are caught below this point, so the loop goes
                            // on to the next printer.
                            var monitoringData = new PrinterMonitoringDataRequest(monitoringPrinter);
                            try
                            {
                                // Rule results are filled first; if this throws, the common,
                                // supply and alert SNMP data are not collected for this printer.
                                GetRuleMonitoringData(monitoringData);
                                
                                var commonData = _snmpService.GetCommonSnmpData(monitoringData.IpAddress);
                                // Common, supply and alert SNMP results are appended after the
                                // rule results, in that order; an exception in one batch skips the
                                // batches after it.
                                monitoringData.PrinterRuleResults.AddRange(commonData);
                                var supplyData = _snmpService.GetSupplySnmpData(monitoringData.IpAddress);
                                monitoringData.PrinterRuleResults.AddRange(supplyData);
                                var alertData = _snmpService.GetAlertSnmpData(monitoringData.IpAddress);
                                monitoringData.PrinterRuleResults.AddRange(alertData);
                            }
                            catch (SocketException ex) when (ex.SocketErrorCode == SocketError.ConnectionRefused)
                            {
                                // A refused connection marks the printer offline without reporting
                                // an error; validation then keeps it offline and it is routed to
                                // the offline branch.
                                monitoringData.Status = MonitoringPrinterStatus.Offline;
                            }
                            catch (Exception e)
                            {
                                Logger?.LogError("Error collecting network printer monitoring data: " + e.Message);
                                // Any other failure marks the request as a collection error and
                                // reports it with the printer serial in the third field.
                                monitoringData.Status = MonitoringPrinterStatus.ExceptionError;
                                await SendMonitoringErrorToServer(monitoringData.SerialNo + ":" + e.Message,
                                    e.StackTrace, monitoringPrinter.SerialNo);
                            }

                            // Sending data to server if its validated.
                            if (IsValidateBeforeSendToServer(monitoringData))
                            {
                                if (monitoringData.PtlId is null) continue;
                                // Offline requests go to the offline branch; all others are
                                // checked against the stored snapshots.
                                if (monitoringData.Status != MonitoringPrinterStatus.Offline)
                                {
                                    // The first request seen for an IP is always sent in full, and
                                    // its JSON is stored as the snapshot.
                                    if (!_prevMrs.ContainsKey(monitoringData.IpAddress))
                                    {
                                        Logger?.LogInformation("모니터링 데이터를 전송 : " + JsonConvert.SerializeObject(monitoringData, LogJsonSettings));
                                        await _deviceService.SendMonitoringDataToServer(monitoringData);
                                        _prevMrs.Add(monitoringData.IpAddress, JsonConvert.SerializeObject(monitoringData));
                                    }
                                    else if (!_prevMrs.ContainsValue(JsonConvert.SerializeObject(monitoringData)))
                                    {
                                        Logger?.LogInformation("모니터링 데이터를 전송 : " + JsonConvert.SerializeObject(monitoringData, LogJsonSettings));
                                        await _deviceService.SendMonitoringDataToServer(monitoringData);
                                        _prevMrs[monitoringData.IpAddress] = JsonConvert.SerializeObject(monitoringData);
                                    }
                                    else if (monitoringData.Status != MonitoringPrinterStatus.ExceptionError)
                                    {
                                        monitoringData.PrinterRuleResults.Clear();
                                        await _deviceService.UpdateCollectedTimes(monitoringData);
                                    }
                                }
                                else
                                {
                                    await SendOfflineStatusToServer(monitoringData);
                                }
                                Logger?.LogInformation("Monitoring printers json data: " + JsonConvert.SerializeObject(monitoringData, LogJsonSettings));
                            }
                            else
                            {
                                // The thrown message is caught just below and added to the
                                // returned text, so a printer that fails validation shows up in
                                // the result.
                                throw new Exception("Printer validation fail : Printer: " +
                                                    monitoringData.SerialNo);
                            }
                        }
                        catch (Exception e)
                        {
                            Logger?.LogError("Error collecting and sending printer monitoring data: " + e.Message);
                            result.AppendLine(e.Message);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger?.LogError("Error collecting get monitoring data: " + e.Message);
                await SendMonitoringErrorToServer(e.Message, e.StackTrace, null);
            }

            Logger?.LogInformation("MpsMonitoringServiceSync:End...");

            if (result.Length > 0)
            {

                return result.ToString();
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Rescans the network at most once per day and, when a registered printer now answers at a
        /// new IP, updates the stored list and sends it again.
        /// </summary>
        private async Task UpdateIfPrinterIpIsChanged()
        {
            bool bChangedIp = false;

            // For example, if _checkedIp is already today's "2024/01/31", the method returns at
            // once; the date is stored before scanning, so a failed scan is not retried that day.
            if (_checkedIp.Equals(DateTime.Now.ToString("yyyy/MM/dd")))
            {
                return;
            }

            _checkedIp = DateTime.Now.ToString("yyyy/MM/dd");

            var printerInfos = await Scan();

            if (printerInfos.Count > 0)
            {
                if (_mPrinters?.Count > 0)
                {
                    foreach (var findPrinter in printerInfos)
                    {
                        // A found printer whose serial and IP pair is already registered needs no
                        // change.
                        if (!_mPrinters.Any(p =>
                            p.SerialNo.Equals(findPrinter.SerialNo) && p.IpAddress.Equals(findPrinter.IpAddress)))
                        {
                            var sameNoPrinterInOldList = _mPrinters.Where(p => p.SerialNo.Equals(findPrinter.SerialNo)
                                && !p.IpAddress.Equals(findPrinter.IpAddress))
                                .ToList();
                            // The IP is updated only when exactly one registered printer has the
                            // same serial with a different IP; zero or several matches leave the
                            // list unchanged.
                            if (sameNoPrinterInOldList.Count() == 1)
                            {
                                sameNoPrinterInOldList.First().IpAddress = findPrinter.IpAddress;
                                bChangedIp = true;
                            }
                        }
                    }

                    // The changed list is saved to configuration first and then sent by
                    // SendRegList, which reloads it from configuration.
                    if (bChangedIp)
                    {
                        MpsConfigurationManager.SetPrinterInfos(_mPrinters);
                        await SendRegList();
                    }
                }
            }
        }


        /// <summary>
        /// Pings the printer again with the default timeout and reports it offline only when that
        /// ping fails; a printer that answers ping, for example after a refused connection, is not
        /// reported.
        /// </summary>
        private async Task<int> SendOfflineStatusToServer(PrinterMonitoringDataRequest mr)
        {
            var ret = 0;
            using Ping ping = new Ping();
            var pingReply = ping.Send(mr.IpAddress);
            if (pingReply.Status != IPStatus.Success)
            {
                await _deviceService.SetOffPrinterStatus(mr);
                ret = -1;
            }
            
            return ret;
        }

        /// <summary>
        /// The device serial prefers the client's device info; the third argument goes into Dumy
        /// and carries the printer serial, or null for a failure of the whole run.
        /// </summary>
        private async Task SendMonitoringErrorToServer(string exMessage, string exStackTrace, string? dumy)
        {
            var mpsSendingErrorData = new MpsSendingErrorData()
            {
                DeviceSerial = _deviceClient?.DeviceInfo?.SerialNo ?? _loginInfo.DeviceSerial,
                ExceptionMessage = exMessage,
                StackTrace = exStackTrace,
                Dumy = dumy
            };
            Logger?.LogInformation("MPS 오류 데이터를 전송 : " + JsonConvert.SerializeObject(mpsSendingErrorData));
            await _deviceService.SendMonitoringErrorToServer(mpsSendingErrorData);
        }

        /// <summary>
        /// Valid means at least one rule produced values, or none did and the printer is set to
        /// offline (10), which is sent as its offline status. A printer that already failed with a
        /// collection error (11) and has no values is not valid.
        /// </summary>
        private bool IsValidateBeforeSendToServer(PrinterMonitoringDataRequest mr)
        {
            // Without a PtlId the request cannot be matched to a rule set, so it never passes.
            if (mr.PtlId is null)
            {
                return false;
            }

            // Printer is alive
            if (mr.PrinterRuleResults.Exists(r => r.Result is { Count: > 0 }))
            {
                return true;
            }

            // Printer is offline(server policy, connection error)
            if (mr.Status != MonitoringPrinterStatus.ExceptionError)
            {
                mr.Status = MonitoringPrinterStatus.Offline;
                Logger?.LogInformation("Printer status offline: " + JsonConvert.SerializeObject(mr, LogJsonSettings));
                return true;
            }

            return false;
        }

        /// <summary>
        /// Fills Result for each entry already in PrinterRuleResults according to its rule's
        /// protocol and method; with no entries it does nothing. It runs synchronously, so the
        /// async HTTP calls are run on the thread pool and waited for inside the ForEach lambda.
        /// </summary>
        private void GetRuleMonitoringData(PrinterMonitoringDataRequest monitoringData)
        {
            // XML documents fetched for PtlId 2710 rules, keyed by URL, so several rules that read
            // the same page fetch it only once per call.
            var ptl2710Xmls = new Dictionary<string, string>();
            if (monitoringData.PrinterRuleResults.Count > 0)
            {
                monitoringData.PrinterRuleResults.ForEach(r =>
                {
                    var ruleInfo = r.PrinterRuleInfo;
                    if (ruleInfo.Protocol == RuleProtocol.P_SNMP)
                    {
                        List<KeyValuePair<string, string>>? data = null;
                        switch (ruleInfo.Method)
                        {
                            case RuleMethod.SNMP_GET:
                                // The maintenance-info rule code from MpsConstants and rules with
                                // BaseUrl "raw" keep the raw SNMP values; all other SNMP_GET rules
                                // get their hex values turned into ASCII.
                                if (ruleInfo.RuleCd == MpsConstants.BROTHER_MAINTENANCE_INFO || ruleInfo.BaseUrl == "raw")
                                {
                                    data = _snmpService.GetFromOids(monitoringData.IpAddress, new []{ruleInfo.Oid});
                                }
                                else
                                {
                                    data = _snmpService.GetConvertHexToASCIIFromOids(monitoringData.IpAddress,
                                        new[] { ruleInfo.Oid });
                                }
                                break;
                            case RuleMethod.SNMP_GETNEXT:
                                data = _snmpService.GetNextFromOids(monitoringData.IpAddress, new[] { ruleInfo.Oid });
                                break;
                        }
                        // A method other than SNMP_GET or SNMP_GETNEXT leaves data null, so Result
                        // becomes null and that rule counts as having no values during validation.
                        // Duplicate keys make ToDictionary throw, which the caller treats as a
                        // collection error.
                        r.Result = data?.ToDictionary(rr => rr.Key, rr =>  rr.Value);
                    }
                    else if (ruleInfo.Protocol == RuleProtocol.P_XML) // Http
                    {
                        if (monitoringData.PtlId == 2710)
                        {
                            var url = string.Format(ruleInfo.BaseUrl,
                                monitoringData.ModelName.Contains("GX") ? "https" : "http",
                                monitoringData.IpAddress);
                            var cannonXmlService = new CannonPrinterXmlService();
                            string? xml = null;
                            if (!ptl2710Xmls.ContainsKey(url))
                            {
                                xml = Task.Run(async () => await cannonXmlService.GetXml(url)).GetAwaiter().GetResult();
                                ptl2710Xmls.Add(url, xml);
                            }
                            else
                            {
                                xml = ptl2710Xmls[url];
                            }

                            // Values are read from the cached document with the rule's Oid used as
                            // the lookup path.
                            var data = cannonXmlService.GetXmlValues(xml, ruleInfo.Oid);
                            r.Result = data.ToDictionary(rr => rr.Key, rr => rr.Value);
                        }
                        else
                        {
                            // Other XML rules pick the scheme from the printer's IsSsl flag and
                            // pass the printer's web login settings along with the rule's
                            // namespaces.
                            var url = string.Format(ruleInfo.BaseUrl, monitoringData.IsSsl ? "https" : "http",
                                monitoringData.IpAddress);
                            var data = Task.Run(async () => await _printerXmlService.GetXmlValue(url,
                                    ruleInfo.Oid,
                                    ruleInfo.XmlNamespaces,
                                    monitoringData.IsAuth,
                                    monitoringData.AuthType,
                                    monitoringData.PrinterSiteUserId,
                                    monitoringData.PrinterSitePassword))
                                .GetAwaiter().GetResult();
                            r.Result = data.ToDictionary(rr => rr.Key, rr => rr.Value);
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Drops any property named PrinterSitePassword, whatever type declares it, from JSON
        /// written with LogJsonSettings.
        /// </summary>
        private sealed class SecretIgnoringContractResolver : DefaultContractResolver
        {
            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);
                if (member.Name == "PrinterSitePassword")
                {
                    // The property is still created but is never written, so reading the JSON back
                    // leaves it unset.
                    property.ShouldSerialize = _ => false;
                }
                return property;
            }
        }
    }
}
