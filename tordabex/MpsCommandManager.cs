/*
 * Polls the server for the commands queued for this device, runs each one against a printer or
 * against the agent itself, and reports a result per command back to the server. ProcessCommands
 * fetches the list through DeviceService and hands each MpsCommand to ProcessCommand.
 * ProcessCommand switches on the numeric code, and every branch except an enable or disable
 * command with no IP ends in SendCmdResult with CmdStatusEnd. Printer actions go out over SNMP
 * through SnmpService or as XML over HTTP through PrinterXmlService, while configuration and log
 * commands go through MpsConfigurationManager.
 */
using Lextm.SharpSnmpLib;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using tordabex.Models;

namespace tordabex
{
    public class MpsCommandManager
    {
        /// <summary>
        /// Result codes sent as CommandResult.Result; nothing here produces any other value.
        /// </summary>
        public const int CmdResultOk = 1;
        public const int CmdResultFail = 0;

        /// <summary>
        /// Status codes for CommandResult.Status; the code here only ever reports CmdStatusEnd.
        /// </summary>
        public const int CmdStatusReq = 1;
        public const int CmdStatusProc = 2;
        public const int CmdStatusEnd = 3;

        /// <summary>
        /// None of these codes has a case in ProcessCommand, so such a command reaches the default
        /// branch and is reported as Ok with the text "Not found command code".
        /// </summary>
        public const int CmdHeadSort = 1;
        public const int CmdHeadClean = 2;
        public const int CmdLineFeed = 3;
        public const int CmdTestPage = 4;
        public const int CmdPrinterRestart = 6;

        /// <summary>
        /// Shares the value 100 with CmdPrinterAdd, so the two could never both be case labels in
        /// one switch.
        /// </summary>
        public const int CmdFwPtlStart = 100;

        // FW 프린터 관련 프로토콜 추가.
        public const int CmdPrinterAdd = 100;
        public const int CmdPrinterDel = 101;
        public const int CmdPrinterUpt = 102;
        // FW 프린터 관련 프로토콜 추가.

        public const int CmdFwPtlEnd = 104;

        public const int CmdPrinterReglist = 105;

        //GalroTix DXII PS 전용 프로토콜 시작.
        public const int CmdDisablePrinter = 300;
        public const int CmdEnablePrinter = 301;
        /// <summary>
        /// ProcessCommand routes 302 and 303 down the same path, so what the printer receives
        /// depends only on the Base64 data in the command, not on which of the two codes was sent.
        /// </summary>
        public const int CmdEnablePrinterWithConfig = 302;
        public const int CmdDisablePrinterWithConfig = 303;
        public const int CmdSearchPrinter = 304;
        public const int CmdPrinterAdd3 = 305;
        public const int CmdPrinterDel3 = 306;
        public const int CmdPrinterUpt3 = 307;
        public const int CmdGetMonitoringData3 = 310;
        //GalroTix DXII PS 전용 프로토콜 끝.

        //에이전트 설정 가져오기 및 변경
        public const int CmdGetConfig = 401;
        public const int CmdSetConfig = 402;
        //에이전트 설정 가져오기 및 변경
        public const int CmdGetMonitoringLog = 411;
        public const int CmdGetUpdateLog = 412;
        /// <summary>
        /// Has no case in ProcessCommand, so it falls to the default branch.
        /// </summary>
        public const int CmdGetAppLog = 413;
        public const int CmdMgrSnmpAll = 901;

        VersionCode _snmpVersion;

        DeviceService _deviceService;
        PrinterXmlService _printerXmlService;
        SnmpService _snmpService;
        MpsMonitoringManager _mpsMonitoringManager;

        /// <summary>
        /// Set to UTC time at the end of every ProcessCommands run, including a run where the
        /// server returned no list.
        /// </summary>
        DateTime _lastExecutedTime;

        readonly ILogger _logger;
        readonly DeviceClient _deviceClient;

        // Backgroud에서 처리할 Queue.
        List<CommandResponse> _cmdResponses = new List<CommandResponse>();

        /// <summary>
        /// Takes the monitoring manager and logger from the DeviceClient, so monitoring triggered
        /// by commands shares that client's state. DeviceService comes from its shared Instance,
        /// while the SNMP and XML services are new for each manager.
        /// </summary>
        public MpsCommandManager(DeviceClient deviceClient)
        {
            _deviceClient = deviceClient;
            _mpsMonitoringManager = deviceClient.MonitoringManager;
            _deviceService = DeviceService.Instance;
            _snmpService = new SnmpService();
            _printerXmlService = new PrinterXmlService();

            _logger = deviceClient.Logger;
        }

        public void RemotePrinterCommand()
        {

        }

        /// <summary>
        /// Runs one poll cycle: fetch, execute in order, record the time. Exceptions never leave
        /// this method.
        /// </summary>
        public async Task ProcessCommands()
        {
            // 서버에 요청해서 명령어를 가져옴.
            // 가져온 명령어 수행 필요시 SnmpService 서비스 이용.
            // 명령어 수행 이력을 서비스로 업로드.

            _logger?.LogInformation("장치에 전송된 명령 조회 : " + JsonConvert.SerializeObject(_deviceClient.DeviceInfo));
            var commands = await _deviceService.GetCommands(_deviceClient.DeviceInfo);
            _logger?.LogInformation("장치에 전송된 명령 조회 결과 : " + JsonConvert.SerializeObject(commands));

            // A null list means there is nothing to run, but the poll time is still recorded.
            if (commands == null)
            {
                _lastExecutedTime = DateTime.UtcNow;
                return;
            }

            try
            {
                // Commands run strictly one after another in the order the server returned them,
                // each awaited before the next starts.
                foreach (MpsCommand cmd in commands)
                {
                    try
                    {
                        await ProcessCommand(cmd);
                    }
                    catch (Exception e)
                    {
                        // The stack trace, not the message, goes back as result data. The rethrow
                        // then ends the loop through the outer catch, so later commands in the
                        // same batch are neither run nor reported in this cycle.
                        await SendCmdResult(cmd, CmdStatusEnd, CmdResultFail, e.StackTrace);
                        _logger?.LogError($"ProcessCommands - {cmd.Cmd}  : { e.Message}");
                        throw;
                    }
                }
            }
            catch (Exception e)
            {
                // Logged and swallowed, so a failed command never reaches the caller.
                _logger?.LogError("ProcessCommands : " + e.Message);
            }
            _lastExecutedTime = DateTime.UtcNow;

        }

        /// <summary>
        /// Dispatches one command by its code. The serial number and IP come from the command
        /// itself, and each case sends its own result. Exceptions propagate to ProcessCommands,
        /// which reports them as Fail.
        /// </summary>
        public async Task ProcessCommand(MpsCommand cmd)
        {

            _logger.LogInformation($"ProcessCommand:Start...\r\n");
            int type = cmd.Cmd;
            string printerSerial = cmd.PrinterSerialNo;
            string ipAddress = cmd.PrinterIp;

            _logger.LogInformation($"ProcessCommand:CommandType:{type}\r\n");
            switch (type)
            {
                case CmdGetMonitoringData3:
                    // Looks up the printer currently answering at the command's IP.
                    PrinterInfo printerInfo = await Utils.GetPrinter(_snmpService, _deviceService, ipAddress);
                    // The command's serial must match the printer found. For example, command
                    // serial A1 and printer serial A1 runs monitoring for just that printer, while
                    // a printer reporting B2 skips monitoring.
                    if (printerInfo != null && printerInfo.SerialNo.Equals(printerSerial))
                    {
                        await _mpsMonitoringManager.MpsMonitoringServiceAsync(new List<PrinterInfo> { printerInfo });
                        await SendCmdResult(cmd, CmdStatusEnd, CmdResultOk);
                    }
                    else
                    {
                        // A mismatch or an absent printer is still reported as Ok and only the
                        // text differs. With no printer, printerInfo?.SerialNo concatenates as an
                        // empty string.
                        await SendCmdResult(cmd, CmdStatusEnd, CmdResultOk, "Different Serial Printer : " + printerInfo?.SerialNo);
                    }
                    
                    break;
                case CmdMgrSnmpAll:
                    //특정 장치로부터 동적인 SNMP Data Walk하여 서버로 전송
                    await ProcessCollectSnmpData(cmd, ipAddress);
                    break;
                case CmdEnablePrinterWithConfig:
                case CmdDisablePrinterWithConfig:
                    // With no IP, nothing is sent to the printer and no result is reported for
                    // this command.
                    if (ipAddress != null)
                    {
                        await EnableOrDisablePrinter(cmd.Data, ipAddress);
                        await SendCmdResult(cmd, CmdStatusEnd, CmdResultOk);
                    }
                    break;
                case CmdSearchPrinter:
                    await _mpsMonitoringManager.ScanAndSyncToServer();
                    await SendCmdResult(cmd, CmdStatusEnd, CmdResultOk, null);
                    //DXII PS 장치 하위 네트워크에 연결된 프린터 IP 스캔 및 서버 Sync.
                    break;
                case CmdGetConfig:
                    {
                        // GetConfigurationInfo folds any failure into the tuple, so this branch
                        // itself does not throw.
                        var configInfo = GetConfigurationInfo(cmd);
                        await SendCmdResult(cmd, CmdStatusEnd, configInfo.Result, configInfo.ConfigData);
                    }
                    break;

                case CmdSetConfig:
                    {
                        // SetConfigurationInfo sends its own result, so none is sent here.
                        await SetConfigurationInfo(cmd);

                    }
                    break;
                case CmdGetMonitoringLog:
                    {
                        // The name uses the local date, not UTC. If GetLogContent finds no
                        // matching file, null data is still reported as Ok.
                        var logFileName = $"agentlog-{DateTime.Now.Date:yyyy-MM-dd}.log";
                        var logData = GetLogContent(logFileName);
                        await SendCmdResult(cmd, CmdStatusEnd, CmdResultOk, logData);
                    }
                    break;

                case CmdGetUpdateLog:
                    {
                        var logFileName = $"updatelog-{DateTime.Now.Date:yyyy-MM-dd}.log";
                        var logData = GetLogContent(logFileName);
                        await SendCmdResult(cmd, CmdStatusEnd, CmdResultOk, logData);
                    }
                    break;
                default:
                    await SendCmdResult(cmd, CmdStatusEnd, CmdResultOk, "Not found command code");
                    break;
            }

        }

        /// <summary>
        /// Returns the text of the matching file in the log folder, null when none matches, or the
        /// error text when reading fails. The caller reports any of these three as Ok. The name is
        /// lowercased because ReadMaxLogFile matches paths case-sensitively.
        /// </summary>
        public string GetLogContent(string fileName)
        {
            try
            {

                return MpsConfigurationManager.ReadMaxLogFile(MpsConfigurationManager.GetLogFolder(), fileName.ToLower());
            }
            catch (Exception e)
            {
                var msg = $"GetLogContent;{e.Message} => {e.StackTrace}";
                _logger.LogError(msg);
                return msg;
            }
        }

        /// <summary>
        /// Writes a configuration file named in the command's JSON data and reports Ok with an
        /// empty string, or Fail with the stack trace.
        /// </summary>
        private async Task SetConfigurationInfo(MpsCommand cmd)
        {
            var errMsg = string.Empty;
            var result = CmdResultOk;

            try
            {
                // A FileName resolving outside the conf folder makes GetConfigFilePath throw,
                // which lands here as a Fail result.
                var configInfo = JsonConvert.DeserializeObject<CmdConfigInfo>(cmd.Data);
                MpsConfigurationManager.SetConfigInfo(configInfo.FileName, configInfo.ConfigInfoData);
            }
            catch (Exception e)
            {
                errMsg = e.StackTrace;
                result = CmdResultFail;
            }

            await SendCmdResult(cmd, CmdStatusEnd, result, errMsg);
        }

        /// <summary>
        /// Reads a configuration file named in the command's JSON data. It returns the file text
        /// with Ok, or the stack trace with Fail when deserializing, resolving or reading fails.
        /// </summary>
        private (string ConfigData, int Result) GetConfigurationInfo(MpsCommand cmd)
        {
            string strResult;
            var intResult = CmdResultOk;

            try
            {
                var configInfo = JsonConvert.DeserializeObject<CmdConfigInfo>(cmd.Data);
                strResult = MpsConfigurationManager.GetConfigInfo(configInfo.FileName);

            }
            catch (Exception e)
            {
                strResult = e.StackTrace;
                intResult = CmdResultFail;
            }

            return (strResult, intResult);
        }

        /// <summary>
        /// HeadSort, HeadClean and PrintTestPage each send a fixed XML body to an endpoint on the
        /// printer over plain HTTP. ProcessCommand has no case that calls them.
        /// </summary>
        public async Task HeadSort(string ipAddress)
        {
            string address = $"http://{ipAddress}/Calibration/Session";
            string data = @"<cal:CalibrationState xmlns:cal=""http://www.hp.com/schemas/imaging/con/cnx/markingagentcalibration/2009/04/08"" xmlns:copy=""http://www.hp.com/schemas/imaging/con/copy/2008/07/07"" xmlns:dd=""http://www.hp.com/schemas/imaging/con/dictionaries/1.0/"" xmlns:dd3=""http://www.hp.com/schemas/imaging/con/dictionaries/2009/04/06"" xmlns:fw=""http://www.hp.com/schemas/imaging/con/firewall/2011/01/05"">Printing</cal:CalibrationState>";
            await _printerXmlService.SendXmlPostData(address, data);
        }
        public async Task HeadClean(string ipAddress)
        {
            string address = $"http://{ipAddress}/DevMgmt/InternalPrintDyn.xml";
            string data = @"<ipdyn:InternalPrintDyn xmlns:ipdyn=""http://www.hp.com/schemas/imaging/con/ledm/internalprintdyn/2008/03/21"" xmlns:copy=""http://www.hp.com/schemas/imaging/con/copy/2008/07/07"" xmlns:dd=""http://www.hp.com/schemas/imaging/con/dictionaries/1.0/"" xmlns:dd3=""http//www.hp.com/schemas/imaging/con/dictionaries/2009/04/06"" xmlns:fw=""http://www.hp.com/schemas/imaging/con/firewall/2011/01/05""><ipdyn:JobType>cleaningPage</ipdyn:JobType></ipdyn:InternalPrintDyn>";
            await _printerXmlService.SendXmlPostData(address, data);
        }
        public async Task PrintTestPage(string ipAddress)
        {
            string address = $"http://{ipAddress}/DevMgmt/InternalPrintDyn.xml";
            string data = @"<ipdyn:InternalPrintDyn xmlns:ipdyn=""http://www.hp.com/schemas/imaging/con/ledm/internalprintdyn/2008/03/21"" xmlns:copy=""http://www.hp.com/schemas/imaging/con/copy/2008/07/07"" xmlns:dd=""http://www.hp.com/schemas/imaging/con/dictionaries/1.0/"" xmlns:dd3=""http://www.hp.com/schemas/imaging/con/dictionaries/2009/04/06"" xmlns:fw=""http://www.hp.com/schemas/imaging/con/firewall/2011/01/05""><ipdyn:JobType>pqDiagnosticsPage</ipdyn:JobType></ipdyn:InternalPrintDyn>";
            await _printerXmlService.SendXmlPostData(address, data);
        }

        public async Task EnableOrDisablePrinter(string cmdData, string ipAddress)
        {
            // Invalid Base64 throws FormatException, which ProcessCommands reports as Fail.
            var dataBytes = Convert.FromBase64String(cmdData);
            var data = Encoding.UTF8.GetString(dataBytes);
            var address = $"http://{ipAddress}/DevMgmt/NetAppsDyn.xml";
            // Uses PUT, unlike the POST requests of the methods above.
            await _printerXmlService.SendXmlPutData(address, data);
        }

        /// <summary>
        /// Builds a CommandResult that pairs the command id with this device's serial number and
        /// the printer serial, then uploads it. When the client has no DeviceInfo yet, the result
        /// is dropped without logging.
        /// </summary>
        public async Task SendCmdResult(MpsCommand cmd, int status, int result, string resultData = null)
        {
            if (_deviceClient.DeviceInfo != null)
            {
                CommandResult commandResult = new CommandResult
                {
                    CommandId = cmd.CmdId,
                    DeviceSerial = _deviceClient.DeviceInfo.SerialNo,
                    PrinterSerial = cmd.PrinterSerialNo,
                    Status = status, Result = result, ResultData = resultData
                };

                _logger?.LogInformation("장치 명령 처리 결과를 전송 : " + JsonConvert.SerializeObject(commandResult));
                await _deviceService.SetCommandResult(commandResult);
            }
        }

        private async Task ProcessCollectSnmpData(MpsCommand cmd, string ipAddress)
        {
            // The walk runs synchronously on this thread, and its whole result is serialized to
            // JSON as the result data.
            var snmpData = _snmpService.GetSnmpWalk(ipAddress);
            await SendCmdResult(cmd, CmdStatusEnd, CmdResultOk, JsonConvert.SerializeObject(snmpData));
        }

    }
}
