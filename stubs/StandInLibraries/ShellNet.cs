// Stand-in for the Shell.NET library (not served by NuGet here), written from its caller in this
// repository only: Bash.Command runs the command with bash -c and returns what it printed.
using System.Diagnostics;

namespace Shell.NET
{
    public class BashResult
    {
        public BashResult(string output)
        {
            Output = output;
        }

        public string Output { get; }
    }

    public class Bash
    {
        /// <summary>
        /// With redirect the standard output is captured into Output; without it the command
        /// prints to this process's own output and Output is null.
        /// </summary>
        public BashResult Command(string input, bool redirect = false)
        {
            var startInfo = new ProcessStartInfo("bash")
            {
                RedirectStandardOutput = redirect,
                UseShellExecute = false
            };
            startInfo.ArgumentList.Add("-c");
            startInfo.ArgumentList.Add(input);
            using (var process = Process.Start(startInfo))
            {
                var output = redirect ? process.StandardOutput.ReadToEnd() : null;
                process.WaitForExit();
                return new BashResult(output);
            }
        }
    }
}
