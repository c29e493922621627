/*
 * Lets the user register one network printer by hand by choosing a vendor and a model and entering
 * a serial number and an IPv4 address. The constructor loads Canon model names from the shared
 * device service and falls back to a fixed list when the service returns nothing or throws.
 * Changing the vendor swaps which model input is visible. Saving reads that same input, validates
 * each field and hands the printer to the owning AddNetworkPrinters window.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using tordabex;
using System.Windows;
using System.Windows.Controls;
using TalraVia.ViewModels;
using tordabex.Models;

namespace TalraVia
{
    /// <summary>
    /// ManuallyAddPrinter.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class ManuallyAddPrinter : Window
    {
        private DeviceService deviceService = DeviceService.Instance;
        public ManuallyAddPrinter()
        {
            InitializeComponent();

            vendorCombobox.ItemsSource = new List<string> { "Canon", "KONICA MINOLTA" };
            // Index 0 makes Canon the default, so the Canon model combo box is the input in use
            // until the vendor changes.
            vendorCombobox.SelectedIndex = 0;

            List<string> res;

            try
            {
                // The async call runs on a thread pool thread while the constructor blocks for its
                // result, so its continuation does not need the UI thread that is waiting here.
                res = Task.Run(async () => await deviceService.GetManuallyAddPrinters()).GetAwaiter().GetResult(); //async로 멈추는 skd 함수 대응
            }
            catch
            {
                // A failing service call is treated like an empty result, which then brings in the
                // built-in model list below.
                res = new List<string>();
            }

            // A non-empty result is shown as it is; only a null or empty one gets the fixed Canon
            // names.
            if (res == null || res.Count == 0) //w자동으로 추가할 Prefix가 없을 경우 
            {
                //자동으로 인지하는 prefix가 없을 경우, 수기록 할 기종들을 List에 추가한다
                List<string> addPrintersAsManualNames = new List<string>
                {
                "Canon MB2000 series",
                "Canon MB2120",
                "Canon MB2320",
                "Canon MB2390(KR)",
                "Canon MB2720",
                "Canon MB2760",
                "Canon MB5000 series",
                "Canon MB5090(KR)",
                "Canon MB5120",
                "Canon MB5190(KR)",
                "Canon MB5320",
                "Canon MB5390(KR)",
                "Canon MB5490(KR)"
                };

                if (res == null)
                {
                    res = new List<string>();
                }

                res.AddRange(addPrintersAsManualNames);
            }

            canonModelNameCombobox.ItemsSource = res;
        }

        private void save_Click(object sender, RoutedEventArgs e)
        {
            PrinterInfo printerInfo;
            string manufacturerName;
            string modelName = string.Empty;
            string serialNo;


            string ipAddress;

            manufacturerName = (string)vendorCombobox.SelectedValue;

            // The model name comes from whichever input the selected vendor uses; if neither
            // vendor string matches, it stays empty and the first check below stops the save.
            if (manufacturerName.Contains("Canon"))
            {
                modelName = canonModelNameCombobox.Text;
            }
            else if (manufacturerName.Contains("MINOLTA"))
            {
                modelName = minoltaModelTextBox.Text;
            }

            serialNo = serialNoTextBox.Text;

            string ip1 = ipAddressTextBox.FirstBox.Text;
            string ip2 = ipAddressTextBox.SecondBox.Text;
            string ip3 = ipAddressTextBox.ThirdBox.Text;
            string ip4 = ipAddressTextBox.FourthBox.Text;

            // Checks run in this order and stop at the first empty field, so each click shows at
            // most one message.
            if(isFieldInvalid( modelName, "모델명을 선택하세요.")) {
                return;
            }
            if (isFieldInvalid(serialNo, "시리얼 번호을 입력하세요."))
            {
                return;
            }
            if (isFieldInvalid(ip1, "IP를 입력하세요."))
            {
                return;
            }
            if (isFieldInvalid(ip2, "IP를 입력하세요."))
            {
                return;
            }
            if (isFieldInvalid(ip3, "IP를 입력하세요."))
            {
                return;
            }
            if (isFieldInvalid(ip4, "IP를 입력하세요."))
            {
                return;
            }

            ipAddress = ip1 + "." + ip2 + "." + ip3 + "." + ip4;

            // The window has to be shown with an AddNetworkPrinters window as its Owner, because
            // the result list is written into that window.
            AddNetworkPrinters addNetworkPrintersWindow = (AddNetworkPrinters)Owner;

            printerInfo = new PrinterInfo
            {
                ManufacturerName = vendorCombobox.Text,
                ModelName = modelName,
                SerialNo = serialNo,
                IpAddress = ipAddress,
                Status = "Manual"
            };
            List<PrinterInfo> searchedPrinters = new List<PrinterInfo>();
            // The view model goes into a list of PrinterInfo, and the owner's list view is given
            // this one-entry list in place of its current items.
            searchedPrinters.Add(new PrinterInfoItemViewModel(printerInfo));

            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate
            {
                addNetworkPrintersWindow.searchedPrinterListView.ItemsSource = searchedPrinters;
                addNetworkPrintersWindow.searchedPrinterListView.Items.Refresh();
            }));

            Close();
        }
        /// <summary>
        /// Only an exact empty string counts as missing, so text made only of spaces passes; on a
        /// miss, the message box appears before true is returned.
        /// </summary>
        private bool isFieldInvalid(string componentText, string errMsg)
        {
            if (componentText == "")
            {
                MessageBox.Show(errMsg);
                return true;
            }

            return false;
        }

        private void cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Hidden keeps each input's layout space reserved, and the input left visible is the one
        /// save_Click reads for the model name.
        /// </summary>
        private void vendorCombobox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string selectedManufacturer = (string)vendorCombobox.SelectedValue;

            if (selectedManufacturer.Contains("Canon"))
            {
                minoltaModelTextBox.Visibility = Visibility.Hidden;
                canonModelNameCombobox.Visibility = Visibility.Visible;
            }
            else if (selectedManufacturer.Contains("MINOLTA"))
            {
                canonModelNameCombobox.Visibility = Visibility.Hidden;
                minoltaModelTextBox.Visibility = Visibility.Visible;
            }
        }
    }
}
