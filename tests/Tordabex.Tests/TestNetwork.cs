using System.Diagnostics;
using Xunit;

// The tests share the conf folder under the test's own base directory, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tordabex.Tests
{
    /// <summary>
    /// The printers of the test network (stubs/testnet.sh); the tests run inside galrotix-agent.
    /// </summary>
    public static class TestNetwork
    {
        public const string Hp = "10.77.0.10";
        public const string Canon = "10.77.0.11";
        public const string Agent = "10.77.0.1";
        public const string SwitchedOff = "10.77.0.99";

        public static string Run(string command)
        {
            var startInfo = new ProcessStartInfo("bash") { RedirectStandardOutput = true };
            startInfo.ArgumentList.Add("-c");
            startInfo.ArgumentList.Add(command);
            using var process = Process.Start(startInfo);
            var output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return output.Trim();
        }

        /// <summary>The hardware address that both printers answer from.</summary>
        public static string PrinterMac => Run("ip -n galrotix-lan -br link show veth-lan | awk '{print $3}'");
    }
}
