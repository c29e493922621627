using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json.Linq;
using tordabex;
using tordabex.Models;
using Xunit;

namespace Tordabex.Tests
{
    public class AgentTests
    {
        private static int Count(string path) => StandIn.Server.Received(path).Count;

        [Fact]
        public async Task ProvisionsWithLoginInfoAndFollowsTheSettingsIntervals()
        {
            StandIn.Reset();
            var agent = new DeviceClient(NullLogger.Instance);

            // Without loginInfo.json nothing is provisioned, and the next Run tries again.
            await agent.Run();
            Assert.Equal(0, Count("/doDeviceProvision"));
            Assert.Null(MpsConfigurationManager.GetDeviceInfo().Provisioned);

            StandIn.WriteLoginInfo();
            StandIn.RegisterPrinters();
            await agent.Run();
            var sent = (JObject)StandIn.Server.Received("/doDeviceProvision").Single();
            Assert.Equal(StandIn.Box, (string)sent["serialNo"]);
            Assert.Equal(TestNetwork.Agent, (string)sent["ipAddress"]);
            Assert.Equal(TestNetwork.Run("cat /sys/class/net/veth-agent/address"), (string)sent["macAddress"], ignoreCase: true);
            Assert.False(string.IsNullOrEmpty((string)sent["osVersion"]));
            Assert.Null((int?)sent["tnDeviceId"]);

            var stored = MpsConfigurationManager.GetDeviceInfo();
            Assert.True(stored.Provisioned);
            Assert.Equal("Y", stored.UseYn);
            Assert.NotNull(stored.TnDeviceId);
            Assert.Equal(7, stored.RentalcompanyId);
            Assert.Equal(42, stored.AccountId);
            Assert.Equal(1, Count("/getDeviceSettings"));
            // Printers are registered, so the first cycle does not sweep.
            Assert.Equal(0, Count("/syncSearchedPrinter"));
            Assert.Equal(0, Count("/getCommands"));

            // Commands come every Run in the first 48 hours; settings and monitoring wait their
            // ten minutes.
            await agent.Run();
            await agent.Run();
            Assert.Equal(1, Count("/doDeviceProvision"));
            Assert.Equal(1, Count("/getDeviceSettings"));
            Assert.Equal(2, Count("/getCommands"));
            Assert.Equal(1, Count("/getRegisteredPrintersWithRuleInfos"));

            // A list without a code falls back to that code's default minutes.
            var partial = new MonitoringSettings { Intervals = new() { new MonitoringInterval { Code = 1, Interval = 5 } } };
            Assert.True(partial.IsGetSettingsIntervalExceeded(DateTime.UtcNow.AddMinutes(-11)));
            Assert.False(partial.IsCollectMonitoringDataIntervalExceeded(DateTime.UtcNow.AddMinutes(-9)));
        }

        [Fact]
        public async Task FirstRunSweepsTheNetworkWhenNoPrinterIsRegistered()
        {
            StandIn.Reset();
            StandIn.WriteLoginInfo();
            await new DeviceClient(NullLogger.Instance).Run();

            var searched = StandIn.Server.Received("/syncSearchedPrinter").Single().ToObject<PrinterInfo[]>().OrderBy(p => p.IpAddress).ToArray();
            var mac = TestNetwork.PrinterMac.Replace(":", "").ToUpperInvariant();
            Assert.Equal(2, searched.Length);
            Assert.Equal(("HP", "HP LaserJet Pro M404dn", "PHBQK12345", TestNetwork.Hp, mac, StandIn.Box),
                (searched[0].ManufacturerName, searched[0].ModelName, searched[0].SerialNo, searched[0].IpAddress, searched[0].MacAddress, searched[0].DeviceSerial));
            Assert.Equal(("Canon", "Canon MF644C", "3CX04711", TestNetwork.Canon, mac, StandIn.Box),
                (searched[1].ManufacturerName, searched[1].ModelName, searched[1].SerialNo, searched[1].IpAddress, searched[1].MacAddress, searched[1].DeviceSerial));

            // A manager built with the logger alone stamps the box's serial from the login info.
            await new MpsMonitoringManager(NullLogger.Instance).ScanAndSyncToServer();
            Assert.All(StandIn.Server.Received("/syncSearchedPrinter").Last().ToObject<PrinterInfo[]>(), p => Assert.Equal(StandIn.Box, p.DeviceSerial));
        }

        [Fact]
        public async Task SendRegListSendsTheStoredPrintersOrClearsTheList()
        {
            var agent = StandIn.ProvisionedAgent();

            MpsConfigurationManager.SetPrinterInfos(new() { });
            await agent.MonitoringManager.SendRegList();
            Assert.Equal(StandIn.Box, (string)StandIn.Server.Received("/syncClearedPrinter").Single());

            MpsConfigurationManager.SetPrinterInfos(new() { new PrinterInfo { SerialNo = "PHBQK12345", IpAddress = TestNetwork.Hp } });
            await agent.MonitoringManager.SendRegList();
            var synced = StandIn.Server.Received("/syncRegisteredPrinter").Single().ToObject<PrinterInfo[]>().Single();
            Assert.Equal(("PHBQK12345", StandIn.Box), (synced.SerialNo, synced.DeviceSerial));
            Assert.Equal("PHBQK12345", (await DeviceService.Instance.GetRegisteredPrintersByDevice(agent.DeviceInfo)).Single().SerialNo);

            await new MpsMonitoringManager(NullLogger.Instance).SendRegList();
            Assert.Equal(StandIn.Box, StandIn.Server.Received("/syncRegisteredPrinter").Last().ToObject<PrinterInfo[]>().Single().DeviceSerial);
        }
    }
}
