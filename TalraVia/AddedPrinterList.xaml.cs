/*
 * A WPF window that lists the registered printers, shows the device's login details, and fetches
 * usage data for a chosen printer. Window_Loaded loads the registered printers through
 * PrinterListViewModel and binds the list to the shared AppGlobal.PrinterInfos collection. The
 * button handlers copy the serial from serialTextBox into the selected PrinterInfo objects before
 * they call DeviceService or PrinterUtils. Every usage lookup goes through GetMonitoringPrinter,
 * which puts its result in the lower list. Handlers that touch _appGlobal need Window_Loaded to
 * have finished first, because that is where the field is assigned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using tordabex;
using tordabex.Models;
using Microsoft.Extensions.Primitives;
using TalraVia.Biz;
using TalraVia.ViewModels;
using Microsoft.Extensions.Logging;

namespace TalraVia
{
	/// <summary>
	/// AddedPrinterList.xaml에 대한 상호 작용 논리
	/// </summary>
	public partial class AddedPrinterList : Window
	{
		DeviceService _deviceService;
		private List<PrinterInfo> items = new List<PrinterInfo>();
		private PrinterXmlService xmlService = new PrinterXmlService();
		/// <summary>
		/// Set by the caller before the window loads. When true, Window_Loaded shows versionInfo in
		/// bold red.
		/// </summary>
		public bool isOldVersion { get; set; }

		private ILogger _logger;
		private AppGlobal _appGlobal;
		private PrinterListViewModel _viewModel;

		public AddedPrinterList(ILogger logger)
		{
			InitializeComponent();

			_logger = logger;
			_deviceService = DeviceService.Instance;
			// The handler is attached in code rather than through a list event, so it is also
			// called for events already marked as handled.
			addedPrinterListView.AddHandler(System.Windows.Controls.Control.MouseDoubleClickEvent, new RoutedEventHandler(addedPrinterListView_MouseDoubleClick));

			_viewModel = new PrinterListViewModel(_logger, _deviceService);
		}

		/// <summary>
		/// If GetRegisteredPrinters throws, the error is logged and shown, and binding still goes
		/// ahead with whatever AppGlobal already holds.
		/// </summary>
		private async Task BindingViewModel()
		{
			try
			{
				await _viewModel.GetRegisteredPrinters();
			}
			catch (Exception ex)
			{
				_logger.LogError($"_viewModel.GetRegisteredPrinters(): {ex.Message}");
				MessageBox.Show($"GetRegisteredPrinters(): {ex.Message}");
			}

			DataContext = _viewModel;
			_appGlobal = _viewModel.AppGlobal;
			addedPrinterListView.ItemsSource = _appGlobal.PrinterInfos;

			// The three boxes are bound OneWay to LoginInfo, so the serial the handlers read from
			// serialTextBox comes from the stored login.
			rentalcompanyIdTextBox.SetBinding(TextBox.TextProperty, new Binding("RentalCompanyId") { Source = _viewModel.AppGlobal.LoginInfo, Mode = BindingMode.OneWay });
			accountIdTextBox.SetBinding(TextBox.TextProperty, new Binding("AccountId") { Source = _viewModel.AppGlobal.LoginInfo, Mode = BindingMode.OneWay });
			serialTextBox.SetBinding(TextBox.TextProperty, new Binding("DeviceSerial") { Source = _viewModel.AppGlobal.LoginInfo, Mode = BindingMode.OneWay });
		}

		private async void Window_Loaded(object sender, RoutedEventArgs e)
		{
			if(isOldVersion)
			{
				versionInfo.Foreground = Brushes.Red;
				versionInfo.FontWeight = FontWeights.Bold;
			}
			await this.BindingViewModel();

		}

		private void addNetworkPrinter_Click(object sender, RoutedEventArgs e)
		{
			AddNetworkPrinters addNetworkPrinters = new AddNetworkPrinters(_logger);
			addNetworkPrinters.Owner = this;
			// Dims this window while the dialog is open. ShowDialog blocks until the dialog
			// closes, and then full opacity is restored.
			this.Opacity = 0.88;
			addNetworkPrinters.ShowDialog();
			this.Opacity = 1;
		}

		private async void syncPrinterListButton_Click(object sender, RoutedEventArgs e)
		{
			var syncList = addedPrinterListView.SelectedItems.Cast<PrinterInfo>().ToList();
			if (syncList.Count > 0)
			{
				Mouse.OverrideCursor = Cursors.Wait;
				try
				{
					syncList.ForEach(printer => printer.DeviceSerial = serialTextBox.Text);
					// Each selected printer is uploaded first and then looked up one at a time.
					// After several are selected, the lower list shows only the last one.
					await PrinterUtils.MpsMonitoringServiceSync(syncList, _logger);
					//v1.1.0 2020-06-09 AddedPrinterList.MpsSyncPrinterListButton 사용량 오류 수정
					foreach (var p in syncList)
					{
						await GetMonitoringPrinter(p);
					}
				}
				catch (Exception ex)
				{
					_logger?.LogError($"syncPrinterListButton_Click: {ex.Message}");
					MessageBox.Show(ex.Message, "GalroTix");
				}
				finally
				{
					// An exception from the sync or the usage lookup also resets the cursor.
					Mouse.OverrideCursor = null;
				}
			}
		}

		private async void getMonitoringPrinterButton_Click(object sender, RoutedEventArgs e)
		{
			var items = addedPrinterListView.SelectedItems.Cast<PrinterInfo>().ToList();
            if(items.Count > 0)
			{
				// Only the first selected printer is queried.
				PrinterInfo printerInfo = items[0];
				printerInfo.DeviceSerial = serialTextBox.Text;
				try
				{
					await GetMonitoringPrinter(printerInfo);
				}
				catch (Exception ex)
				{
					_logger?.LogError($"GetMonitoringPrinter: {ex.Message}");
					MessageBox.Show(ex.Message, "GalroTix");
				}
			}
		}

		private async void deletePrinterListButton_Click(object sender, RoutedEventArgs e)
		{
			var items = addedPrinterListView.SelectedItems.Cast<PrinterInfo>().ToList();
			if(items.Count > 0)
			{
				var confirmResult = MessageBox.Show($"{MainApp.GetDynamicResourceString("askDeletePrinter")}", "GalroTix", MessageBoxButton.YesNo);
				if (confirmResult == MessageBoxResult.Yes)
				{
					var removes = new List<PrinterInfo>();
					// Entries are matched on the pair of IP address and serial number, not on
					// object identity.
					foreach (var m in _appGlobal.PrinterInfos)
					{
						foreach (var pr in items)
						{
							if (m.IpAddress == pr.IpAddress && m.SerialNo == pr.SerialNo)
							{
								removes.Add(m);
							}
						}
					}

					foreach (var r in removes)
					{
						_appGlobal.PrinterInfos.Remove(r);
					}

					int? result = 0;
					// Deleting the last printer clears the device's list on the server, using the
					// serial of the first selected item. Otherwise the remaining entries are sent.
					// For example, selecting two of three printers sends a list of one.
					if(_appGlobal.PrinterInfos.Count == 0)
					{
						var deviceSerial = items[0].DeviceSerial;
						result = await _deviceService.SyncClearedPrinters(deviceSerial);
					}
					else {
						var syncList = _appGlobal.PrinterInfos.ToList();
						result = await _deviceService.SyncRegisteredPrinters(syncList);
					}

					// Only a result of exactly 1 counts as success, so null is a failure too. The
					// entries have already left the shared collection when the failure message
					// appears.
					if(result != 1)
					{
						MessageBox.Show($"{MainApp.GetDynamicResourceString("failToDelete")}", "GalroTix");
						return;
					}
				}
			}
			else
			{
				MessageBox.Show($"{MainApp.GetDynamicResourceString("selectDeletePrinter")}", "GalroTix");
			}
		}

		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			var result = MessageBox.Show($"{MainApp.GetDynamicResourceString("askExit")}", "GalroTix", MessageBoxButton.YesNo);
			if (result == MessageBoxResult.Yes)
			{
				// Letting the close go ahead leads to Window_Closed, which ends the whole process.
				e.Cancel = false;
			}
			else
			{
				e.Cancel = true;
			}
		}

		private async void CheckBox_Changed(object sender, RoutedEventArgs e)
		{
			//v1.1.0 2020-06-09 AddedPrinterList.CheckBoxChanged Sync 오류수정
			await _deviceService.SyncRegisteredPrinters(_appGlobal.PrinterInfos.ToList());
		}

		private void isUseIBlock_Changed(object sender, RoutedEventArgs e)
		{
			var checkbox = (CheckBox)sender;
			var loginInfo = MpsConfigurationManager.GetLoginInfo();
			// When there is no stored login info, the setting is not saved.
			if (loginInfo != null)
			{
				loginInfo.IsUseIBlock = (bool)checkbox.IsChecked;
				MpsConfigurationManager.SetLoginInfo(loginInfo);
			}
		}

		private void Window_Closed(object sender, EventArgs e)
		{
			System.Environment.Exit(0);
		}

		private async void addedPrinterListView_MouseDoubleClick(object sender, RoutedEventArgs e)
		{
			// Only a ListViewItem sender is handled, since its Content holds the PrinterInfo.
			if (sender is System.Windows.Controls.ListView) return;

			var printerInfo = ((ListViewItem)sender).Content as PrinterInfo;
			if (printerInfo is null) return;

			await GetMonitoringPrinter(printerInfo);
		}

		public async Task GetMonitoringPrinter(PrinterInfo printerInfo)
		{
			// A new one-item list replaces ItemsSource on every call, so only the most recent
			// lookup is shown.
			var items = new List<MonitoringPrinter>();
			var monitoringPrinter = await PrinterUtils.GetMonitoringPrinter(_deviceService, printerInfo);
			if (monitoringPrinter != null)
			{
				monitoringPrinter.PrinterModelName = printerInfo.ModelName;
				// The printer is marked "S" only when the server returns usage data.
				printerInfo.Sync = "S";
				items.Add(monitoringPrinter);
				monitoringPrinterListView.ItemsSource = items;
				monitoringPrinterListView.Items.Refresh();
			}
			else
			{
				// When the server has no usage data, the user is asked to upload usage first.
				MessageBox.Show("서버에 사용량 정보가 없습니다. 사용량 업로드 버튼을 클릭해주세요");
			}
		}

		private async void AddedPrinterListView_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// The selection comes from the event source rather than from a field, and the serial
			// is copied in before the lookup, as in the button handler.
			var items = ((ListView)e.Source).SelectedItems.Cast<PrinterInfo>().ToList();
            if(items.Count > 0)
			{
				PrinterInfo printerInfo = items[0];
				printerInfo.DeviceSerial = serialTextBox.Text;
				await GetMonitoringPrinter(printerInfo);
			}
		}

		private void MibButton_OnClick(object sender, RoutedEventArgs e)
		{
			PrinterInfo selectedPrinter = null;

			var items = addedPrinterListView.SelectedItems.Cast<PrinterInfo>().ToList();
			if (items.Count > 0)
				selectedPrinter = items[0];
			else
				selectedPrinter = new PrinterInfo();
			
			selectedPrinter.DeviceSerial = serialTextBox.Text;

			MibViewer mibViewer = new MibViewer(selectedPrinter);
			mibViewer.Owner = this;
			mibViewer.ShowDialog();
		}
	}
}
