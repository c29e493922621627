using System;
using System.IO;
using ApiStandIn;
using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json.Linq;
using tordabex;
using tordabex.Models;

namespace Tordabex.Tests
{
    /// <summary>
    /// The collector stand-in inside the test process, with the agent's own conf and log folders
    /// emptied before each test. DeviceService reads its base URL once, so the server is started
    /// before any test touches it.
    /// </summary>
    public static class StandIn
    {
        public const string Box = "GTX-LNX-0001";
        public static readonly ApiServer Server = Start();

        private static ApiServer Start()
        {
            var server = ApiServer.OnFreePort();
            Environment.SetEnvironmentVariable("GALROTIX_COLLECTOR_URL", server.BaseUrl + "/api/v3/iotdevicemonitoring");
            return server;
        }

        public static DeviceService Reset()
        {
            Server.Reset();
            foreach (var folder in new[] { "galrotix", "logs" })
            {
                var path = Path.Combine(AppContext.BaseDirectory, folder);
                if (Directory.Exists(path))
                {
                    Directory.Delete(path, true);
                }
            }
            return DeviceService.Instance;
        }

        public static void WriteLoginInfo()
        {
            MpsConfigurationManager.SetLoginInfo(new LoginInfo { DeviceSerial = Box, LoginId = "installer", Password = "galro!23", RentalCompanyId = 7, AccountId = 42 });
        }

        /// <summary>Registers both printers of the test network to the box, so no sweep runs.</summary>
        public static void RegisterPrinters()
        {
            Server.Data["registeredPrinters"][Box] = JArray.Parse(@"[
                { 'manufacturerName': 'HP', 'modelName': 'HP LaserJet Pro M404dn', 'serialNo': 'PHBQK12345', 'ipAddress': '10.77.0.10', 'deviceSerial': 'GTX-LNX-0001' },
                { 'manufacturerName': 'Canon', 'modelName': 'Canon MF644C', 'serialNo': '3CX04711', 'ipAddress': '10.77.0.11', 'deviceSerial': 'GTX-LNX-0001' } ]");
        }

        /// <summary>A provisioned agent whose printers are registered, after its first Run.</summary>
        public static DeviceClient ProvisionedAgent()
        {
            Reset();
            WriteLoginInfo();
            RegisterPrinters();
            var agent = new DeviceClient(NullLogger.Instance);
            agent.Run().Wait();
            return agent;
        }
    }
}
