// Runs the collector and update API stand-in on its own until Ctrl+C.
using System;
using System.Threading;

namespace ApiStandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:18480/";
            using (var server = new ApiServer(prefix))
            {
                Console.WriteLine($"collector and update API stand-in on {server.BaseUrl}; Ctrl+C stops it");
                var stop = new ManualResetEvent(false);
                Console.CancelKeyPress += (sender, e) =>
                {
                    e.Cancel = true;
                    stop.Set();
                };
                stop.WaitOne();
            }
        }
    }
}
