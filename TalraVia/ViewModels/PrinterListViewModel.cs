/*
 * Fills the shared AppGlobal.PrinterInfos with the printers the server holds for the logged-in
 * box.
 */
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using TalraVia.Biz;
using tordabex;
using tordabex.Models;

namespace TalraVia.ViewModels
{
	public class PrinterListViewModel
	{
		private readonly ILogger _logger;
		private readonly DeviceService _deviceService;

		public PrinterListViewModel(ILogger logger, DeviceService deviceService)
		{
			_logger = logger;
			_deviceService = deviceService;
		}

		public AppGlobal AppGlobal => AppGlobal.GetAppGlobal();

		/// <summary>
		/// Replaces the registered printer list with the one the server holds for this box.
		/// </summary>
		public async Task GetRegisteredPrinters()
		{
			// The box is identified by the DeviceSerial stored in the shared login info.
			var printers = await _deviceService.GetRegisteredPrintersByDevice(new IoTDeviceInfo { SerialNo = AppGlobal.LoginInfo.DeviceSerial });
			_logger?.LogInformation($"GetRegisteredPrinters: {printers?.Count}");
			// The list is cleared first, so a null result from the server leaves it empty rather
			// than keeping the old entries; each Add raises its own collection change.
			AppGlobal.PrinterInfos.Clear();
			printers?.ForEach(AppGlobal.PrinterInfos.Add);
		}
	}
}
