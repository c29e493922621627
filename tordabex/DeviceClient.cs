/*
 * Drives one periodic cycle of an IoT agent. Run loads the device record and provisions it if
 * needed. For devices marked in use, it refreshes server settings, then on later ticks processes
 * server commands and sends monitoring data. IsIntervalExceeded gates each step by comparing
 * LastEventTimeLog timestamps with intervals from DeviceSettings, and treats missing settings as
 * always due. The first in-use tick only checks for registered printers and scans when there are
 * none.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Threading.Tasks;
using tordabex.Models;

namespace tordabex
{
    public class DeviceClient
    {
        private IoTDeviceInfo _deviceInfo;
        private readonly DeviceService _deviceService;
        private readonly ILogger _logger;
        /// <summary>
        /// _isBusy marks a Run in progress, and _isBusyCount counts calls skipped because of it.
        /// After five skips the next call runs even while busy: the count reaches 5, the sixth call
        /// sees 5 &lt; 5 as false, resets the count and proceeds.
        /// </summary>
        private bool _isBusy = false;
        private int _isBusyCount = 0;

        public MpsMonitoringManager MonitoringManager { get; private set; }
        public MpsCommandManager MpsCommandManager { get; private set; }

        public ILogger Logger => _logger;
        public IoTDeviceInfo DeviceInfo => _deviceInfo;
        public DeviceService DeviceService => _deviceService;
        public DeviceSettings DeviceSettings { get; set; }
        /// <summary>
        /// Each timestamp is set in UTC only after its step succeeds, so a failed step stays due
        /// and is retried on the next Run.
        /// </summary>
        public LastEventTimeLog LastEventTimeLog { get; private set; } = new LastEventTimeLog();

        /// <summary>
        /// Until this is cleared, Run stops after the printer check and never reaches commands or
        /// monitoring.
        /// </summary>
        private bool _isFirstRun = true;

        public DeviceClient(ILogger logger)
        {
            _deviceService = DeviceService.Instance;
            _logger = logger;
            MonitoringManager = new MpsMonitoringManager(this);
            _logger?.LogInformation("This is a DeviceClient start log message.");
        }

        /// <summary>
        /// Fills in the fields sent for provisioning: the first local IP (null when none is found),
        /// the MAC address, the OS version and the serial number from the login info. It also
        /// clears TnDeviceId and defaults DeviceType. It throws when the login info is missing; Run
        /// catches and logs this, leaving the device unprovisioned for the next attempt.
        /// </summary>
        private void InitializeDeviceInfo(IoTDeviceInfo deviceInfo)
        {
            var loginInfo = MpsConfigurationManager.GetLoginInfo();

            if (loginInfo == null)
            {
                throw new Exception("not found login info file");
            }

            deviceInfo.Ip = Utils.GetLocalIPs().FirstOrDefault();
            deviceInfo.MacAddress = Utils.MacAddress();
            deviceInfo.OsVersion = Environment.OSVersion.VersionString;
            deviceInfo.TnDeviceId = null;
            if (deviceInfo.DeviceType == null)
            {
                deviceInfo.DeviceType = Constants.Devicetype;
            }

            deviceInfo.SerialNo = loginInfo.DeviceSerial;
        }

        private async Task<DeviceSettings> MpsGetDeviceSettings()
        {
            DeviceClientRequest deviceClientRequest = new DeviceClientRequest
            {
                DeviceSerial = _deviceInfo.SerialNo,
                TnDeviceId = _deviceInfo.TnDeviceId
            };

            return await _deviceService.GetDeviceSettings(deviceClientRequest);
        }

        public async Task Run()
        {

            _logger?.LogInformation($"Start Run : {Environment.CurrentManagedThreadId}");

            if (this._isBusy && this._isBusyCount < 5)
            {
                _logger?.LogInformation($"Exit because of Busy Run : {Environment.CurrentManagedThreadId}");
                _isBusyCount++;
                return;
            }
            _isBusyCount = 0;
            this._isBusy = true;
            try
            {
                // Device info is read from configuration once and cached; it is replaced only
                // after provisioning succeeds.
                if (_deviceInfo == null)
                {
                    _deviceInfo = MpsConfigurationManager.GetDeviceInfo();
                }
                LogDebugInformation("장치정보 불러오기 : " + JsonConvert.SerializeObject(_deviceInfo));

                // Provisioning is retried on every Run until the stored record reports
                // Provisioned. The server result is saved and then read back, so the cached copy
                // matches the stored configuration.
                if (_deviceInfo?.Provisioned != true)
                {
                    try
                    {
                        InitializeDeviceInfo(_deviceInfo);
                        var deviceInfoResult = await _deviceService.DoDeviceProvision(_deviceInfo);

                        LogDebugInformation("장치 프로비저닝 결과 : " + JsonConvert.SerializeObject(_deviceInfo));

                        MpsConfigurationManager.SetDeviceInfo(deviceInfoResult);
                        _deviceInfo = MpsConfigurationManager.GetDeviceInfo();
                    }
                    catch (Exception ex)
                    {
                        Logger?.LogError("Error getting device provisioning: " + ex.Message);
                    }
                }

                // Devices whose UseYn is not "Y", including a null record, skip all remaining work
                // for this Run.
                if (_deviceInfo?.UseYn == "Y")
                {
                    // LOAD DEVICE SETTINGS
                    try
                    {
                        // With no settings loaded yet this is always due, so each Run keeps
                        // requesting settings until one request succeeds.
                        if (IsIntervalExceeded(IntervalConstants.SettingTimer))
                        {
                            DeviceClientRequest deviceClientRequest = new DeviceClientRequest
                            {
                                DeviceSerial = _deviceInfo.SerialNo,
                                TnDeviceId = _deviceInfo.TnDeviceId
                            };
                            LogDebugInformation("장치 설정 정보를 조회 : " + JsonConvert.SerializeObject(deviceClientRequest));
                            DeviceSettings = await _deviceService.GetDeviceSettings(deviceClientRequest);
                            LogDebugInformation("장치 설정 정보를 조회 결과: " + JsonConvert.SerializeObject(DeviceSettings));
                            LastEventTimeLog.LastDeviceSettingTime = DateTime.UtcNow;
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger?.LogError("Error getting device settings: " + ex.Message);
                    }

                    if (_isFirstRun)
                    {
                        try
                        {
                            LogDebugInformation("처음 실행일 경우 프린터 검색 및 검색 결과를 전송한다.");

                            //DEVICE REGISTERDPRINTER LIST
                            LogDebugInformation("장치에 등록된 프린터 조회 : " + JsonConvert.SerializeObject(_deviceInfo));

                            var registeredPrinters = await _deviceService.GetRegisteredPrintersByDevice(_deviceInfo);
                            LogDebugInformation("장치에 등록된 프린터 조회 결과 : " + JsonConvert.SerializeObject(registeredPrinters));

                            // A null result does not trigger a scan; only an empty list does.
                            if (registeredPrinters != null && registeredPrinters.Count == 0)
                            {
                                //CURRENTLY NO REGISTERD PRINTER
                                await MonitoringManager.ScanAndSyncToServer();
                            }
                        }
                        catch (Exception ex)
                        {
                            _logger?.LogError($"{ex.Message}:{ex.StackTrace}");
                        }
                        // The busy flag is cleared here because this early return bypasses the
                        // reset at the end of Run.
                        _isFirstRun = false;
                        this._isBusy = false;
                        return;
                    }

                    // Receive command
                    try
                    {
                        if (IsIntervalExceeded(1))
                        {
                            LogDebugInformation("명령 수신 및 명령 처리");
                            // The command manager is created on the first due check and reused on
                            // later runs.
                            if (MpsCommandManager == null)
                            {
                                MpsCommandManager = new MpsCommandManager(this);
                            }
                            await MpsCommandManager.ProcessCommands();
                            LastEventTimeLog.LastDeviceCommandTime = DateTime.UtcNow;
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger?.LogError("명령 수신 및 명령 처리: " + ex.Message);
                    }

                    //사용량 수집 및 전송
                    if (IsIntervalExceeded(IntervalConstants.MonitoringTimer))
                    {
                        LogDebugInformation("사용량 수집 및 전송");
                        // Monitoring has no inner try, so a failure here falls to the outer catch;
                        // _isBusy is still cleared because the reset comes after that catch.
                        await MonitoringManager.CollectAndSendMonitoringData(null);
                        LastEventTimeLog.LastMonitoringTime = DateTime.UtcNow;
                    }

                }
            }
            catch (Exception ex)
            {
                _logger?.LogError($"{ex.Message}: {ex.StackTrace}");
            }

            this._isBusy = false;
            _logger?.LogInformation($"End Run : {Environment.CurrentManagedThreadId}");
        }

        /// <summary>
        /// Returns whether a step is due. Each case is true first when DeviceSettings is null,
        /// which also keeps the MonitoringSettings access from running on a missing object. Unknown
        /// kinds return false.
        /// </summary>
        private bool IsIntervalExceeded(int intervalKind)
        {
            bool isInterval = false;
            switch (intervalKind)
            {
                case 1:
                    // A device whose RegDateTime is within the last 48 hours is always due for
                    // commands. For example, a device registered 10 hours ago has commands checked
                    // on every Run until 48 hours have passed.
                    isInterval = DeviceSettings == null || _deviceInfo.RegDateTime > (DateTime.UtcNow - TimeSpan.FromHours(48))
                        || DeviceSettings.MonitoringSettings.IsGetCommandIntervalExceeded(LastEventTimeLog.LastDeviceCommandTime);
                    break;
                case IntervalConstants.SettingTimer:
                    isInterval = DeviceSettings == null || DeviceSettings.MonitoringSettings.IsGetSettingsIntervalExceeded(LastEventTimeLog.LastDeviceSettingTime);
                    break;
                case IntervalConstants.MonitoringTimer:
                    isInterval = DeviceSettings == null || DeviceSettings.MonitoringSettings.IsCollectMonitoringDataIntervalExceeded(LastEventTimeLog.LastMonitoringTime);
                    break;

                default:
                    break;
            }
            return isInterval;

        }
        void LogDebugInformation(string message)
        {
        }

    }
}
