/*
 * Gathers host and device helpers: moving a file, reading MAC addresses from arp output or from
 * the local interfaces, choosing the active network interface and its IPv4 addresses, and
 * identifying a printer. GetPrinter ties SnmpService and DeviceService together: the SNMP system
 * text goes to DeviceService's rule lookup, and the OID lists it returns drive the model and
 * serial reads. Every method is static, and none keeps state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using tordabex.Models;
using IO = System.IO;
using ArpLookup;

namespace tordabex
{
    public class Utils
    {
        /// <summary>
        /// Moves rather than copies, so the source is gone afterwards. A missing source throws
        /// FileNotFoundException with the path, and MoveTo itself throws if destPath already
        /// exists.
        /// </summary>
        public static void FileCopy(string srcPath, string destPath)
        {
            IO.FileInfo oFileInfo = new IO.FileInfo(srcPath);

            if (!oFileInfo.Exists)
                throw new IO.FileNotFoundException("Source file does not exist or could not be found: " + srcPath);

            oFileInfo.MoveTo(destPath);
        }

        public static string TryGetMacAddressOnLinux(string ip)
        {
            // Only text that parses as an IP address reaches the arp command line, and it is
            // written as that IPAddress's own string. Anything else returns an empty string
            // without running the command.
            if (!IPAddress.TryParse(ip, out var parsedIp))
            {
                return string.Empty;
            }
            string command = "arp -a " + parsedIp;

            var shell = new Shell.NET.Bash();
            var result = shell.Command(command, true);
            var sb = new StringBuilder();
            // Matches six groups of two hex digits with optional colons, ignoring case, so both
            // "aa:bb:cc:dd:ee:ff" and "AABBCCDDEEFF" match. Several matches are joined as "m1;m2",
            // and no match gives "".
            string macPattern = @"(([a-f0-9]{2}:?){6})";
            int matchCount = 0;

            foreach (Match match in Regex.Matches(result.Output, macPattern, RegexOptions.IgnoreCase))
            {
                if(matchCount > 0)
                {
                    sb.Append(";");
                }
                sb.Append(match.ToString());
                matchCount++;
            }
            

            return sb.ToString();
        }

        /// <summary>
        /// Returns null when the system description is empty, when the rule lookup returns null, or
        /// when the rule lacks either OID list. A PrinterInfo is built only when both ModelNameOid
        /// and SerialOid are present.
        /// </summary>
        public static async Task<PrinterInfo> GetPrinter(SnmpService snmpService, DeviceService deviceService ,string ipAddress)
        {
            var sysDesc = snmpService.GetSysDesc(ipAddress);
            if (string.IsNullOrEmpty(sysDesc))
            {
                return null;
            }
            var vendorName = snmpService.GetVendorName(ipAddress);

            var response = await deviceService.GetFindPrinterRuleAsync(
                new Dictionary<string, string>
                {
                    { "sysDesc", sysDesc},
                    { "vendorName",  vendorName},
                });

            if (response == null)
            {
                return null;
            }

            var vendor = response.VendorName;
            if (response.ModelNameOid != null)
            {
                var modelName = snmpService.GetModelName(ipAddress, response.ModelNameOid.ToArray());

                //Hack
                if (vendor.ToLower().StartsWith("fuji") || vendor.ToLower().StartsWith("samsung"))
                {
                    if (!sysDesc.ToLower().Contains(modelName.ToLower()))
                    {
                        modelName = sysDesc.Split(';')[0];
                    }
                }

                if (response.SerialOid != null)
                {
                    var serialNumber = snmpService.GetSerialNumber(ipAddress, response.SerialOid.ToArray());
                    string macAddress = "";

                    try
                    {
                        // An ARP failure does not stop the result; the exception message itself is
                        // stored as MacAddress.
                        macAddress = (await Arp.LookupAsync(IPAddress.Parse(ipAddress)))?.ToString();
                    }
                    catch (Exception e)
                    {
                        macAddress = e.Message;
                    }

                    return new PrinterInfo()
                    {
                        ManufacturerName = vendor,
                        ModelName = modelName,
                        SerialNo = Regex.Replace(serialNumber?.Trim() ?? string.Empty, @"[^a-zA-Z0-9\s]", ""),
                        IpAddress = ipAddress,
                        MacAddress = macAddress
                    };
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first interface, in the order the OS lists them, that is up, is neither
        /// loopback nor tunnel, has no "virtual" in its name or description, and is not the
        /// loopback adapter. It returns null when none qualifies or no network is available.
        /// </summary>
        public static NetworkInterface IsNetworkAvailable()
        {
            if (!NetworkInterface.GetIsNetworkAvailable())
            {
                return null;
            }

            foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (ni.OperationalStatus == OperationalStatus.Up
                    && ni.NetworkInterfaceType != NetworkInterfaceType.Loopback
                    && ni.NetworkInterfaceType != NetworkInterfaceType.Tunnel
                    && ni.Description.IndexOf("virtual", StringComparison.OrdinalIgnoreCase) < 0
                    && ni.Name.IndexOf("virtual", StringComparison.OrdinalIgnoreCase) < 0
                    && !ni.Description.Equals("Microsoft Loopback Adapter", StringComparison.OrdinalIgnoreCase))
                {
                    return ni;
                }
            }
            return null;
        }

        /// <summary>
        /// Collects only the IPv4 unicast addresses of that one interface, and returns an empty
        /// list when no interface is chosen.
        /// </summary>
        public static List<string> GetLocalIPs()
        {
            var addresses = new List<string>();

            NetworkInterface ni = IsNetworkAvailable();

            if (ni != null)
            {
                foreach (UnicastIPAddressInformation ip in ni.GetIPProperties().UnicastAddresses)
                {
                    if (ip.Address.AddressFamily == AddressFamily.InterNetwork)
                    {
                        addresses.Add(ip.Address.ToString());
                    }
                }
            }
            return addresses;
        }

        /// <summary>
        /// Formats the first up interface's 12-hex-digit address as "AA:BB:CC:DD:EE:FF", passing over
        /// the loopback, whose all-zero address Linux reports as up. It throws
        /// when no interface qualifies or the address is shorter than 12 digits.
        /// </summary>
        public static string MacAddress()
        {
            string physicalAddress = NetworkInterface.GetAllNetworkInterfaces().Where(nic => nic.OperationalStatus == OperationalStatus.Up && nic.NetworkInterfaceType != NetworkInterfaceType.Loopback && nic.GetPhysicalAddress().ToString().Length > 0)
                                                                             .Select(nic => nic.GetPhysicalAddress().ToString()).FirstOrDefault();
            // "001A2B3C4D5E" becomes "00:1A:2B:3C:4D:5E", and any digits after the twelfth are
            // dropped.
            return physicalAddress.Substring(0, 2) + ":" + physicalAddress.Substring(2, 2) + ":" + physicalAddress.Substring(4, 2) + ":" + physicalAddress.Substring(6, 2) + ":" + physicalAddress.Substring(8, 2) + ":" + physicalAddress.Substring(10, 2);
        }
    }
}
