using System.Collections.ObjectModel;
using tordabex;
using tordabex.Models;

namespace TalraVia.Biz
{
	/// <summary>
	/// The app's shared state: the stored login info and the registered printers of the main list.
	/// </summary>
	public class AppGlobal
	{
		private static readonly AppGlobal _appGlobal = new AppGlobal();

		public static AppGlobal GetAppGlobal()
		{
			return _appGlobal;
		}

		public LoginInfo LoginInfo { get; set; } = MpsConfigurationManager.GetLoginInfo() ?? new LoginInfo();

		public ObservableCollection<PrinterInfo> PrinterInfos { get; } = new ObservableCollection<PrinterInfo>();
	}
}
