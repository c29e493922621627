// Stand-in for the ArpLookup library (not served by NuGet here), written from its caller in this
// repository only: Arp.LookupAsync reads the kernel's neighbour table in /proc/net/arp.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading.Tasks;

namespace ArpLookup
{
    public static class Arp
    {
        /// <summary>
        /// The hardware address of a complete entry for the IP, or null when there is none.
        /// </summary>
        public static async Task<PhysicalAddress> LookupAsync(IPAddress ip)
        {
            var lines = await File.ReadAllLinesAsync("/proc/net/arp");
            foreach (var columns in lines.Skip(1).Select(l => l.Split(' ', StringSplitOptions.RemoveEmptyEntries)))
            {
                // Columns: IP address, HW type, Flags, HW address, Mask, Device; flags 0x0 is
                // an incomplete entry.
                if (columns.Length >= 4 && columns[0] == ip.ToString() && columns[2] != "0x0")
                {
                    return PhysicalAddress.Parse(columns[3].ToUpperInvariant());
                }
            }
            return null;
        }
    }
}
