using System;
using System.Windows;
using Microsoft.Extensions.Logging;
using tordabex;

namespace TalraVia
{
	/// <summary>
	/// The installer's app: opens the registered printer list with its version line.
	/// </summary>
	public partial class MainApp : Application
	{
		/// <summary>
		/// A string of the application resources in App.xaml.
		/// </summary>
		public static string GetDynamicResourceString(string key)
		{
			return Current.FindResource(key) as string;
		}

		private async void Application_Startup(object sender, StartupEventArgs e)
		{
			var logger = LoggerFactory.Create(builder => builder.AddDebug()).CreateLogger<MainApp>();

			// The local version is old when the server names another latest installer version.
			var localVersion = MpsConfigurationManager.GetInstallerVersion();
			string latestVersion = null;
			try
			{
				latestVersion = await DeviceService.Instance.GetLatestInstallerVersion();
			}
			catch (Exception ex)
			{
				logger.LogError("GetLatestInstallerVersion: " + ex.Message);
			}

			var addedPrinterList = new AddedPrinterList(logger)
			{
				isOldVersion = latestVersion != null && latestVersion != localVersion
			};
			addedPrinterList.versionInfo.Text = addedPrinterList.isOldVersion
				? $"Version {localVersion} (latest {latestVersion})"
				: $"Version {localVersion}";
			MainWindow = addedPrinterList;
			addedPrinterList.Show();
		}
	}
}
