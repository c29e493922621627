/*
 * Wraps a PrinterInfo as one row of the search list and adds the row's check box state, which is
 * the only value in this class that raises PropertyChanged, so a bound check box and the code
 * reading IsChecked stay in step.
 */
using System.ComponentModel;
using tordabex.Models;

namespace TalraVia.ViewModels
{
	/// <summary>
	/// A printer of the search list, with the check box state of its row.
	/// </summary>
	public class PrinterInfoItemViewModel : PrinterInfo, INotifyPropertyChanged
	{
		private bool _isChecked;

		public event PropertyChangedEventHandler PropertyChanged;

		public PrinterInfoItemViewModel()
		{
		}

		/// <summary>
		/// Copies the listed values once, so later assignments to this item's properties or to the
		/// source printer's properties don't affect the other.
		/// </summary>
		public PrinterInfoItemViewModel(PrinterInfo printerInfo)
		{
			ManufacturerName = printerInfo.ManufacturerName;
			ModelName = printerInfo.ModelName;
			SerialNo = printerInfo.SerialNo;
			IpAddress = printerInfo.IpAddress;
			MacAddress = printerInfo.MacAddress;
			DeviceSerial = printerInfo.DeviceSerial;
			Vendor = printerInfo.Vendor;
			IsLocal = printerInfo.IsLocal;
			ConnectedType = printerInfo.ConnectedType;
			Ciss = printerInfo.Ciss;
			UsbPath = printerInfo.UsbPath;
			Sync = printerInfo.Sync;
			Status = printerInfo.Status;
			RegDateTime = printerInfo.RegDateTime;
		}

		public bool IsChecked
		{
			get => _isChecked;
			// PropertyChanged is raised on every set, even when the value does not change.
			set
			{
				_isChecked = value;
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsChecked)));
			}
		}
	}
}
