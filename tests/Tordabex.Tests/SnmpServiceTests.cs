using System.Linq;
using tordabex;
using Xunit;

namespace Tordabex.Tests
{
    public class SnmpServiceTests
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so each test gets its own SnmpService.
        /// </summary>
        private readonly SnmpService _snmp = new SnmpService();

        [Fact]
        public void IdentifiesPrinterBySysDescVendorModelAndSerial()
        {
            Assert.Equal("HP LaserJet Pro M404dn, FW:002.2301A, SN:PHBQK12345", _snmp.GetSysDesc(TestNetwork.Hp));
            Assert.Equal("Canon MF644C", _snmp.GetVendorName(TestNetwork.Canon));
            // The first OID of each list is missing on the printer, so the second one answers.
            var modelOids = new[] { "1.3.6.1.2.1.43.99.1.0", "1.3.6.1.2.1.25.3.2.1.3.1" };
            var serialOids = new[] { "1.3.6.1.2.1.43.99.2.0", "1.3.6.1.2.1.43.5.1.1.17.1" };
            // GetModelName tries the OIDs in order and returns the first answer. With only the
            // unanswered OID, it returns null.
            Assert.Equal("HP LaserJet Pro M404dn", _snmp.GetModelName(TestNetwork.Hp, modelOids));
            // The Canon's serial comes back with a hyphen, unlike the serial registered for it.
            Assert.Equal("3CX-04711", _snmp.GetSerialNumber(TestNetwork.Canon, serialOids));
            Assert.Null(_snmp.GetModelName(TestNetwork.Hp, new[] { "1.3.6.1.2.1.43.99.1.0" }));
        }

        [Fact]
        public void ReadsCommonSupplyAndAlertData()
        {
            var common = _snmp.GetCommonSnmpData(TestNetwork.Hp).ToDictionary(r => r.PrinterRuleInfo.RuleCd, r => r.Result.Values.Single());
            // Common data comes as rules 10, 20, 21 and 22 in that order, each with a single
            // value.
            Assert.Equal(new[] { 10, 20, 21, 22 }, common.Keys.ToArray());
            Assert.Equal("4", common[10]);
            Assert.Equal("3", common[21]);
            Assert.All(_snmp.GetCommonSnmpData(TestNetwork.Hp), r => Assert.Equal(1, r.PrinterRuleInfo.Protocol));

            // Each supply column is followed row by row until the walk leaves it.
            var supply = _snmp.GetSupplySnmpData(TestNetwork.Canon).ToDictionary(r => r.PrinterRuleInfo.RuleCd, r => r.Result);
            Assert.Equal(new[] { "black", "cyan" }, supply[300].Values);
            // Supply results are keyed by the full OID of each row, so rule 260 has one entry per
            // supply row, here rows 1 and 2.
            Assert.Equal(new[] { "1.3.6.1.2.1.43.11.1.1.9.1.1", "1.3.6.1.2.1.43.11.1.1.9.1.2" }, supply[260].Keys);
            Assert.Equal(new[] { "40", "75" }, supply[260].Values);
            // The Canon gives five supply rules in all.
            Assert.Equal(5, supply.Count);

            // The Canon alert text is UTF-8, so it travels as hex and is decoded back.
            var alert = Assert.Single(_snmp.GetAlertSnmpData(TestNetwork.Canon));
            Assert.Equal(100, alert.PrinterRuleInfo.RuleCd);
            Assert.Equal("토너 부족", alert.Result["1.3.6.1.2.1.43.18.1.1.8.1.1"]);
            Assert.Equal("Cartridge low", _snmp.GetAlertSnmpData(TestNetwork.Hp).Single().Result.Values.Single());
        }

        [Fact]
        public void WalksTheWholeMib()
        {
            var walk = _snmp.GetSnmpWalk(TestNetwork.Hp);
            Assert.Equal(15, walk.Count);
            Assert.Equal("1.3.6.1.2.1.1.1.0", walk.First().Key);
            Assert.Contains(new System.Collections.Generic.KeyValuePair<string, string>("1.3.6.1.2.1.43.10.2.1.4.1.1", "15234"), walk);
        }

        [Fact]
        public void AnAddressWithoutAgentGivesNull()
        {
            // The box's own address runs no SNMP agent. The get, get-next and description helpers
            // give null, while the alert data is an empty collection, not null.
            Assert.Null(_snmp.GetFromOids(TestNetwork.Agent, new[] { "1.3.6.1.2.1.1.1.0" }));
            Assert.Null(_snmp.GetNextFromOids(TestNetwork.Agent, new[] { "1.3.6.1.2.1.1.1.0" }));
            Assert.Null(_snmp.GetSysDesc(TestNetwork.Agent));
            Assert.Empty(_snmp.GetAlertSnmpData(TestNetwork.Agent));
        }

        [Fact]
        public void ConvertsHexTextToAscii()
        {
            // Bytes above the ASCII range, here FD and E8, are dropped, so only 41 42 become "AB".
            Assert.Equal("AB", _snmp.ConvertHexToAscii("FD E8 41 42"));
            Assert.Equal("Hi", _snmp.ConvertHexToAscii("48 69"));
            // Text that is not hex pairs is returned unchanged.
            Assert.Equal("plain text", _snmp.ConvertHexToAscii("plain text"));
        }
    }
}
