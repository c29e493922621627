using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using tordabex;
using tordabex.Services;
using Xunit;

namespace Tordabex.Tests
{
    public class UtilsTests
    {
        [Fact]
        public void FileCopyMovesTheFileAndRefusesAMissingOne()
        {
            var folder = Directory.CreateTempSubdirectory().FullName;
            var source = Path.Combine(folder, "a.txt");
            File.WriteAllText(source, "data");

            Utils.FileCopy(source, Path.Combine(folder, "b.txt"));

            // FileCopy leaves no source behind, so it acts as a move, and the target keeps the
            // same text.
            Assert.False(File.Exists(source));
            Assert.Equal("data", File.ReadAllText(Path.Combine(folder, "b.txt")));
            // The source was moved away above, so a second call finds nothing to copy and throws.
            Assert.Throws<FileNotFoundException>(() => Utils.FileCopy(source, Path.Combine(folder, "c.txt")));
        }

        [Fact]
        public async Task FindsAddressesOfThisBoxAndOfAPrinter()
        {
            // The box has exactly one local address: the agent end of the test network. Its MAC is
            // compared case-insensitively with what the kernel reports for that interface.
            Assert.Equal(new[] { TestNetwork.Agent }, Utils.GetLocalIPs());
            var ownMac = TestNetwork.Run("cat /sys/class/net/veth-agent/address");
            Assert.Equal(ownMac, Utils.MacAddress(), ignoreCase: true);

            // One ping with a one-second limit makes the box reach the printer before its MAC is
            // looked up. The ping output is ignored.
            TestNetwork.Run($"ping -c 1 -W 1 {TestNetwork.Hp}");
            Assert.Equal(TestNetwork.PrinterMac, Utils.TryGetMacAddressOnLinux(TestNetwork.Hp), ignoreCase: true);
            // An address followed by a shell command separator gives an empty string, not a MAC.
            Assert.Equal(string.Empty, Utils.TryGetMacAddressOnLinux("10.77.0.10; reboot"));

            // A printer that does not answer the serial OID is still found, without a serial.
            var service = StandIn.Reset();
            // The first find rule now reads the serial only from an OID that the printer does not
            // answer.
            StandIn.Server.Data["findRules"][0]["serialOid"] = new JArray("1.3.6.1.2.1.43.99.2.0");
            var printer = await Utils.GetPrinter(new SnmpService(), service, TestNetwork.Hp);
            Assert.Equal(("HP LaserJet Pro M404dn", ""), (printer.ModelName, printer.SerialNo));
        }
    }

    public class ConfigurationTests
    {
        [Fact]
        public void ConfFileIsWrittenAndReadBackOnlyInsideTheConfFolder()
        {
            MpsConfigurationManager.SetConfigInfo("sample.json", "{\"a\":1}");
            Assert.Equal("{\"a\":1}", MpsConfigurationManager.GetConfigInfo("sample.json"));
            Assert.True(File.Exists(Path.Combine(AppContext.BaseDirectory, "galrotix", "conf", "sample.json")));

            // A relative path climbing out of the conf folder and an absolute path outside it are
            // both refused, for writes and reads alike.
            Assert.Throws<UnauthorizedAccessException>(() => MpsConfigurationManager.SetConfigInfo("../escape.json", "{}"));
            Assert.Throws<UnauthorizedAccessException>(() => MpsConfigurationManager.GetConfigInfo("/etc/hostname"));
            Assert.False(File.Exists(Path.Combine(AppContext.BaseDirectory, "galrotix", "escape.json")));
        }

        [Fact]
        public void ReadMaxLogFileChoosesTheLongestMatchingName()
        {
            var logs = Path.Combine(Directory.CreateTempSubdirectory().FullName, "logs");
            Directory.CreateDirectory(logs);
            // By plain string order the ".9" file would sort after ".10". The expected "tenth"
            // shows that name length decides.
            File.WriteAllText(Path.Combine(logs, "agentlog-2026-12-14.log"), "first");
            File.WriteAllText(Path.Combine(logs, "agentlog-2026-12-14.log.9"), "ninth");
            File.WriteAllText(Path.Combine(logs, "agentlog-2026-12-14.log.10"), "tenth");
            File.WriteAllText(Path.Combine(logs, "updatelog-2026-12-14.log.100"), "update");

            Assert.Equal("tenth", MpsConfigurationManager.ReadMaxLogFile(logs, "agentlog-2026-12-14.log"));
            // The result is null both when no file matches the given name and when the folder does
            // not exist.
            Assert.Null(MpsConfigurationManager.ReadMaxLogFile(logs, "agentlog-2026-12-13.log"));
            Assert.Null(MpsConfigurationManager.ReadMaxLogFile(Path.Combine(logs, "none"), "agentlog"));
        }

        [Fact]
        public void EncryptServiceRoundTrips()
        {
            var secret = EncryptService.encrypt("password 비밀번호");
            Assert.Matches(new Regex("^[A-Za-z0-9+/=]+$"), secret);
            Assert.Equal("password 비밀번호", EncryptService.decrypt(secret));
        }
    }
}
