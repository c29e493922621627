/*
 * Finds printers on the network and gathers them into a shared list shown in the list view, from
 * which the selected entries, or all of them, are registered through the device service. An
 * automatic scan pings each address from .1 to .254 on the chosen local address's prefix, ten at a
 * time, and probes the hosts that answer over SNMP. The other paths are a lookup of one typed
 * address, which asks the server for a model rule, and a listing of the account's registered
 * printers, each probed again. All paths write to searchedPrinters. A running scan is tracked by
 * isBusy and _cancellationTokenSource, and the other buttons cancel it before they clear the list.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.Eventing.Reader;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using TalraVia.Biz;
using tordabex;
using tordabex.Models;
using LoginInfo = tordabex.Models.LoginInfo;
using TalraVia.ViewModels;
using Application = System.Windows.Application;
using Control = System.Windows.Controls.Control;

namespace TalraVia
{
    /// <summary>
    /// Interaction logic for AddNetworkPrinters.xaml
    /// </summary>
    public partial class AddNetworkPrinters : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Raised only by the SearchProgress setter, so the progress bar binding is the only
        /// property kept up to date this way.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        private int _searchProgress = 0;
        /// <summary>
        /// Counts the addresses finished in the current scan. The scan resets it to 0 and each
        /// probe adds one, so a full sweep with no cancellation ends at 254.
        /// </summary>
        public int SearchProgress
        {
            get => _searchProgress;
            set
            {
                _searchProgress = value; 
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SearchProgress)));
            }
        }

        /// <summary>
        /// Used here for AppGlobal (the login's device serial and the global printer list) and to
        /// reload registered printers on close.
        /// </summary>
        private PrinterListViewModel _printerListViewModel;
        private DeviceService _deviceService = DeviceService.Instance;
        /// <summary>
        /// Backs the list view, which binds to it as a plain list with no change notification, so
        /// every change here is followed by Items.Refresh.
        /// </summary>
        public List<PrinterInfoItemViewModel> searchedPrinters = new List<PrinterInfoItemViewModel>();
        /// <summary>
        /// Used by AddSearchedPrinter and GetPrinterInfo. _snmpService is the instance handed to
        /// Utils.GetPrinter during scans.
        /// </summary>
        private SnmpService snmp = new SnmpService();
        private SnmpService _snmpService = new SnmpService();
        /// <summary>
        /// Set on the UI thread when a scan starts and read by MultiScan on a worker thread to
        /// build the addresses.
        /// </summary>
        private string currentIp;
        private readonly ILogger _logger;
        /// <summary>
        /// The Progress&lt;int&gt; is created in the constructor on the UI thread, so its callback
        /// runs there even when Report is called from pool threads.
        /// </summary>
        private IProgress<int> _progress;
        private CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// True from the moment AutoSearchButton_Click starts a scan until its finally block. The
        /// other handlers check it to decide whether to cancel.
        /// </summary>
        private bool isBusy = false;

        public AddNetworkPrinters(ILogger logger)
        {
            InitializeComponent();
            this._logger = logger;
            _printerListViewModel = new PrinterListViewModel(_logger, DeviceService.Instance);
            this.DataContext = this;

            // Each probe reports 1, so this callback adds one finished address to the count.
            _progress = new Progress<int>(value =>
            {
                SearchProgress += value;
            });
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            GetLocalIPs();
            localIPCombo.SelectedIndex = 0;
            var ip = ((string)localIPCombo.SelectedItem).Split('.');

            if (ip.Length == 4)
            {
                ipAddressTextBox.FirstBox.Text = ip[0];
                ipAddressTextBox.SecondBox.Text = ip[1];
                ipAddressTextBox.ThirdBox.Text = ip[2];
                ipAddressTextBox.FourthBox.Text = "1";
            }
        } 

        private void GetLocalIPs()
        {
            // Items are added in the order PrinterUtils returns them, so index 0, which
            // Window_Loaded selects, is the first address returned.
            PrinterUtils.GetLocalIPs().ForEach(ip => { localIPCombo.Items.Add(ip); });
        }

        /// <summary>
        /// The button stays disabled for the whole scan. If a scan is still marked busy, it is
        /// cancelled and given 500 ms to reach its finally block. If it is still busy after that,
        /// the user is told to wait, and this finally block re-enables the button.
        /// </summary>
        private async void AutoSearchButton_Click(object sender, RoutedEventArgs e)
        {
            autoSearchButton.IsEnabled = false;
            try
            {
                if (isBusy)
                {
                    _cancellationTokenSource?.Cancel();
                    await Task.Delay(500);
                    if (isBusy)
                    {
                        MessageBox.Show("Please wait while the previous scan operation finishes.", "Scanning",
                            MessageBoxButton.OK, MessageBoxImage.Information);
                        return;
                    }
                }
                // Set before the first await so handlers that run while the scan is in flight see
                // it as busy.
                isBusy = true;

                SearchProgress = 0;
                statusTextBlock.Text = "Scanning...";
                // Shows an empty list right away. MultiScan clears the list again on the
                // dispatcher before probing.
                searchedPrinters.Clear();
                searchedPrinterListView.ItemsSource = searchedPrinters;
                searchedPrinterListView.Items.Refresh();

                currentIp = localIPCombo.SelectedItem.ToString();
                // A new source for each scan, so the other buttons cancel only the scan that is
                // currently running.
                _cancellationTokenSource = new CancellationTokenSource();
                var token = _cancellationTokenSource.Token;

                // Runs the sweep off the UI thread. If the token is cancelled before the delegate
                // starts, the awaited task is cancelled and OperationCanceledException reaches the
                // catch below. The returned list is not used here because entries are added to
                // searchedPrinters as they are found.
                await Task.Run(async () =>
                {
                    return await MultiScan(token);
                }, token);

                statusTextBlock.Text = "Scan completed";
            }
            catch (OperationCanceledException)
            {
                // Reached when MultiScan rethrows a cancellation, or when Task.Run never started.
                _logger?.LogInformation("Scan operation was canceled.");
                statusTextBlock.Text = "Scan canceled";
            }
            catch (Exception ex)
            {
                // Reached only by exceptions that escape MultiScan's own handlers, since MultiScan
                // shows and swallows non-cancellation errors itself.
                _logger?.LogError($"Unexpected error during scan: {ex.Message}");
                statusTextBlock.Text = "Scan error occurred";
                _cancellationTokenSource?.Cancel();
                MessageBox.Show($"An error occurred during the scan: {ex.Message}\n\n{ex.StackTrace}", "오류", MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
            finally
            {
                // Runs on every path, including the early return, so the window always goes back
                // to idle.
                isBusy = false;
                autoSearchButton.IsEnabled = true;
            }
        }

        /// <summary>
        /// Probes one address. A successful ping with a 1000 ms timeout leads to an SNMP query
        /// through Utils.GetPrinter, and a non-null result is added to searchedPrinters on the UI
        /// thread. Each failure is logged and swallowed so that one bad host does not stop the
        /// sweep.
        /// </summary>
        private async Task ScanAndCollectAsync(string ipAddr, List<PrinterInfoItemViewModel> list, CancellationToken token)
        {
            try
            {
                // SendPingAsync takes no token, so cancellation is checked here before the ping
                // and again after it.
                if (token.IsCancellationRequested)
                    return;
                
                using (var pinger = new Ping())
                {
                    // An address that does not answer within 1000 ms, or answers with a status
                    // other than Success, is skipped without an SNMP query but still counts toward
                    // progress.
                    PingReply reply = await pinger.SendPingAsync(ipAddr, 1000);
                    if (reply.Status == IPStatus.Success)
                    {
                        if (token.IsCancellationRequested)
                            return;
                        try
                        {
                            var printer = await Utils.GetPrinter(_snmpService, _deviceService, ipAddr);
                            _logger?.LogInformation($"{ipAddr}:{printer?.ModelName ?? "not a printer"}");
                        
                            if (printer != null)
                            {
                                printer.Status = "Connected";
                                // Background priority sits below input and rendering, so the
                                // window stays responsive while results arrive.
                                await Dispatcher.InvokeAsync(() =>
                                {
                                    // Once canceled, the scan adds nothing to the list that
                                    // another button has cleared.
                                    if (token.IsCancellationRequested)
                                        return;
                                    // The add and refresh run on the UI thread through the
                                    // dispatcher, which is where the other handlers also modify
                                    // the list.
                                    lock (searchedPrinters)
                                    {
                                        searchedPrinters.Add(new PrinterInfoItemViewModel(printer));
                                        searchedPrinterListView.Items.Refresh();
                                    }
                                }, System.Windows.Threading.DispatcherPriority.Background);
                            }
                        }
                        catch (SnmpSharpNet.SnmpException snmpEx)
                        {
                            // An SNMP failure from a host that answered the ping is logged as a
                            // warning and the host is treated as not a printer.
                            _logger?.LogWarning($"SNMP 오류 ({ipAddr}): {snmpEx.Message}");
                        }
                        catch (TimeoutException timeoutEx)
                        {
                            _logger?.LogWarning($"통신 타임아웃 ({ipAddr}): {timeoutEx.Message}");
                        }
                    }
                }
            }
            catch (PingException pingEx)
            {
                // Raised by Ping itself, for example when the address cannot be used. It is logged
                // at debug level only.
                _logger?.LogDebug($"Ping 실패 ({ipAddr}): {pingEx.Message}");
            }
            catch (OperationCanceledException)
            {
                _logger?.LogDebug($"작업 취소됨: {ipAddr}");
                // Task.Run을 사용하지 않으므로 재던지지 않음
            }
            catch (Exception ex)
            {
                _logger?.LogError($"Scan Exception: {ipAddr} → {ex.Message}");
            }

            // Reached after every probe outcome except the two early cancellation returns above,
            // so a cancelled scan leaves the count below 254.
            _progress.Report(1);
        }

        /// <summary>
        /// Builds the 254 addresses on the current prefix and clears the list, then probes the
        /// addresses with at most ten running at once. Once every probe has finished, a cancelled
        /// scan is turned into an exception for the caller.
        /// </summary>
        private async Task<List<PrinterInfoItemViewModel>> MultiScan(CancellationToken token)
        {
            _logger?.LogInformation("Start Scan....");
            try
            {
                // Only the local IP chosen in the combo box is swept.
                var localIPs = new List<string> { currentIp };

                // 스캔할 모든 IP 먼저 리스트에 담기
                var scanIps = new List<string>();
                foreach (var ip in localIPs)
                {
                    var prefix = ip.Substring(0, ip.LastIndexOf(".", StringComparison.Ordinal));
                    for (int i = 1; i < 255; i++)
                    {
                        var ipAddr = $"{prefix}.{i}";
                        scanIps.Add(ipAddr);
                    }
                }

                // 'searchedPrinters' 리스트 초기화
                await Dispatcher.InvokeAsync(() => 
                {
                    // Runs through the dispatcher because the list view belongs to the UI thread
                    // and MultiScan runs on a pool thread.
                    searchedPrinters.Clear();
                    searchedPrinterListView.ItemsSource = searchedPrinters;
                    searchedPrinterListView.Items.Refresh();
                });

                // SemaphoreSlim으로 스캔 작업의 최대 동시 실행 수를 제어
                var semaphore = new SemaphoreSlim(10); // 동시에 실행할 스캔 작업 수 제한

                // 스캔 작업을 병렬로 처리
                var scanTasks = scanIps.Select(async ip =>
                {
                    // Select is lazy. Task.WhenAll enumerates it once, which starts all 254 tasks,
                    // and the semaphore holds all but ten at WaitAsync.
                    try
                    {
                        // Once the scan is cancelled, tasks still waiting for a slot throw here.
                        // The catch logs them, so the remaining addresses are never probed.
                        await semaphore.WaitAsync(token);
                        await ScanAndCollectAsync(ip, searchedPrinters, token); // 완료된 스캔 작업으로 바로 처리
                    }
                    catch (Exception ex)
                    {
                        _logger?.LogError($"스캔 작업 실패 ({ip}): {ex.Message}");
                    }
                    finally
                    {
                        semaphore.Release();
                    }
                });

                // 모든 스캔 작업 완료 대기
                await Task.WhenAll(scanTasks);
                // Each per-address task catches its own exceptions, so WhenAll completes even
                // after cancellation. This check makes a cancelled sweep surface as
                // OperationCanceledException instead of a normal completion.
                token.ThrowIfCancellationRequested();

                await Dispatcher.InvokeAsync(() =>
                {
                    searchedPrinterListView.Items.Refresh();
                });
            }
            catch (OperationCanceledException)
            {
                _logger?.LogInformation("Scan operation was canceled.");
                // Rethrown so that AutoSearchButton_Click reports "Scan canceled" instead of "Scan
                // completed".
                throw;
            }
            catch (Exception ex)
            {
                _logger?.LogError($"Error during scanning: {ex.Message}");
                // Shown here on the UI thread and then swallowed, so the caller still sets the
                // status to "Scan completed".
                await Dispatcher.InvokeAsync(() =>
                {
                    MessageBox.Show($"스캔 중 오류가 발생했습니다: {ex.Message}", "스캔 오류", MessageBoxButton.OK,
                        MessageBoxImage.Error);
                });
            }
            
            // The shared list is returned whether the scan completed or failed; a cancellation goes
            // on to the caller.
            return searchedPrinters;
        }

        /// <summary>
        /// Looks up one address synchronously over SNMP, asks the server for the model's collection
        /// rule, reads the model name and serial through the rule's OIDs, and takes the MAC address
        /// from ARP. Returns true only when a new entry is added to searchedPrinters. Returns false
        /// on an empty sysDesc, when no rule is found (after a message), or when the same serial
        /// and IP are already listed.
        /// </summary>
        public async Task<bool> AddSearchedPrinter(string ipAddress)
        {
            var sysDesc = snmp.GetSysDesc(ipAddress);
            var vendorName = snmp.GetVendorName(ipAddress);

            // Only an exact empty string stops here, as when SNMP gets no description. A null
            // sysDesc goes on to the server lookup.
            if ("".Equals(sysDesc)) return false;

            // The server matches the rule on the description, the vendor and the logged-in device
            // serial.
            var findPrinterRule = new Dictionary<string, string>
            {
                { "sysDesc", sysDesc },
                { "manufacturerName", vendorName },
                { "serialNo", _printerListViewModel.AppGlobal.LoginInfo.DeviceSerial }
            };

            var findPrinterRuleResponse = await _deviceService.GetFindPrinterRuleAsync(findPrinterRule);
            if (findPrinterRuleResponse == null)
            {
                MessageBox.Show(
                    $"We have not collecting rules for this printer model\r\nlet us know with this information \r\nvendor:{vendorName}, sysDesc:{sysDesc}");
                return false;
            }

            var manufacturerName = findPrinterRuleResponse.VendorName;
            var modelName = snmp.GetModelName(ipAddress, findPrinterRuleResponse.ModelNameOid.ToArray());
            // For vendor names starting with "fuji" or "samsung" (compared case-insensitively), a
            // model name that does not appear inside sysDesc is replaced by the text before the
            // first ';' of sysDesc, trimmed. For example, "Model X; v2" gives "Model X".
            if (manufacturerName.ToLower().StartsWith("fuji") || manufacturerName.ToLower().StartsWith("samsung"))
            {
                if (!sysDesc.ToLower().Contains(modelName.ToLower()))
                    modelName = sysDesc.Split(';')[0].Trim();
            }

            var serialNumber = snmp.GetSerialNumber(ipAddress, findPrinterRuleResponse.SerialOid.ToArray());
            var macAddress = PrinterUtils.GetMACAddressFromARP(ipAddress);
            { //중복체크
                // Serial number and IP address together form the duplicate key. The same serial at
                // another address counts as a separate entry.
                if (searchedPrinters.Where(sp => sp.SerialNo == serialNumber
                                                 && sp.IpAddress == ipAddress).Count() == 0)
                {
                    var printer = new PrinterInfoItemViewModel
                    {
                        ManufacturerName = manufacturerName,
                        ModelName = modelName,
                        SerialNo = serialNumber,
                        IpAddress = ipAddress,
                        MacAddress = macAddress,
                        Status = "Connected",
                        IsChecked = false
                    };
                    searchedPrinters.Add(printer);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Does the same probe as AddSearchedPrinter, but pings first and returns a PrinterInfo
        /// instead of adding to the list. Returns null when the ping fails, sysDesc is empty, no
        /// rule is found, or the serial and IP are already listed. Here the fallback model name is
        /// not trimmed.
        /// </summary>
        public async Task<PrinterInfo> GetPrinterInfo(string ipAddress)
        {
            using Ping ping = new Ping();
            // A blocking ping with an 80 ms timeout that runs on the calling thread, here the UI
            // thread, before any SNMP query.
            PingReply reply = ping.Send(ipAddress, 80);
            if (reply.Status != IPStatus.Success)
                return null;

            var sysDesc = snmp.GetSysDesc(ipAddress);
            var vendorName = snmp.GetVendorName(ipAddress);

            if ("".Equals(sysDesc)) return null;

            var findPrinterRule = new Dictionary<string, string>
            {
                { "sysDesc", sysDesc },
                { "manufacturerName", vendorName },
                { "serialNo", _printerListViewModel.AppGlobal.LoginInfo.DeviceSerial }
            };

            var findPrinterRuleResponse = await _deviceService.GetFindPrinterRuleAsync(findPrinterRule);
            if (findPrinterRuleResponse == null)
            {
                MessageBox.Show($"We have not collecting rules for this printer model\r\n" +
                                $"let us know with this information \r\n" +
                                $"vendor:{vendorName}, sysDesc:{sysDesc}");
                return null;
            }

            var manufacturerName = findPrinterRuleResponse.VendorName;
            var modelName = snmp.GetModelName(ipAddress, findPrinterRuleResponse.ModelNameOid.ToArray());
            if (manufacturerName.ToLower().StartsWith("fuji") || manufacturerName.ToLower().StartsWith("samsung"))
            {
                if (!sysDesc.ToLower().Contains(modelName.ToLower()))
                    modelName = sysDesc.Split(';')[0];
            }

            var serialNumber = snmp.GetSerialNumber(ipAddress, findPrinterRuleResponse.SerialOid.ToArray());
            var macAddress = PrinterUtils.GetMACAddressFromARP(ipAddress);
            {
                //중복체크
                if (searchedPrinters.Where(sp => sp.SerialNo == serialNumber
                                                 && sp.IpAddress == ipAddress).Count() == 0)
                    return new PrinterInfo
                    {
                        ManufacturerName = manufacturerName,
                        ModelName = modelName,
                        SerialNo = serialNumber,
                        IpAddress = ipAddress,
                        MacAddress = macAddress,
                        Status = "Connected"
                    };
            }

            return null;
        }

        #region Find Printer By Ip

        /// <summary>
        /// Cancels a running scan without waiting for it. The scan adds nothing after cancellation,
        /// so the list cleared here stays free of its results. It then looks up the single typed
        /// address.
        /// </summary>
        private async void findByIpButton_Click(object sender, RoutedEventArgs e)
        {
            if (isBusy)
            {
                _cancellationTokenSource.Cancel();
                autoSearchProgressBar.Value = 0;
            }
            searchedPrinters.Clear();
            searchedPrinterListView.ItemsSource = searchedPrinters;
            searchedPrinterListView.Items.Refresh();

            var first = ipAddressTextBox.FirstBox.Text;
            var second = ipAddressTextBox.SecondBox.Text;
            var third = ipAddressTextBox.ThirdBox.Text;
            var fourth = ipAddressTextBox.FourthBox.Text;

            // Each of the four boxes must hold text. Their content is not checked further before
            // being joined into the address.
            if (first == "" || second == "" || third == "" || fourth == "")
            {
                MessageBox.Show(MainApp.GetDynamicResourceString("enterIP"), "GalroTix");
                return;
            }

            var ip = $"{first}.{second}.{third}.{fourth}";
            // A false result covers no SNMP answer and a duplicate. When no rule is found,
            // AddSearchedPrinter has already shown its own message, and this generic message
            // follows it.
            var result = await AddSearchedPrinter(ip);
            if (!result)
            {
                MessageBox.Show(MainApp.GetDynamicResourceString("noPrinter"), "GalroTix");
            }
            searchedPrinterListView.Items.Refresh();
        }
        #endregion

        #region Add and del Printer

        /// <summary>
        /// Registers the selected entries, or every entry when none is selected. On a non-null
        /// result, the global printer list is replaced with what the server registered, and the
        /// window then closes. The wait cursor is cleared after Close on both branches.
        /// </summary>
        private async void addPrinter_Click(object sender, RoutedEventArgs e)
        {
            if (searchedPrinterListView.SelectedItems.Count > 0 || searchedPrinterListView.Items.Count > 0)
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                // 선택된 프린터 또는 전체 리스트에서 추가
                List<PrinterInfo> printers = new List<PrinterInfo>();
                if (searchedPrinterListView.SelectedItems.Count > 0)
                {
                    printers = searchedPrinterListView.SelectedItems.Cast<PrinterInfo>().ToList();
                }
                else
                {
                    printers = searchedPrinterListView.Items.Cast<PrinterInfo>().ToList();
                }

                // Add printers and handle the result
                var registPrinters = await PrinterUtils.AddPrinter(_deviceService, printers, _logger);
                if (registPrinters != null)
                {
                    // Cleared first so that the global list holds exactly the returned
                    // registrations, with no stale entries.
                    _printerListViewModel.AppGlobal.PrinterInfos.Clear();
                    registPrinters.ForEach(p => _printerListViewModel.AppGlobal.PrinterInfos.Add(p));
                }
                // Close the window
                this.Close();
            }
            else
            {
                MessageBox.Show(MainApp.GetDynamicResourceString("selectPrinter"), "GalroTix");
            }
            System.Windows.Input.Mouse.OverrideCursor = null;

        }

        private void delPrinter_Click(object sender, RoutedEventArgs e)
        {
            // The selection is copied before anything is removed, because removing bound items can
            // change SelectedItems while it is being enumerated.
            var selectedItems = searchedPrinterListView.SelectedItems.Cast<PrinterInfoItemViewModel>().ToList();

            if (selectedItems.Count > 0)
            {
                List<PrinterInfoItemViewModel> removeList = new List<PrinterInfoItemViewModel>();
                foreach (var item in selectedItems)
                {
                    // Every entry with the same serial and IP is removed, including duplicates
                    // that were not selected. If an object is queued twice, the second Remove
                    // simply finds nothing.
                    var list = searchedPrinters.Where(p => p.IpAddress == item.IpAddress
                                                           && p.SerialNo == item.SerialNo).ToList();
                    if (list.Any())
                    {
                        removeList.AddRange(list);
                    }
                }

                foreach (var removeModel in removeList)
                {
                    searchedPrinters.Remove(removeModel);
                }
                searchedPrinterListView.Items.Refresh();
            }
        }

        #endregion

        #region Close Window

        /// <summary>
        /// Reloads the registered printers through the view model before closing, so AppGlobal
        /// reflects the server's state.
        /// </summary>
        private async void closeButton_Click(object sender, RoutedEventArgs e)
        {
            await _printerListViewModel.GetRegisteredPrinters();
            closeWindow();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            closeWindow();
        }

        /// <summary>
        /// Shared close path for the close button and the Closed event.
        /// </summary>
        private void closeWindow()
        {
            this.Close();
        }

        #endregion

        private void ipAddressTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Marked handled so the Enter key is not processed further, then runs the same
                // lookup as the Find button.
                e.Handled = true;
                findByIpButton_Click(this, e);
            }
        }

        /// <summary>
        /// Cancels a running scan, then opens the manual entry dialog modally with this window as
        /// owner. The window is dimmed to 0.88 opacity only while ShowDialog blocks.
        /// </summary>
        private void manuallyAddButton_Click(object sender, RoutedEventArgs e)
        {
            if (isBusy)
            {
                _cancellationTokenSource.Cancel();
                autoSearchProgressBar.Value = 0;
            }
            var window = new ManuallyAddPrinter
            {
                Owner = this
            };
            this.Opacity = 0.88;
            window.ShowDialog();
            this.Opacity = 1;
        }

        /// <summary>
        /// Lists the printers the server has registered for this device serial, checking each
        /// against the network again. Matching printers are added as live entries, a changed serial
        /// or IP adds both versions with status labels, and an unreachable printer is listed from
        /// stored data as "Disconnected".
        /// </summary>
        private async void accountPrintersButton_Click(object sender, RoutedEventArgs e)
        {
            if (isBusy)
            {
                // Waits 500 ms after cancelling so that scan results already queued on the
                // dispatcher run before the list is cleared.
                _cancellationTokenSource.Cancel();
                await Task.Delay(500);
            }

            searchedPrinters.Clear();
            searchedPrinterListView.ItemsSource = searchedPrinters;
            searchedPrinterListView.Items.Refresh();

            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            try
            {
                var searchedPrinter = await _deviceService.GetRegisteredAccountPrinters(new IoTDeviceInfo()
                {
                    SerialNo = _printerListViewModel.AppGlobal.LoginInfo.DeviceSerial
                });
                // With no registrations the method returns inside the try. The finally block still
                // restores the cursor, and the list, cleared above, stays empty.
                if (searchedPrinter.Count == 0)
                {
                    MessageBox.Show("등록된 프린터가 없습니다.");
                    return;
                }

                // HasCiss is mapped to 1 only when it is true. False or null both give 0.
                var selectedPrinters = searchedPrinter.Select(prt => new PrinterInfo
                {
                    ManufacturerName = prt.ManufactorName,
                    ModelName = prt.ModelName,
                    SerialNo = prt.SerialNo,
                    IpAddress = prt.IpAddress,
                    MacAddress = prt.MacAddress,
                    Status = prt.Status,
                    Ciss = prt.HasCiss == true ? 1 : 0
                }).Distinct().ToList();

                foreach (var distinctPrinter in selectedPrinters)
                {
                    // An entry whose serial and IP are already listed is skipped, so repeated
                    // registrations appear once.
                    if (searchedPrinters.Any(p => p.SerialNo == distinctPrinter.SerialNo
                                                  && p.IpAddress == distinctPrinter.IpAddress))
                        continue;

                    // Null here also covers a live printer whose serial and IP were already added
                    // earlier in this loop, for example as a "New Printer". That printer then
                    // appears below as "Disconnected".
                    var newPrinter = await GetPrinterInfo(distinctPrinter.IpAddress);
                    if (newPrinter != null)
                    {
                        // A mismatch means the stored address now answers with a different
                        // printer. Both are shown: the stored one marked "Different IP and Serial"
                        // and the live one marked "New Printer".
                        if (newPrinter.SerialNo == distinctPrinter.SerialNo
                            && newPrinter.IpAddress == distinctPrinter.IpAddress)
                        {
                            searchedPrinters.Add(new PrinterInfoItemViewModel(newPrinter));
                        }
                        else
                        {
                            distinctPrinter.Status = "Different IP and Serial";
                            searchedPrinters.Add(new PrinterInfoItemViewModel(distinctPrinter));

                            newPrinter.Status = "New Printer";
                            searchedPrinters.Add(new PrinterInfoItemViewModel(newPrinter));
                        }
                    }
                    else
                    {
                        searchedPrinters.Add(new PrinterInfoItemViewModel()
                        {
                            ManufacturerName = distinctPrinter.ManufacturerName,
                            ModelName = distinctPrinter.ModelName,
                            SerialNo = distinctPrinter.SerialNo,
                            IpAddress = distinctPrinter.IpAddress,
                            MacAddress = "",
                            Status = "Disconnected"
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                // An unusable stored address or a failed server call ends the listing here.
                _logger?.LogError($"accountPrintersButton_Click: {ex.Message}");
                // Shown after logging, and the loop stops at that printer. Entries added before
                // the failure stay in the list and are refreshed below.
                MessageBox.Show(ex.Message, "GalroTix");
            }
            finally
            {
                System.Windows.Input.Mouse.OverrideCursor = null;
            }
            searchedPrinterListView.Items.Refresh();
        }

        /// <summary>
        /// Keeps each item's IsChecked in step with the list view selection as items are selected
        /// and deselected.
        /// </summary>
        private void SearchedPrinterListView_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            foreach (PrinterInfoItemViewModel addedItem in e.AddedItems)
            {
                addedItem.IsChecked = true;
            }

            foreach (PrinterInfoItemViewModel removedItem in e.RemovedItems)
            {
                removedItem.IsChecked = false;
            }
        }

        /// <summary>
        /// Adds the toggled item to the selection. The selection handler then sets IsChecked, and
        /// the Contains check stops the two handlers from adding the item twice.
        /// </summary>
        private void ToggleButton_OnChecked(object sender, RoutedEventArgs e)
        {
            var toggleButton = sender as ToggleButton;
            if (toggleButton == null)
                return;

            var item = toggleButton.DataContext as PrinterInfoItemViewModel;
            if (item == null)
                return;

            if (!searchedPrinterListView.SelectedItems.Contains(item))
            {
                searchedPrinterListView.SelectedItems.Add(item);
            }
        }

        /// <summary>
        /// Removes the item from the selection. The selection handler then clears IsChecked, and
        /// the Contains check makes the repeated unchecked event do nothing.
        /// </summary>
        private void ToggleButton_OnUnchecked(object sender, RoutedEventArgs e)
        {
            var toggleButton = sender as ToggleButton;
            if (toggleButton == null)
                return;
            var item = toggleButton.DataContext as PrinterInfoItemViewModel;
            if (item == null)
                return;

            if (searchedPrinterListView.SelectedItems.Contains(item))
            {
                searchedPrinterListView.SelectedItems.Remove(item);
            }
        }
    }
}
