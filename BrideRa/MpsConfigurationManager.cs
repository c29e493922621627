/*
 * Keeps the agent's device record and version records as JSON files in a configuration folder, and
 * reads the newest log file as text. Every path is built from a base directory fixed once per
 * process, and the configuration folder is created on demand whenever a path in it is needed, so
 * callers never create it first. Readers swallow errors: device info falls back to null and
 * version info to a fresh default object, while writers overwrite the whole file and let IO errors
 * propagate.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using BrideRa.Models;
using Newtonsoft.Json;

namespace BrideRa
{
    /// <summary>
    /// Static helpers for the agent's local JSON files. All of them live in galrotix\conf, one
    /// level above the application base directory.
    /// </summary>
    public class MpsConfigurationManager
    {

        
        /// <summary>
        /// Computed once per process; the ".." stays in the string and is resolved by the file
        /// system when a derived path is opened.
        /// </summary>
        private static readonly string _baseDirectory = AppDomain.CurrentDomain.BaseDirectory + "\\..\\";
        public static string GalrotixAgentBaseDirectory
        {
            get
            {
                return _baseDirectory;
            }
        }

        /// <summary>
        /// tnboxagent 클라이언트 설정 정보
        /// </summary>
        private const String DeviceInfoFileName = "deviceInfo.json";
        private const String PrinterInfoFileName = "printerInfos.json";
        private const String UpdateVersionInfoFileName = "versions.json";
        private const string InstallerVersionFileName = "installerversion.json";

        #region #####  File System 정보 ######
        /// <summary>
        /// Checks for and creates the folder on every call; CreateDirectory also creates any
        /// missing parent folders.
        /// </summary>
        private static string GetConfigurationFolder()
        {
            string strConfFolder = GalrotixAgentBaseDirectory + "galrotix\\conf";

            if (!Directory.Exists(strConfFolder))
            {
                Directory.CreateDirectory(strConfFolder);
            }

            return strConfFolder;
        }

        /// <summary>
        /// Only builds the path and does not create the folder; a separator is inserted after the
        /// base directory string, which already ends in a backslash.
        /// </summary>
        public static string GetLogFolder()
        {
            return $"{GalrotixAgentBaseDirectory}{Path.DirectorySeparatorChar}logs";
        }

        /// <summary>
        /// Throws if the file is missing, since no fallback is applied here.
        /// </summary>
        public static string GetConfigInfo(string configFileName)
        {
            return File.ReadAllText(Path.Combine(GetConfigurationFolder(), configFileName));
        }

        /// <summary>
        /// Creates the named file or replaces its whole content with the given text.
        /// </summary>
        public static void SetConfigInfo(string configFileName, string jsonData)
        {
            var configPath = Path.Combine(GetConfigurationFolder(), configFileName);

            File.WriteAllText(configPath, jsonData);
        }
            
        public static string ReadMaxLogFile(string path, string startWithFileName)
        {

            // Returns null when the folder is missing, when no file matches, or when the matching
            // file is empty.
            if (Directory.Exists(path))
            {
                // Only files directly inside a folder named logs whose names start with the prefix
                // pass the filter. The second orderby sorts again by length, and the sort is
                // stable, so ties keep the descending name order: of app.log, app.log.9 and
                // app.log.10 it picks app.log.10.
                var fileList = from f in Directory.GetFiles(path)
                               where f.Contains(string.Format("logs{0}{1}", Path.DirectorySeparatorChar, startWithFileName))
                               orderby f descending
                               orderby f.Length descending
                               select f;

                var targetLogFile = fileList.FirstOrDefault();

                string lines = null;

                if (targetLogFile != null)
                {
                    // ReadWrite sharing lets the file be read while a logger still holds it open
                    // for writing.
                    using (FileStream fs = File.Open(targetLogFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        byte[] buffer = new byte[1024];
                        // The decoder keeps the bytes of a character split across two reads.
                        Decoder decoder = new UTF8Encoding(true).GetDecoder();
                        int readCount;

                        // Reads 1024 bytes at a time and appends the decoded text; concatenating
                        // onto the initial null simply yields the first chunk.
                        while ((readCount = fs.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            char[] chars = new char[decoder.GetCharCount(buffer, 0, readCount)];
                            lines += new string(chars, 0, decoder.GetChars(buffer, 0, readCount, chars, 0));
                        }
                    }
                    return lines;
                }
                return null;
            }
            return null;
        }
        #endregion

        #region ##### 클라이언트 설정정보  ######
        /// <summary>
        /// Overwrites deviceInfo.json with compact JSON using the JsonProperty key names.
        /// </summary>
        public static void SetDeviceInfo(IoTDeviceInfo deviceInfo)
        {
            var strJsonData = JsonConvert.SerializeObject(deviceInfo);

            var configPath = Path.Combine(GetConfigurationFolder(), DeviceInfoFileName);

            File.WriteAllText(configPath, strJsonData);
        }

        /// <summary>
        /// Any failure, such as a missing file or malformed JSON, yields null, as does a file
        /// holding the literal null.
        /// </summary>
        public static IoTDeviceInfo GetDeviceInfo()
        {
            try
            {
                return JsonConvert.DeserializeObject<IoTDeviceInfo>(File.ReadAllText(Path.Combine(GetConfigurationFolder(), DeviceInfoFileName)));
            }
            catch
            {
            }
            return null;
        }
        #endregion
        /// <summary>
        /// Falls back to InitializeVersionInfo when versions.json is missing, unreadable or holds
        /// null; the default is not written to disk, so it is rebuilt on each call until
        /// SetCurrentVersionInfos saves one.
        /// </summary>
        public static UpdateVersionInfo GetCurrentVersionInfo()
        {
            
            UpdateVersionInfo versions = null;
            try
            {
                versions = JsonConvert.DeserializeObject<UpdateVersionInfo>(File.ReadAllText(Path.Combine(GetConfigurationFolder(), UpdateVersionInfoFileName)));
            }
            catch
            {
                
            }

            return versions ?? InitializeVersionInfo();
        }

        /// <summary>
        /// Same fallback as GetCurrentVersionInfo, but reading installerversion.json.
        /// </summary>
        public static UpdateVersionInfo GetInstallerVersion()
        {

            UpdateVersionInfo versions = null;
            try
            {
                versions = JsonConvert.DeserializeObject<UpdateVersionInfo>(File.ReadAllText(Path.Combine(GetConfigurationFolder(), InstallerVersionFileName)));
            }
            catch
            {

            }

            return versions ?? InitializeVersionInfo();
        }

        /// <summary>
        /// Returns a new object on each call, so callers may change it freely; DeviceSerial,
        /// DownloadUrl, TnDeviceId, FileType and IsStart stay at their defaults.
        /// </summary>
        public static UpdateVersionInfo InitializeVersionInfo()
        {
            return new UpdateVersionInfo()
            {
                AppType = "ZIP",
                AppName = "GalroTixMpsMonitoringAgentService",
                ServiceName = "GalroTixMpsMonitoringAgentService",
                DeviceType = "PS",
                Version = "3.0.0.8"
            };
        }

        /// <summary>
        /// Overwrites versions.json, which GetCurrentVersionInfo reads back.
        /// </summary>
        public static void SetCurrentVersionInfos(UpdateVersionInfo updateVersions)
        {
            var strJsonData = JsonConvert.SerializeObject(updateVersions);

            var configPath = Path.Combine(GetConfigurationFolder(), UpdateVersionInfoFileName);

            File.WriteAllText(configPath, strJsonData);
        }
    }
}
