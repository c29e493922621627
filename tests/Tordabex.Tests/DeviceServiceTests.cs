using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using tordabex.Models;
using Xunit;

namespace Tordabex.Tests
{
    public class DeviceServiceTests
    {
        [Fact]
        public async Task LogsInAndFindsRulesAndModels()
        {
            var service = StandIn.Reset();

            var login = await service.DeviceLogin(new LoginInfo { LoginId = "installer", Password = "galro!23" });
            Assert.Equal((StandIn.Box, 7, 42, "Galro Rental"), (login.DeviceSerial, login.RentalCompanyId, login.AccountId, login.RentalCompanyName));
            var wrong = await Assert.ThrowsAsync<Exception>(() => service.DeviceLogin(new LoginInfo { LoginId = "installer", Password = "wrong" }));
            Assert.Contains("Login failed", wrong.Message);

            var rule = await service.GetFindPrinterRuleAsync(new Dictionary<string, string> { { "sysDesc", "Canon MF644C /P" }, { "vendorName", "Canon MF644C" } });
            Assert.Equal("Canon", rule.VendorName);
            Assert.Equal(new[] { "1.3.6.1.2.1.25.3.2.1.3.1" }, rule.ModelNameOid);
            Assert.Null(await service.GetFindPrinterRuleAsync(new Dictionary<string, string> { { "sysDesc", "Linux router 6.1" }, { "vendorName", "router" } }));

            Assert.Contains("Canon MB2120", await service.GetManuallyAddPrinters());
            Assert.Equal("3.0.1.0", await service.GetLatestInstallerVersion());
        }

        [Fact]
        public async Task SyncsRegisteredAndAccountPrinters()
        {
            var service = StandIn.Reset();
            var box = new IoTDeviceInfo { SerialNo = StandIn.Box };
            Assert.Empty(await service.GetRegisteredPrintersByDevice(box));

            // The account's other box has the Canon registered.
            var account = Assert.Single(await service.GetRegisteredAccountPrinters(box));
            Assert.Equal(("Canon", "3CX04711", TestNetwork.Canon), (account.ManufactorName, account.SerialNo, account.IpAddress));

            var hp = new PrinterInfo { ManufacturerName = "HP", ModelName = "HP LaserJet Pro M404dn", SerialNo = "PHBQK12345", IpAddress = TestNetwork.Hp, DeviceSerial = StandIn.Box };
            Assert.Equal(1, await service.SyncRegisteredPrinters(new List<PrinterInfo> { hp }));
            Assert.Equal("PHBQK12345", (await service.GetRegisteredPrintersByDevice(box)).Single().SerialNo);
            Assert.Equal(2, (await service.GetRegisteredAccountPrinters(box)).Count);

            Assert.Equal(1, await service.SyncClearedPrinters(StandIn.Box));
            Assert.Empty(await service.GetRegisteredPrintersByDevice(box));
        }

        [Fact]
        public async Task GivesTheMonitoringPrinterFromTheLatestDataAndTakesTheMib()
        {
            var service = StandIn.Reset();
            var hp = new PrinterInfo { SerialNo = "PHBQK12345", IpAddress = TestNetwork.Hp, DeviceSerial = StandIn.Box };
            Assert.Null(await service.GetMonitoringPrinter(hp));

            var data = new PrinterMonitoringDataRequest(new MonitoringPrinterInfo { SerialNo = "PHBQK12345", ModelName = "HP LaserJet Pro M404dn", IpAddress = TestNetwork.Hp, PtlId = 1100 });
            data.PrinterRuleResults.Add(new PrinterRuleResult { PrinterRuleInfo = new PrinterRuleInfo { RuleCd = 7 }, Result = new Dictionary<string, string> { { "0", "15234" } } });
            await service.SendMonitoringDataToServer(data);
            var usage = await service.GetMonitoringPrinter(hp);
            Assert.Equal(("PHBQK12345", 15234, TestNetwork.Hp), (usage.PrinterSerialNo, usage.TotalPagecount, usage.Ip));

            var mib = new SendMibData { DeviceSerial = StandIn.Box, Serial = "PHBQK12345", Mib = new List<KeyValuePair<string, string>> { new("1.3.6.1.2.1.1.5.0", "HP LaserJet M404dn") } };
            Assert.Equal("S", (await service.SendMibToServer(mib)).Header.Status);
            Assert.Equal("HP LaserJet M404dn", (string)StandIn.Server.Received("/sendMIBToServer").Single()["mib"][0]["Value"]);
        }
    }
}
