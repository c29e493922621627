using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ApiStandIn;
using BrivoLin;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BrideRa.Tests
{
    /// <summary>
    /// The updater's folder is this test's base directory; the agent's folder is the one above it.
    /// The update API stand-in runs in the test process, inside the agent namespace.
    /// </summary>
    public class UpdateManagerTests
    {
        private static readonly ApiServer Server = Start();
        private static readonly string AgentFolder = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ".."));
        private static readonly string Conf = Path.Combine(AgentFolder, "galrotix", "conf");

        private static ApiServer Start()
        {
            var server = ApiServer.OnFreePort();
            Environment.SetEnvironmentVariable("GALROTIX_UPDATE_URL", server.BaseUrl + "/api/v3/iotdeviceupdate");
            return server;
        }

        public UpdateManagerTests()
        {
            Server.Reset();
            foreach (var folder in new[] { "galrotix", "rules", "download" }.Select(f => Path.Combine(AgentFolder, f)).Where(Directory.Exists))
            {
                Directory.Delete(folder, true);
            }
            File.Delete(Path.Combine(AgentFolder, "release-notes.txt"));
            Directory.CreateDirectory(Conf);
        }

        private static void WriteDeviceInfo()
        {
            File.WriteAllText(Path.Combine(Conf, "deviceInfo.json"), "{\"tnDeviceId\":1001,\"rentalcompanyId\":7,\"accountId\":42,\"serialNo\":\"GTX-LNX-0001\",\"provisioned\":true,\"useYn\":\"Y\"}");
        }

        [Fact]
        public async Task ANewerVersionReplacesTheAgentsFilesAndIsRecorded()
        {
            WriteDeviceInfo();

            await new UpdateManager(NullLogger.Instance).OnScheduledTimedEvent();

            var asked = Server.Received("/getUpdateInfo").Single();
            Assert.Equal("GTX-LNX-0001", (string)asked["deviceSerial"]);
            Assert.Equal("3.0.0.8", (string)asked["version"]);
            Assert.Equal("GalroTix monitoring agent 3.0.1.0\n", File.ReadAllText(Path.Combine(AgentFolder, "release-notes.txt")));
            Assert.Equal("Canon MF644C\nHP LaserJet Pro M404dn\n", File.ReadAllText(Path.Combine(AgentFolder, "rules", "printer-models.txt")));
            Assert.False(Directory.Exists(Path.Combine(AgentFolder, "download")));
            Assert.Equal("3.0.1.0", MpsConfigurationManager.GetCurrentVersionInfo().Version);

            // Versions compare by number: 3.0.10.0 is newer than 3.0.9.0.
            var package = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "standin-packages", "3.0.10.0");
            Directory.CreateDirectory(package);
            File.WriteAllText(Path.Combine(package, "release-notes.txt"), "GalroTix monitoring agent 3.0.10.0\n");
            try
            {
                File.WriteAllText(Path.Combine(Conf, "versions.json"), "{\"version\":\"3.0.9.0\",\"appType\":\"ZIP\",\"deviceType\":\"PS\"}");
                await new UpdateManager(NullLogger.Instance).OnScheduledTimedEvent();
                Assert.Equal("3.0.10.0", MpsConfigurationManager.GetCurrentVersionInfo().Version);
            }
            finally
            {
                Directory.Delete(package, true);
            }
        }

        [Fact]
        public async Task NoNewerVersionChangesNothing()
        {
            WriteDeviceInfo();
            var current = "{\"version\":\"3.0.1.0\",\"appType\":\"ZIP\",\"deviceType\":\"PS\"}";
            File.WriteAllText(Path.Combine(Conf, "versions.json"), current);

            await new UpdateManager(NullLogger.Instance).OnScheduledTimedEvent();

            Assert.Equal("3.0.1.0", (string)Server.Received("/getUpdateInfo").Single()["version"]);
            Assert.Equal(current, File.ReadAllText(Path.Combine(Conf, "versions.json")));
            Assert.False(File.Exists(Path.Combine(AgentFolder, "release-notes.txt")));
        }

        [Fact]
        public void ReadMaxLogFileKeepsACharacterSplitAcrossReads()
        {
            var logs = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "logs");
            Directory.CreateDirectory(logs);
            var text = new string('a', 1023) + "업데이트 완료";
            File.WriteAllText(Path.Combine(logs, "updatelog-2026-12-14.log"), text);

            Assert.Equal(text, MpsConfigurationManager.ReadMaxLogFile(logs, "updatelog-2026-12-14.log"));
        }

        [Fact]
        public async Task WithoutDeviceInfoNothingIsAsked()
        {
            await new UpdateManager(NullLogger.Instance).OnScheduledTimedEvent();

            Assert.Empty(Server.Received("/getUpdateInfo"));
            Assert.False(File.Exists(Path.Combine(Conf, "versions.json")));
        }
    }
}
