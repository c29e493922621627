/*
 * Checks a remote endpoint for a newer build of the monitoring agent and installs it.
 * OnScheduledTimedEvent reloads device and version data, posts the current version to the update
 * endpoint and passes any reply to ProcessSuccessResponse. That method installs only a strictly
 * higher version: ProcessDownload fetches the package into a download folder and extracts ZIP
 * packages, then UpdateDownloadedFiles stops the agent service, moves the files over the base
 * directory and restarts the service. The stored version is rewritten only after a successful
 * move, so a failed install is tried again on the next check.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Threading.Tasks;
using BrideRa;
using BrideRa.Models;

namespace BrivoLin
{
    public class UpdateManager
    {
        private readonly ILogger _logger;


        /// <summary>
        /// Set at the start of each check and read later by ProcessSuccessResponse, which updates
        /// and persists it after an install.
        /// </summary>
        private UpdateVersionInfo _currentVersion;
        private IoTDeviceInfo _deviceInfo;
        private DeviceHttpService _deviceHttpService;

        /// <summary>
        /// This is read once, when the type is initialised, so a change to the environment variable
        /// needs a restart to take effect.
        /// </summary>
        private static readonly string BaseUrl = Environment.GetEnvironmentVariable("GALROTIX_UPDATE_URL") ?? "https://api2.collector.galrotix.example/api/v3/iotdeviceupdate";
        public const string GetUpdateUrl = "/getUpdateInfo";
        
        private const string ServiceName = "GalrotixMpsMonitoringAgentService";


        public UpdateManager(ILogger logger)
        {
            _deviceInfo = MpsConfigurationManager.GetDeviceInfo();
            _deviceHttpService = new DeviceHttpService(BaseUrl, null);
            _logger = logger;
        }

        /// <summary>
        /// Device info is reloaded on every call, so changes to the configuration are picked up
        /// without a restart. All exceptions are logged here instead of thrown, because the timer
        /// handler and OnStart do not observe them.
        /// </summary>
        public async Task OnScheduledTimedEvent()
        {
            try
            {
                _deviceInfo = MpsConfigurationManager.GetDeviceInfo();
                if (_deviceInfo == null)
                {
                    return;
                }

                if (!string.IsNullOrEmpty(_deviceInfo.SerialNo))
                {
                    _currentVersion = MpsConfigurationManager.GetCurrentVersionInfo();
                    // A missing device id is sent as 0.
                    _currentVersion.TnDeviceId = _deviceInfo.TnDeviceId.GetValueOrDefault();
                    _currentVersion.DeviceSerial = _deviceInfo.SerialNo;


                    _logger.LogInformation("currentVersions: " + JsonConvert.SerializeObject(_currentVersion));
                    var updateInfo = await GetUpdateVersionInfos(_currentVersion);
                    // A reply body of "null", or an empty one, deserializes to null, and that is
                    // treated as no update.
                    if (updateInfo != null)
                    {
                        _logger.LogInformation($"==> There are new version to update: {updateInfo}");
                        await ProcessSuccessResponse(updateInfo);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("OnScheduledTimedEvent: " + ex.Message);
            }
        }


        private async Task ProcessSuccessResponse(UpdateVersionInfo updateVersionInfo)
        {
            string baseDir = MpsConfigurationManager.GalrotixAgentBaseDirectory;

            // Version compares each component as a number, so "1.2.10" is newer than "1.2.9",
            // unlike a string comparison. A version string that does not parse throws here,
            // outside the inner try, and is logged by OnScheduledTimedEvent.
            if (_currentVersion == null || new Version(_currentVersion.Version) < new Version(updateVersionInfo.Version))
            {
                try
                {
                    string downloadFullPath = await ProcessDownload(updateVersionInfo, baseDir);
                    if (UpdateDownloadedFiles(baseDir, new DirectoryInfo(downloadFullPath)))
                    {
                        _currentVersion.Version = updateVersionInfo.Version;
                        MpsConfigurationManager.SetCurrentVersionInfos(_currentVersion);
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError("Error occurs while updating " + updateVersionInfo.AppName + " : " + ex.Message + " : " + ex.StackTrace);
                }
            }
        }

        private async Task<string> ProcessDownload(UpdateVersionInfo updateInfo, string baseDir)
        {
            // baseDir is joined to "\download\" as plain text. A DownloadUrl ending in
            // "/agent.zip" gives baseDir\download\agent.zip, and its folder baseDir\download
            // becomes the extraction target.
            string downloadFileFullName = baseDir + @"\download\" + Path.GetFileName(updateInfo.DownloadUrl);
            string downloadDirectoryName = Path.GetDirectoryName(downloadFileFullName);

            if (!Directory.Exists(downloadDirectoryName))
            {
                Directory.CreateDirectory(downloadDirectoryName);
            }

            await DownloadFile(updateInfo.DownloadUrl, downloadFileFullName);

            try
            {
                // Only an AppType of exactly "ZIP" is extracted. Any other package stays in the
                // download folder as downloaded.
                if ("ZIP".Equals(updateInfo.AppType))
                {
                    System.IO.Compression.ZipFile.ExtractToDirectory(downloadFileFullName, downloadDirectoryName);
                    File.Delete(downloadFileFullName);
                }
            }
            catch
            {
                if (Directory.Exists(downloadDirectoryName))
                {
                    Directory.Delete(downloadDirectoryName, true);
                }

                if (!Directory.Exists(downloadDirectoryName))
                {
                    Directory.CreateDirectory(downloadDirectoryName);
                }

                await DownloadFile(updateInfo.DownloadUrl, downloadFileFullName);

                if ("ZIP".Equals(updateInfo.AppType))
                {
                    System.IO.Compression.ZipFile.ExtractToDirectory(downloadFileFullName, downloadDirectoryName);
                    File.Delete(downloadFileFullName);
                }
            }

            _logger.LogInformation("DownloadUrl: " + updateInfo.DownloadUrl + ", CopyToFile: " + downloadFileFullName);
            // The folder is returned, not the file, because UpdateDownloadedFiles moves the
            // folder's whole contents.
            return downloadDirectoryName;
        }


        public async Task<UpdateVersionInfo> GetUpdateVersionInfos(UpdateVersionInfo updateVersionInfo)
        {
            string json = await _deviceHttpService.DoPost(BaseUrl + GetUpdateUrl, updateVersionInfo);
            return JsonConvert.DeserializeObject<UpdateVersionInfo>(json);
        }


        public async Task DownloadFile(string url, string copyToPath)
        {
            await _deviceHttpService.HttpGetLargeFile(url, copyToPath);
        }

        /// <summary>
        /// The cutoff is the digits of the date three days ago followed by "000". Every digit in a
        /// file name is joined and compared as one number, so a name made of a date and a
        /// three-digit counter is deleted when its date is older than the cutoff date. A name with
        /// no digits makes double.Parse throw.
        /// </summary>
        private void DeleteLogsFiles(string path)
        {
            DateTime dateTime = DateTime.Now;
            dateTime = dateTime.AddDays(-3);

            string oldSuffix = dateTime.ToString("yyyyMMdd") + "-000";

            string digitFilterSuffix = String.Join("", oldSuffix.ToCharArray().Where(Char.IsDigit));

            _logger.LogInformation("path:" + path + ",digitFilterSuffix:" + digitFilterSuffix + "");
            foreach (string file in Directory.GetFiles(path))
            {
                string digitFileName = String.Join("", Path.GetFileName(file).ToCharArray().Where(Char.IsDigit));
                _logger.LogInformation("digitFileName:" + digitFileName + "");

                if (double.Parse(digitFileName) < double.Parse(digitFilterSuffix))
                {
                    File.Delete(file);
                    _logger.LogInformation("Deleted fileName:" + file + "");
                }
            }
        }

        /// <summary>
        /// This acts only when the service is Stopped, and it waits with no timeout until the
        /// service is Running. Pending states are left alone.
        /// </summary>
        public static void StartService(string serviceName)
        {
            using ServiceController serviceController = new ServiceController()
            {
                ServiceName = serviceName
            };

            if (serviceController.Status == ServiceControllerStatus.Stopped)
            {
                serviceController.Start();
                serviceController.WaitForStatus(ServiceControllerStatus.Running);
            }
        }

        /// <summary>
        /// Mirrors StartService: it acts only on a Running service and waits with no timeout for
        /// Stopped.
        /// </summary>
        private static void StopService(string serviceName)
        {
            using ServiceController serviceController = new ServiceController()
            {
                ServiceName = serviceName
            };

            if (serviceController.Status == ServiceControllerStatus.Running)
            {
                serviceController.Stop();
                serviceController.WaitForStatus(ServiceControllerStatus.Stopped);
            }
        }

        /// <summary>
        /// The agent is stopped first so that its files can be replaced. Top-level files go to
        /// baseDirectory plus the file name with no separator added, so baseDirectory must end in
        /// one. The agent is restarted whether or not the move succeeded, and the result tells the
        /// caller whether to persist the new version.
        /// </summary>
        private bool UpdateDownloadedFiles(string baseDirectory, DirectoryInfo downloadDir)
        {
            bool isSuccess = true;

            try
            {
                StopService(ServiceName);


                foreach (FileInfo newFile in downloadDir.GetFiles())
                {
                    try
                    {
                        string moveToFileName = baseDirectory + newFile.Name;
                        if (File.Exists(moveToFileName))
                        {
                            File.Delete(moveToFileName);
                        }
                        newFile.MoveTo(moveToFileName);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError("Failed MoveTo: " + ex.Message + " : " + ex.StackTrace);
                        // Rethrowing stops the loop at the first failed file. Files already moved
                        // stay in place, and the outer catch reports failure.
                        throw;
                    }
                }

                MoveDirectory(downloadDir.FullName, baseDirectory);
            }
            catch (Exception ex)
            {
                isSuccess = false;
                _logger.LogError("Failed to update core in Windows: " + ex.Message + " : " + ex.StackTrace);
            }

            StartService(ServiceName);

            return isSuccess;
        }

        private void MoveDirectory(string source, string target)
        {
            // Trimming makes the Replace below match. With source "C:\base\download\", the
            // subfolder "C:\base\download\lib" maps to "C:\base\lib".
            var sourcePath = source.TrimEnd('\\', ' ');
            var targetPath = target.TrimEnd('\\', ' ');
            foreach (var dir in Directory.GetDirectories(sourcePath))
            {
                string newTarget = dir.Replace(sourcePath, targetPath);
                if (!Directory.Exists(newTarget))
                    Directory.CreateDirectory(newTarget);

                foreach (var f in Directory.GetFiles(dir))
                {
                    string newFile = Path.Combine(newTarget, Path.GetFileName(f));
                    if (File.Exists(newFile))
                    {
                        File.Delete(newFile);
                    }
                    File.Move(f, newFile);
                }

                // Files in this subfolder are moved before recursing, so each deeper level is
                // handled the same way.
                MoveDirectory(dir, newTarget);
            }

            // The source is removed only when no files are left at its top level. The recursive
            // delete also clears the now-empty subfolders.
            if (Directory.Exists(sourcePath) && Directory.GetFiles(sourcePath).Length == 0)
            {
                Directory.Delete(sourcePath, true);
            }
        }
    }
}
