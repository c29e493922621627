using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using ArpLookup;
using Microsoft.Extensions.Logging;
using tordabex;
using tordabex.Models;

namespace TalraVia.Biz
{
	public static class PrinterUtils
	{
		public static List<string> GetLocalIPs()
		{
			return Utils.GetLocalIPs();
		}

		public static string GetMACAddressFromARP(string ipAddress)
		{
			return Arp.LookupAsync(IPAddress.Parse(ipAddress)).GetAwaiter().GetResult()?.ToString();
		}

		/// <summary>
		/// Adds the printers that are not registered yet (same IP and serial) to the registered
		/// ones, syncs the whole list with the server and stores it in printerInfos.json. Returns the
		/// list, or null when the server refused it.
		/// </summary>
		public static async Task<List<PrinterInfo>> AddPrinter(DeviceService deviceService, List<PrinterInfo> printers, ILogger logger)
		{
			var appGlobal = AppGlobal.GetAppGlobal();
			var registered = appGlobal.PrinterInfos.ToList();
			registered.AddRange(printers.Where(p => !registered.Any(r => r.IpAddress == p.IpAddress && r.SerialNo == p.SerialNo)));
			registered.ForEach(p => p.DeviceSerial = appGlobal.LoginInfo.DeviceSerial);

			var result = await deviceService.SyncRegisteredPrinters(registered);
			if (result != 1)
			{
				logger?.LogError($"SyncRegisteredPrinters: {result}");
				return null;
			}
			MpsConfigurationManager.SetPrinterInfos(registered);
			return registered;
		}

		/// <summary>
		/// Collects the printers' usage and sends it, as the agent does; returns the failures.
		/// </summary>
		public static async Task<string> MpsMonitoringServiceSync(List<PrinterInfo> printers, ILogger logger)
		{
			return await new MpsMonitoringManager(logger).MpsMonitoringServiceAsync(printers);
		}

		/// <summary>
		/// The usage the server holds for the printer, or null when it has none.
		/// </summary>
		public static async Task<MonitoringPrinter> GetMonitoringPrinter(DeviceService deviceService, PrinterInfo printerInfo)
		{
			return await deviceService.GetMonitoringPrinter(printerInfo);
		}
	}
}
