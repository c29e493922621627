// Stand-in for the collector API and the update API, servers that cannot be had here. It keeps its
// state in memory, starting from standin-data/collector.json, and answers every path that
// DeviceService (agent and desktop app) and UpdateManager (updater) call, worked out from those
// callers and their models. Admin paths let a run or a test queue a command and read what was
// received. Collector answers are wrapped as {"header":{"status":"S",...},"body":{"content":...}};
// a null content means "nothing found".
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ApiStandIn
{
    public class ApiServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _dataFolder;
        private readonly object _lock = new object();
        private JObject _data;
        private Dictionary<string, List<JToken>> _received;
        private Dictionary<string, List<JObject>> _commands;
        private Dictionary<string, JObject> _devices;
        private int _nextId;

        /// <summary>
        /// Listens on the prefix, for example "http://127.0.0.1:18480/".
        /// </summary>
        public ApiServer(string prefix, string dataFolder = null)
        {
            _dataFolder = dataFolder ?? AppDomain.CurrentDomain.BaseDirectory;
            Reset();
            BaseUrl = prefix.TrimEnd('/');
            _listener.Prefixes.Add(BaseUrl + "/");
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public string BaseUrl { get; }

        /// <summary>
        /// A server on a free port of 127.0.0.1, as a test's own process starts it.
        /// </summary>
        public static ApiServer OnFreePort()
        {
            var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return new ApiServer($"http://127.0.0.1:{port}/");
        }

        /// <summary>
        /// The data as loaded from collector.json; a test may change it.
        /// </summary>
        public JObject Data => _data;

        /// <summary>
        /// Back to the data file, with nothing received and no command queued.
        /// </summary>
        public void Reset()
        {
            lock (_lock)
            {
                _data = JObject.Parse(File.ReadAllText(Path.Combine(_dataFolder, "standin-data", "collector.json")));
                _received = new Dictionary<string, List<JToken>>();
                _commands = new Dictionary<string, List<JObject>>();
                _devices = new Dictionary<string, JObject>();
                _nextId = 1000;
            }
        }

        /// <summary>
        /// What was posted to a path such as "/sendMonitoringData", oldest first.
        /// </summary>
        public List<JToken> Received(string path)
        {
            lock (_lock)
            {
                return _received.TryGetValue(path, out var list) ? list.ToList() : new List<JToken>();
            }
        }

        /// <summary>
        /// Queues a command (cmd, printerSerialNo, printerIp, data) for a box; returns its cmdId.
        /// </summary>
        public int QueueCommand(string deviceSerial, JObject command)
        {
            lock (_lock)
            {
                command["cmdId"] = ++_nextId;
                command["status"] = 1;
                if (!_commands.ContainsKey(deviceSerial))
                {
                    _commands[deviceSerial] = new List<JObject>();
                }
                _commands[deviceSerial].Add(command);
                return _nextId;
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    Handle(context);
                }
                catch (Exception e)
                {
                    Write(context.Response, 500, "text/plain", Encoding.UTF8.GetBytes(e.Message));
                }
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var path = context.Request.Url.AbsolutePath;
            var name = path.Substring(path.LastIndexOf('/'));
            string raw;
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
            {
                raw = reader.ReadToEnd();
            }

            if (path.Contains("/download/"))
            {
                Write(context.Response, 200, "application/zip", Package(name.TrimStart('/').Replace(".zip", "")));
                return;
            }

            JToken body;
            try
            {
                body = raw.Length == 0 ? null : JToken.Parse(raw);
            }
            catch (JsonReaderException)
            {
                // Message.Data sends a string as it is: /syncClearedPrinter gets the bare serial.
                body = raw;
            }

            JToken answer;
            lock (_lock)
            {
                if (path.StartsWith("/admin/"))
                {
                    Write(context.Response, 200, "application/json", Encoding.UTF8.GetBytes(Admin(name, body).ToString()));
                    return;
                }
                if (!_received.ContainsKey(name))
                {
                    _received[name] = new List<JToken>();
                }
                _received[name].Add(body);

                if (name == "/getUpdateInfo")
                {
                    // The update API answers a bare UpdateVersionInfo, or null.
                    var update = UpdateInfo((JObject)body, context.Request.Url);
                    Write(context.Response, 200, "application/json", Encoding.UTF8.GetBytes(update?.ToString() ?? "null"));
                    return;
                }
                try
                {
                    answer = Collector(name, body);
                }
                catch (InvalidOperationException e)
                {
                    var error = new JObject { ["header"] = new JObject { ["status"] = "F", ["statusCode"] = "400", ["statusMessage"] = e.Message } };
                    Write(context.Response, 200, "application/json", Encoding.UTF8.GetBytes(error.ToString()));
                    return;
                }
            }

            var text = new JObject
            {
                ["header"] = new JObject { ["status"] = "S", ["statusCode"] = "200", ["statusMessage"] = "OK" },
                ["body"] = new JObject { ["content"] = answer }
            }.ToString();
            Write(context.Response, 200, "application/json", Encoding.UTF8.GetBytes(text));
        }

        private static void Write(HttpListenerResponse response, int status, string contentType, byte[] data)
        {
            response.StatusCode = status;
            response.ContentType = contentType;
            response.ContentLength64 = data.Length;
            response.OutputStream.Write(data, 0, data.Length);
            response.Close();
        }

        private JToken Admin(string name, JToken body)
        {
            switch (name)
            {
                case "/commands":
                    // {"deviceSerial": "...", "cmd": 310, "printerSerialNo": "...", "printerIp": "...", "data": "..."}
                    var command = (JObject)body;
                    var serial = (string)command["deviceSerial"];
                    command.Remove("deviceSerial");
                    return new JObject { ["cmdId"] = QueueCommand(serial, command) };
                case "/received":
                    return JObject.FromObject(_received);
                case "/reset":
                    Reset();
                    return new JObject();
                default:
                    throw new InvalidOperationException("unknown admin path " + name);
            }
        }

        /// <summary>
        /// The answer's content for a collector path; null when nothing is found.
        /// </summary>
        private JToken Collector(string name, JToken body)
        {
            var request = body as JObject;
            switch (name)
            {
                case "/login":
                    var account = Accounts().FirstOrDefault(a => (string)a["loginId"] == (string)request?["loginId"] && (string)a["password"] == (string)request?["password"]);
                    if (account == null)
                    {
                        throw new InvalidOperationException("Login failed: wrong id or password");
                    }
                    return new JObject
                    {
                        ["deviceSerial"] = account["deviceSerial"],
                        ["rentalCompanyName"] = account["rentalCompanyName"],
                        ["rentalCompanyId"] = account["rentalCompanyId"],
                        ["accountId"] = account["accountId"],
                        ["useIBlockRentalCompany"] = account["useIBlockRentalCompany"]
                    };
                case "/doDeviceProvision":
                    var serial = (string)request?["serialNo"];
                    var known = Accounts().FirstOrDefault(a => (string)a["deviceSerial"] == serial);
                    if (known == null)
                    {
                        throw new InvalidOperationException("Unknown device serial: " + serial);
                    }
                    var device = (JObject)request.DeepClone();
                    device["tnDeviceId"] = _devices.TryGetValue(serial, out var old) ? old["tnDeviceId"] : ++_nextId;
                    device["rentalcompanyId"] = known["rentalCompanyId"];
                    device["accountId"] = known["accountId"];
                    device["provisioned"] = true;
                    device["useYn"] = "Y";
                    device["regDateTime"] = DateTime.UtcNow;
                    _devices[serial] = device;
                    return device;
                case "/getDeviceSettings":
                    return new JObject { ["MonitoringSettings"] = new JObject { ["intervalList"] = _data["intervals"] } };
                case "/getRegisteredPrinterByDevice":
                    return Registered((string)request?["serialNo"]);
                case "/getRegisteredPrintersWithRuleInfos":
                    return new JArray(Registered((string)request?["serialNo"]).Select(p => new JObject
                    {
                        ["rentalCompanyId"] = AccountOf((string)request["serialNo"])?["rentalCompanyId"],
                        ["manufacturerName"] = p["manufacturerName"],
                        ["modelName"] = p["modelName"],
                        ["serial"] = p["serialNo"],
                        ["ipAddress"] = p["ipAddress"],
                        ["deviceSerial"] = request["serialNo"],
                        ["status"] = "1",
                        ["ruleInfos"] = Rules((string)p["manufacturerName"], (string)p["modelName"])
                    }));
                case "/getPrinterRules":
                    return Rules((string)request?["printerVendorName"], (string)request?["printerModelName"]) ?? new JArray();
                case "/getFindPrinterRule":
                    var text = ((string)request?["sysDesc"] ?? "") + " " + ((string)request?["vendorName"] ?? (string)request?["manufacturerName"] ?? "");
                    var rule = _data["findRules"].FirstOrDefault(r => text.IndexOf((string)r["match"], StringComparison.OrdinalIgnoreCase) >= 0);
                    return rule == null ? null : new JObject { ["VendorName"] = rule["vendorName"], ["nameOid"] = rule["nameOid"], ["serialOid"] = rule["serialOid"] };
                case "/syncSearchedPrinter":
                    // The searched printers are registered to the box that found them.
                    foreach (var printer in body.Children<JObject>())
                    {
                        var registered = Registered((string)printer["deviceSerial"]);
                        if (!registered.Any(p => (string)p["serialNo"] == (string)printer["serialNo"]))
                        {
                            registered.Add(printer);
                        }
                    }
                    return body.Count();
                case "/syncRegisteredPrinter":
                    foreach (var group in body.Children<JObject>().GroupBy(p => (string)p["deviceSerial"] ?? ""))
                    {
                        ((JObject)_data["registeredPrinters"])[group.Key] = new JArray(group);
                    }
                    return 1;
                case "/syncClearedPrinter":
                    ((JObject)_data["registeredPrinters"])[(string)body ?? ""] = new JArray();
                    return 1;
                case "/getRegisteredAccountPrinters":
                    var owner = AccountOf((string)request?["serialNo"]);
                    var boxes = Accounts().Where(a => owner != null && (int)a["accountId"] == (int)owner["accountId"]).Select(a => (string)a["deviceSerial"]);
                    return new JArray(boxes.SelectMany(Registered).Select(p => new JObject
                    {
                        ["searchedPrinterId"] = ++_nextId,
                        ["rentalcompanyId"] = owner["rentalCompanyId"],
                        ["manufacturerName"] = p["manufacturerName"],
                        ["modelName"] = p["modelName"],
                        ["serialNo"] = p["serialNo"],
                        ["ipAddress"] = p["ipAddress"],
                        ["macAddress"] = p["macAddress"],
                        ["hasCiss"] = (int?)p["ciss"] == 1,
                        ["status"] = "Registered"
                    }));
                case "/getManuallyAddPrinters":
                    return _data["manualModels"];
                case "/getMonitoringPrinter":
                    return MonitoringPrinter((string)request?["serialNo"]);
                case "/getCommands":
                    var commands = _commands.TryGetValue((string)request?["serialNo"] ?? "", out var queued) ? queued : new List<JObject>();
                    _commands.Remove((string)request?["serialNo"] ?? "");
                    return new JArray(commands);
                case "/getLatestInstallerVersion":
                    return _data["installerVersion"];
                case "/sendMIBToServer":
                    return new JObject { ["header"] = new JObject { ["status"] = "S", ["statusMessage"] = "MIB stored" } };
                case "/setCommandResult":
                case "/sendMonitoringData":
                case "/updateCollectedTimes":
                case "/setOffPrinterStatus":
                case "/sendMpsErrorData":
                    return 1;
                default:
                    throw new InvalidOperationException("Unknown path " + name);
            }
        }

        private IEnumerable<JObject> Accounts()
        {
            return _data["accounts"].Children<JObject>();
        }

        private JObject AccountOf(string deviceSerial)
        {
            return Accounts().FirstOrDefault(a => (string)a["deviceSerial"] == deviceSerial);
        }

        private JArray Registered(string deviceSerial)
        {
            var all = (JObject)_data["registeredPrinters"];
            if (!(all[deviceSerial ?? ""] is JArray list))
            {
                all[deviceSerial ?? ""] = list = new JArray();
            }
            return list;
        }

        private JToken Rules(string vendor, string model)
        {
            return _data["printerRules"].FirstOrDefault(r =>
                string.Equals((string)r["vendor"], vendor, StringComparison.OrdinalIgnoreCase)
                && string.Equals((string)r["model"], model, StringComparison.OrdinalIgnoreCase))?["rules"];
        }

        /// <summary>
        /// Built from the latest data received for the printer: the total page count is the value
        /// of rule 7, or null when none was received.
        /// </summary>
        private JObject MonitoringPrinter(string printerSerial)
        {
            var latest = Received("/sendMonitoringData").LastOrDefault(d => (string)d["serialNo"] == printerSerial);
            if (latest == null)
            {
                return null;
            }
            var total = latest["printerRuleResults"].FirstOrDefault(r => (int)r["printerRuleInfo"]["ruleCd"] == 7)?["result"]?.Values().FirstOrDefault();
            return new JObject
            {
                ["RentalcompanyId"] = latest["rentalcompanyId"],
                ["printerModelName"] = latest["modelName"],
                ["printerSerialNo"] = latest["serialNo"],
                ["ip"] = latest["ipAddress"],
                ["protocolId"] = latest["ptlId"],
                ["totalPagecount"] = total == null ? null : (int?)int.Parse((string)total),
                ["printerDetectedState"] = "CONNECT",
                ["uptStateDatetime"] = DateTime.UtcNow
            };
        }

        /// <summary>
        /// The newest package in standin-packages newer than the posted version, with a download
        /// URL on this server; null when there is none.
        /// </summary>
        private JObject UpdateInfo(JObject current, Uri requestUrl)
        {
            var packages = Path.Combine(_dataFolder, "standin-packages");
            var newest = Directory.GetDirectories(packages).Select(Path.GetFileName)
                .Where(v => Version.Parse(v) > Version.Parse((string)current["version"]))
                .OrderByDescending(Version.Parse).FirstOrDefault();
            if (newest == null)
            {
                return null;
            }
            return new JObject
            {
                ["tnDeviceId"] = current["tnDeviceId"],
                ["deviceSerial"] = current["deviceSerial"],
                ["downloadUrl"] = $"{requestUrl.Scheme}://{requestUrl.Authority}/download/{newest}.zip",
                ["deviceType"] = current["deviceType"],
                ["version"] = newest,
                ["appType"] = "ZIP",
                ["start"] = true,
                ["fileType"] = "ZIP",
                ["appName"] = current["appName"],
                ["serviceName"] = current["serviceName"]
            };
        }

        private byte[] Package(string version)
        {
            var folder = Path.Combine(_dataFolder, "standin-packages", Path.GetFileName(version));
            var zip = Path.GetTempFileName();
            File.Delete(zip);
            ZipFile.CreateFromDirectory(folder, zip);
            var bytes = File.ReadAllBytes(zip);
            File.Delete(zip);
            return bytes;
        }
    }
}
