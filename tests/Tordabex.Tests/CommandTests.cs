using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using tordabex;
using Xunit;

namespace Tordabex.Tests
{
    public class CommandTests
    {
        private static int Queue(int code, string data = null, string ip = null, string serial = null)
        {
            return StandIn.Server.QueueCommand(StandIn.Box, new JObject { ["cmd"] = code, ["data"] = data, ["printerIp"] = ip, ["printerSerialNo"] = serial });
        }

        [Fact]
        public async Task AnswersEachQueuedCommand()
        {
            var agent = StandIn.ProvisionedAgent();
            var logs = Path.Combine(AppContext.BaseDirectory, "logs");
            Directory.CreateDirectory(logs);
            File.WriteAllText(Path.Combine(logs, $"agentlog-{DateTime.Now:yyyy-MM-dd}.log"), "agent log of today");
            File.WriteAllText(Path.Combine(logs, $"updatelog-{DateTime.Now:yyyy-MM-dd}.log"), "update log of today");
            var netApps = "<nadyn:NetAppsDyn xmlns:nadyn=\"http://www.hp.com/schemas/imaging/con/ledm/netappdyn/2009/06/24\">enabled</nadyn:NetAppsDyn>";

            var collect = Queue(310, ip: TestNetwork.Hp, serial: "PHBQK12345");
            var collectOther = Queue(310, ip: TestNetwork.Hp, serial: "3CX04711");
            var walk = Queue(901, ip: TestNetwork.Hp);
            var enable = Queue(302, Convert.ToBase64String(Encoding.UTF8.GetBytes(netApps)), TestNetwork.Hp);
            var getConfig = Queue(401, "{\"FileName\":\"deviceInfo.json\"}");
            var setConfig = Queue(402, "{\"FileName\":\"agent.json\",\"ConfigInfoData\":\"{\\\"level\\\":2}\"}");
            var setOutside = Queue(402, "{\"FileName\":\"../../agent.json\",\"ConfigInfoData\":\"{}\"}");
            var agentLog = Queue(411);
            var updateLog = Queue(412);
            var unknown = Queue(999);
            var search = Queue(304);
            await agent.Run();

            var results = StandIn.Server.Received("/setCommandResult").GroupBy(r => (int)r["cmdId"]).ToDictionary(g => g.Key, g => (JObject)g.Single());
            Assert.Equal(11, results.Count);
            Assert.All(results.Values, r => Assert.Equal((3, StandIn.Box), ((int)r["status"], (string)r["deviceSerial"])));
            JObject Result(int id) => results[id];

            Assert.Equal(1, (int)Result(collect)["result"]);
            Assert.Contains(StandIn.Server.Received("/sendMonitoringData"), d => (string)d["serialNo"] == "PHBQK12345");
            Assert.Equal("Different Serial Printer : PHBQK12345", (string)Result(collectOther)["resultData"]);

            var mib = JsonConvert.DeserializeObject<List<KeyValuePair<string, string>>>((string)Result(walk)["resultData"]);
            Assert.Equal(15, mib.Count);
            Assert.Contains(new KeyValuePair<string, string>("1.3.6.1.2.1.43.5.1.1.17.1", "PHBQK12345"), mib);

            Assert.Equal(1, (int)Result(enable)["result"]);
            Assert.Equal(netApps, await new HttpClient().GetStringAsync($"http://{TestNetwork.Hp}/DevMgmt/NetAppsDyn.xml"));

            Assert.Equal((1, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "galrotix", "conf", "deviceInfo.json"))), ((int)Result(getConfig)["result"], (string)Result(getConfig)["resultData"]));
            Assert.Equal(1, (int)Result(setConfig)["result"]);
            Assert.Equal("{\"level\":2}", File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "galrotix", "conf", "agent.json")));
            Assert.Equal(0, (int)Result(setOutside)["result"]);
            Assert.False(File.Exists(Path.Combine(AppContext.BaseDirectory, "agent.json")));

            Assert.Equal("agent log of today", (string)Result(agentLog)["resultData"]);
            Assert.Equal("update log of today", (string)Result(updateLog)["resultData"]);
            Assert.Equal((1, "Not found command code"), ((int)Result(unknown)["result"], (string)Result(unknown)["resultData"]));

            Assert.Equal(1, (int)Result(search)["result"]);
            Assert.Equal(2, StandIn.Server.Received("/syncSearchedPrinter").Single().Count());
        }

        [Fact]
        public async Task AFailingCommandIsReportedAndEndsTheBatch()
        {
            var agent = StandIn.ProvisionedAgent();
            var broken = Queue(302, "not base64!", TestNetwork.Hp);
            var skipped = Queue(999);
            await agent.Run();

            var result = (JObject)StandIn.Server.Received("/setCommandResult").Single();
            Assert.Equal((broken, 0), ((int)result["cmdId"], (int)result["result"]));
            Assert.Contains("EnableOrDisablePrinter", (string)result["resultData"]);
            Assert.NotEqual(skipped, (int)result["cmdId"]);
        }
    }
}
