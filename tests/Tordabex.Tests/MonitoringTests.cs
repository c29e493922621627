using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json.Linq;
using tordabex;
using tordabex.Models;
using Xunit;

namespace Tordabex.Tests
{
    public class MonitoringTests
    {
        /// <summary>
        /// Turns a message's printerRuleResults into a map from rule code to that rule's key-value
        /// results. ToDictionary throws if a rule code repeats, so each rule must appear once per
        /// message.
        /// </summary>
        private static Dictionary<int, Dictionary<string, string>> Results(JToken data)
        {
            return data["printerRuleResults"].ToDictionary(r => (int)r["printerRuleInfo"]["ruleCd"], r => r["result"].ToObject<Dictionary<string, string>>());
        }

        [Fact]
        public async Task SendsBothPrintersUsageThenOnlyTheCollectedTime()
        {
            var agent = StandIn.ProvisionedAgent();
            await agent.Run();

            // Keying by serial would throw on a repeat. With a count of two, each printer's data
            // arrived exactly once across both runs.
            var sent = StandIn.Server.Received("/sendMonitoringData").ToDictionary(d => (string)d["serialNo"]);
            Assert.Equal(2, sent.Count);
            var hp = Results(sent["PHBQK12345"]);
            Assert.Equal(1100, (int)sent["PHBQK12345"]["ptlId"]);
            Assert.Equal("15234", hp[7]["1.3.6.1.2.1.43.10.2.1.4.1.1"]);
            Assert.Equal("HP LaserJet Pro M404dn", hp[1]["1.3.6.1.2.1.25.3.2.1.3.1"]);
            // Rule 9 carries the same count as rule 7, but under key "0", the key the XML reader
            // gives its single match in ReadsAndWritesThePrinterWebPages.
            Assert.Equal("15234", hp[9]["0"]);
            Assert.Equal("4", hp[10].Values.Single());
            Assert.Equal("Black Cartridge HP 58A", hp[380].Values.Single());
            Assert.Equal("Cartridge low", hp[100].Values.Single());

            var canon = Results(sent["3CX04711"]);
            Assert.Equal(2710, (int)sent["3CX04711"]["ptlId"]);
            // For the Canon, rules 7 and 8 are keyed "0" instead of by OID. Rule 260 holds two
            // values, the same two that SNMP reads from the Canon's supply rows.
            Assert.Equal(("8821", "3120"), (canon[7]["0"], canon[8]["0"]));
            Assert.Equal(new[] { "40", "75" }, canon[260].Values);
            Assert.Equal("토너 부족", canon[100].Values.Single());
            // deviceSerial and rentalcompanyId come from the login info saved by
            // StandIn.WriteLoginInfo, not from the printer.
            Assert.Equal(StandIn.Box, (string)sent["3CX04711"]["deviceSerial"]);
            Assert.Equal(7, (int)sent["3CX04711"]["rentalcompanyId"]);

            // Nothing changed: the next pass only updates the collected time.
            await agent.MonitoringManager.CollectAndSendMonitoringData(null);
            // The monitoring count is still two, so this pass sent no new data.
            Assert.Equal(2, StandIn.Server.Received("/sendMonitoringData").Count);
            var updated = StandIn.Server.Received("/updateCollectedTimes");
            // OrderBy makes the check independent of the order in which the printers were handled.
            Assert.Equal(new[] { "3CX04711", "PHBQK12345" }, updated.Select(d => (string)d["serialNo"]).OrderBy(s => s));
            Assert.All(updated, d => Assert.Empty(d["printerRuleResults"]));

            // A given list is monitored in place of the registered printers.
            await agent.MonitoringManager.CollectAndSendMonitoringData(new List<PrinterInfo> { new() { ManufacturerName = "HP", ModelName = "HP LaserJet Pro M404dn", SerialNo = "PHBQK12345", IpAddress = TestNetwork.Hp } });
            // Skip(2) drops the earlier passes' messages on both endpoints. Single then proves
            // that only the listed HP was handled, by one message of either kind.
            var listed = StandIn.Server.Received("/sendMonitoringData").Skip(2).Concat(StandIn.Server.Received("/updateCollectedTimes").Skip(2));
            Assert.Equal("PHBQK12345", (string)Assert.Single(listed)["serialNo"]);
        }

        [Fact]
        public async Task APrinterWithoutDataIsOfflineAndABrokenPageIsReported()
        {
            StandIn.Reset();
            StandIn.WriteLoginInfo();
            // Appends a rule set for a model named Unplugged so the unreachable printer has a rule
            // to try. Its one rule reuses the HP's ptlId 1100 and rule code 7.
            StandIn.Server.Data["printerRules"].Last.AddAfterSelf(JObject.Parse(
                "{ 'vendor': 'HP', 'model': 'Unplugged', 'rules': [ { 'ptlId': 1100, 'ruleCd': 7, 'protocol': 1, 'method': 1, 'oid': '1.3.6.1.2.1.43.10.2.1.4.1.1' } ] }"));
            var manager = new MpsMonitoringManager(NullLogger.Instance);

            // The switched-off printer answers neither ping nor SNMP.
            var failures = await manager.MpsMonitoringServiceAsync(new List<PrinterInfo> { new() { ManufacturerName = "HP", ModelName = "Unplugged", SerialNo = "GONE1", IpAddress = TestNetwork.SwitchedOff } });
            // An empty string means no failure text. The unreachable printer is reported as
            // switched off, not as an error, and no monitoring data goes out for it.
            Assert.Equal("", failures);
            Assert.Equal("GONE1", (string)StandIn.Server.Received("/setOffPrinterStatus").Single()["serialNo"]);
            Assert.Empty(StandIn.Server.Received("/sendMonitoringData"));

            // The HP's usage page rule pointed at a page that is not XML.
            StandIn.Server.Data["printerRules"][0]["rules"][2]["baseUrl"] = "{0}://{1}/index.html";
            await manager.MpsMonitoringServiceAsync(new List<PrinterInfo> { new() { ManufacturerName = "HP", ModelName = "HP LaserJet Pro M404dn", SerialNo = "PHBQK12345", IpAddress = TestNetwork.Hp } });
            var error = StandIn.Server.Received("/sendMpsErrorData").Single();
            // The error reaches the collector with the printer's serial and a colon in front of
            // the exception message.
            Assert.StartsWith("PHBQK12345:", (string)error["exceptionMessage"]);
            // The box serial goes in deviceSerial and the printer serial in the dumy field.
            Assert.Equal((StandIn.Box, "PHBQK12345"), ((string)error["deviceSerial"], (string)error["dumy"]));
        }

        [Fact]
        public async Task ReadsAndWritesThePrinterWebPages()
        {
            var xml = new PrinterXmlService();
            // The namespace argument is a comma-separated list of prefix@uri pairs that binds the
            // prefixes used in the XPath. The single match comes back under key "0".
            var usage = await xml.GetXmlValue($"http://{TestNetwork.Hp}/DevMgmt/ProductUsageDyn.xml", "//pudyn:PrinterSubunit/dd:TotalImpressions",
                "pudyn@http://www.hp.com/schemas/imaging/con/ledm/productusagedyn/2007/12/11, dd@http://www.hp.com/schemas/imaging/con/dictionaries/1.0/");
            Assert.Equal(new KeyValuePair<string, string>("0", "15234"), usage.Single());
            // The same page under /secure is read with the extra arguments and the printer's web
            // login, and it gives the same count.
            var secured = await xml.GetXmlValue($"http://{TestNetwork.Hp}/secure/DevMgmt/ProductUsageDyn.xml", "//pudyn:PrinterSubunit/dd:TotalImpressions",
                "pudyn@http://www.hp.com/schemas/imaging/con/ledm/productusagedyn/2007/12/11, dd@http://www.hp.com/schemas/imaging/con/dictionaries/1.0/", true, 1, "admin", "hp-admin");
            Assert.Equal("15234", secured.Single().Value);
            // With no namespaces, matches in a literal XML string come back in document order.
            Assert.Equal(new[] { "a", "b" }, xml.GetXmlValuesPairs("<r><i>a</i><i>b</i></r>", "//i", null).Select(p => p.Value));
            // GetHpDeviceUrl turns a URL into raw HTTP GET request text. The text holds only the
            // path, a localhost Host header and CRLF line ends, and it ends with a blank line.
            Assert.Equal("GET /DevMgmt/ProductUsageDyn.xml HTTP/1.1\r\nHOST: localhost\r\n\r\n", xml.GetHpDeviceUrl($"http://{TestNetwork.Hp}/DevMgmt/ProductUsageDyn.xml"));

            await xml.SendXmlPutData($"http://{TestNetwork.Hp}/DevMgmt/Put.xml", "<put/>");
            await xml.SendXmlPostData($"http://{TestNetwork.Hp}/DevMgmt/Post.xml", "<post/>");
            var http = new HttpClient();
            Assert.Equal("<put/>", await http.GetStringAsync($"http://{TestNetwork.Hp}/DevMgmt/Put.xml"));
            Assert.Equal("<post/>", await http.GetStringAsync($"http://{TestNetwork.Hp}/DevMgmt/Post.xml"));

            // The Canon page is reached through its session: logon page, cookie and SBID.
            var canon = new CannonPrinterXmlService();
            var status = await canon.GetXml($"http://{TestNetwork.Canon}/rui/xml/status.xml");
            // The toner values match what SNMP reads from the Canon's two supply rows.
            Assert.Equal(new[] { "40", "75" }, canon.GetXmlValues(status, "//toner").Select(p => p.Value));
        }

        [Fact]
        public async Task PostsTheHpMaintenanceJobs()
        {
            var commands = StandIn.ProvisionedAgent();
            var manager = new MpsCommandManager(commands);
            var http = new HttpClient();

            // Each job is checked right after its own command, because HeadClean and PrintTestPage
            // both post to InternalPrintDyn.xml.
            await manager.HeadSort(TestNetwork.Hp);
            Assert.Contains(">Printing</cal:CalibrationState>", await http.GetStringAsync($"http://{TestNetwork.Hp}/Calibration/Session"));
            await manager.HeadClean(TestNetwork.Hp);
            Assert.Contains("<ipdyn:JobType>cleaningPage</ipdyn:JobType>", await http.GetStringAsync($"http://{TestNetwork.Hp}/DevMgmt/InternalPrintDyn.xml"));
            await manager.PrintTestPage(TestNetwork.Hp);
            Assert.Contains("<ipdyn:JobType>pqDiagnosticsPage</ipdyn:JobType>", await http.GetStringAsync($"http://{TestNetwork.Hp}/DevMgmt/InternalPrintDyn.xml"));
        }
    }
}
