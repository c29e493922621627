/*
 * Reads and writes the agent's JSON state files in a galrotix/conf folder under the application
 * base directory, and reads log files from a logs folder beside it. Each call rebuilds the conf
 * path through GetConfigurationFolder, which creates the folder when it is missing, so nothing is
 * cached between calls. The getters catch read and parse failures and return a default or null,
 * while the setters overwrite the whole file and let I/O errors reach the caller. GetConfigInfo
 * and SetConfigInfo take a file name from outside, so they resolve it through GetConfigFilePath,
 * which keeps the path inside the conf folder.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using tordabex.Models;
using System.IO;

namespace tordabex
{
    /// <summary>
    /// Static access to the agent's JSON files in &lt;base&gt;/galrotix/conf and to its log folder.
    /// </summary>
    public class MpsConfigurationManager
    {
        /// <summary>
        /// Bare file names, each joined to the conf folder on every access.
        /// </summary>
        private const string LoginInfoFileName = @"loginInfo.json";
        private const string DeviceInfoFileName = @"deviceInfo.json";
        private const string PrinterInfoFileName = @"printerInfos.json";
        private const string UpdateVersionInfoFileName = @"versions.json";
        private const string InstallerVersionFileName = @"installerversion.json";

        /// <summary>
        /// Creating the folder on each call lets the setters write into a fresh install without any
        /// separate setup step.
        /// </summary>
        private static string GetConfigurationFolder()
        {
            var folderPath = $"{AppDomain.CurrentDomain.BaseDirectory}{Path.DirectorySeparatorChar}galrotix{Path.DirectorySeparatorChar}conf";
            if (Directory.Exists(folderPath) == false)
            {
                Directory.CreateDirectory(folderPath);
            }
            return folderPath;
        }

        /// <summary>
        /// Unlike the conf folder, this one is not created; ReadMaxLogFile returns null when it
        /// does not exist.
        /// </summary>
        public static string GetLogFolder()
        {
            return $"{AppDomain.CurrentDomain.BaseDirectory}{Path.DirectorySeparatorChar}logs";
        }

        /// <summary>
        /// Resolves a name against the conf folder and rejects any result outside it. For example,
        /// "../x.json" resolves to a path beside conf, fails the prefix check and throws
        /// UnauthorizedAccessException; an absolute name is kept as given by Path.Combine and
        /// rejected the same way.
        /// </summary>
        private static string GetConfigFilePath(string configFileName)
        {
            var baseFolder = Path.GetFullPath(GetConfigurationFolder());
            var fileFullPath = Path.GetFullPath(Path.Combine(baseFolder, configFileName));
            // The trailing separator stops a sibling such as conf2/x.json from passing as a prefix
            // match on conf.
            var basePrefix = baseFolder.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            if (!fileFullPath.StartsWith(basePrefix, StringComparison.OrdinalIgnoreCase))
            {
                throw new UnauthorizedAccessException("Configuration file must be located inside the configuration folder.");
            }
            return fileFullPath;
        }

        public static string GetConfigInfo(string configFileName)
        {
            var fileFullPath = GetConfigFilePath(configFileName);
            return File.ReadAllText(fileFullPath);
        }

        public static void SetConfigInfo(string configFileName, string jsonData)
        {
            var fileFullPath = GetConfigFilePath(configFileName);
            File.WriteAllText(fileFullPath, jsonData);
        }

        /// <summary>
        /// Picks one file whose path contains "logs" + separator + the given name, and returns its
        /// whole text, or null when the folder or a match is missing.
        /// </summary>
        public static string ReadMaxLogFile(string path, string startWithFileName)
        {
            if (Directory.Exists(path))
            {
                // The second OrderByDescending becomes the primary key, so the longest path wins,
                // and because LINQ ordering is stable the descending name order only breaks ties.
                // For example, a.log and a.log.1 yields a.log.1.
                var logFilePath = Directory.GetFiles(path)
                    .Where(f => f.Contains($"logs{Path.DirectorySeparatorChar}{startWithFileName}"))
                    .OrderByDescending(f => f)
                    .OrderByDescending(f => f.Length).FirstOrDefault();

                if (logFilePath != null)
                {
                    // Starts as null, so an empty file also yields null; appending to null yields
                    // the chunk text.
                    string logContent = null;

                    using (var fs = File.Open(logFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        var buffer = new byte[1024];
                        // The file is decoded in 1024-byte chunks; the decoder keeps the bytes of a
                        // multi-byte character split across a chunk boundary for the next chunk.
                        var decoder = new UTF8Encoding(true).GetDecoder();

                        int readCount;
                        while ((readCount = fs.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            var chars = new char[decoder.GetCharCount(buffer, 0, readCount)];
                            logContent += new string(chars, 0, decoder.GetChars(buffer, 0, readCount, chars, 0));
                        }
                    }
                    
                    return logContent;
                }
            }

            return null;
        }

        /// <summary>
        /// Missing or invalid file, or JSON "null", all give an empty list.
        /// </summary>
        public static List<PrinterInfo> GetPrinterInfos()
        {
            try
            {
                var printerInfos = JsonConvert.DeserializeObject<List<PrinterInfo>>(File.ReadAllText(Path.Combine(GetConfigurationFolder(), PrinterInfoFileName)));
                return printerInfos ?? new List<PrinterInfo>();
            }
            catch(Exception e)
            {
                Console.WriteLine(e.Message);
                return new List<PrinterInfo>();
            }
        }

        /// <summary>
        /// Any failure returns null, so callers must check for it.
        /// </summary>
        public static LoginInfo GetLoginInfo()
        {
            try
            {
                return JsonConvert.DeserializeObject<LoginInfo>(File.ReadAllText(Path.Combine(GetConfigurationFolder(), LoginInfoFileName)));
            }
            catch (Exception e)
            {
                return null;
            }
        }

        /// <summary>
        /// These setters serialize the whole object and replace the file. Exceptions are not
        /// caught.
        /// </summary>
        public static void SetLoginInfo(LoginInfo loginInfo)
        {
            var jsonLoginInfo = JsonConvert.SerializeObject(loginInfo);
            File.WriteAllText(Path.Combine(GetConfigurationFolder(), LoginInfoFileName), jsonLoginInfo);
        }

        public static void SetPrinterInfos(List<PrinterInfo> printerInfos)
        {
            var printerInfoJson = JsonConvert.SerializeObject(printerInfos);
            File.WriteAllText(Path.Combine(GetConfigurationFolder(), PrinterInfoFileName), printerInfoJson);
        }

        public static void SetDeviceInfo(IoTDeviceInfo deviceInfo)
        {
            var deviceInfoJson = JsonConvert.SerializeObject(deviceInfo);
            File.WriteAllText(Path.Combine(GetConfigurationFolder(), DeviceInfoFileName), deviceInfoJson);
        }

        /// <summary>
        /// Failures and JSON "null" both give an empty IoTDeviceInfo rather than null.
        /// </summary>
        public static IoTDeviceInfo GetDeviceInfo()
        {
            try
            {
                var deviceInfo = JsonConvert.DeserializeObject<IoTDeviceInfo>(File.ReadAllText(Path.Combine(GetConfigurationFolder(), DeviceInfoFileName)));
                return deviceInfo ?? new IoTDeviceInfo();
            }
            catch (Exception e)
            {
                return new IoTDeviceInfo();
            }
        }

        /// <summary>
        /// A read or parse failure gives the defaults from InitializeVersionInfos, but a file
        /// containing JSON "null" deserializes without error and returns null.
        /// </summary>
        public static UpdateVersionInfo GetCurrentVersionInfo()
        {
            try
            {
                return JsonConvert.DeserializeObject<UpdateVersionInfo>(File.ReadAllText(Path.Combine(GetConfigurationFolder(), UpdateVersionInfoFileName)));
            }
            catch (Exception e)
            {
                return InitializeVersionInfos();
            }
        }
        
        /// <summary>
        /// A failure, including a null dictionary from JSON "null", returns Constants.Pgversion.
        /// </summary>
        public static string GetInstallerVersion()
        {
            try
            {
                var info = JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(Path.Combine(GetConfigurationFolder(), InstallerVersionFileName)));
                // When the key is missing, TryGetValue leaves retVal null, so null is returned
                // rather than the fallback.
                info.TryGetValue("installerVersion", out string retVal);
                return retVal;
            }
            catch (Exception e)
            {
                return Constants.Pgversion;
            }
        }
        
        /// <summary>
        /// Defaults used when versions.json cannot be read, with DeviceType and Version from
        /// Constants.
        /// </summary>
        public static UpdateVersionInfo InitializeVersionInfos()
        {
            return new UpdateVersionInfo() { AppType = "ZIP", AppName = "GalroTixMpsMonitoringAgentService", ServiceName = "GalroTixMpsMonitoringAgentService", DeviceType = Constants.Devicetype, Version = Constants.Pgversion };
        }
    }
}
