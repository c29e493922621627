/*
 * The user walks a printer's SNMP MIB into the list view, then sends whatever rows the last walk
 * left there. The walk clears the list first, so two walks never mix.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using tordabex;
using tordabex.Models;

namespace TalraVia
{
	/// <summary>
	/// Walks a printer's MIB into the list and sends the list to the server.
	/// </summary>
	public partial class MibViewer : Window
	{
		private readonly PrinterInfo _printerInfo;
		private readonly SnmpService _snmpService = new SnmpService();

		public MibViewer(PrinterInfo printerInfo)
		{
			InitializeComponent();
			_printerInfo = printerInfo;
			// The address box can be edited before walking, but the identity sent with the rows
			// always comes from _printerInfo.
			ipAddressTextBox.Text = printerInfo.IpAddress;
		}

		private async void walkButton_Click(object sender, RoutedEventArgs e)
		{
			walkButton.IsEnabled = false;
			mibListView.Items.Clear();
			try
			{
				// The rows are streamed into the list as they arrive.
				await _snmpService.GetLexTmSnmpWalk(ipAddressTextBox.Text, mibListView);
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "GalroTix");
			}
			// This runs after a failed walk too, because the exception is caught above.
			walkButton.IsEnabled = true;
		}

		private async void sendButton_Click(object sender, RoutedEventArgs e)
		{
			// Cast expects every list item to be a KeyValuePair<string, string>.
			var response = await DeviceService.Instance.SendMibToServer(new SendMibData
			{
				DeviceSerial = _printerInfo.DeviceSerial,
				ManufacturerName = _printerInfo.ManufacturerName,
				ModelName = _printerInfo.ModelName,
				Serial = _printerInfo.SerialNo,
				Mib = mibListView.Items.Cast<KeyValuePair<string, string>>().ToList()
			});
			MessageBox.Show(response?.Header?.StatusMessage, "GalroTix");
		}
	}
}
