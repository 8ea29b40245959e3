using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Addin;
using System;

namespace QuabeTec.Util
{
	/// <summary>
	/// There's many kinds of event in this Addin, meanwhile we has controllable way to register/unregister some event
	/// in this class, we provide the manifest control these events
	/// </summary>
	public class AddinManifestAgent
	{
		/// <summary>
		/// Customer Event
		/// some event don't exist in Vantage
		/// </summary>
		public string[] CustomerEventList { get; private set; }
		public string[] NoDelayCustomerEventList { get; private set; }
		/// <summary>
		/// Created at type initialization, so the cloud settings are read once per process and
		/// lists never refresh.
		/// </summary>
		public static AddinManifestAgent Instance { get; } = new AddinManifestAgent();

		private AddinManifestAgent() {
			// Empty arrays ensure callers can always iterate, even if setup fails.
			CustomerEventList = Array.Empty<string>();
			NoDelayCustomerEventList = Array.Empty<string>();
			Initialize();
		}
		private void Initialize()
		{
			try
			{
				// Setup is attempted only when settings are not already loaded; if they still are
				// not available, both lists stay empty.
				if (AddinEnvironment.CloudSettings == null)
					AddinEnvironment.Setup("BatteryWidgetAddin");
				if (AddinEnvironment.CloudSettings == null)
					return;

				// CustomerEventList
				string customerEventListString = AddinEnvironment.CloudSettings["CustomerEventList"];
				if (!string.IsNullOrWhiteSpace(customerEventListString))
				{
					// The value is split on commas only; whitespace is not trimmed and empty
					// entries are kept.
					CustomerEventList = customerEventListString.Split(',');
				}
				LogUtil.Logger.Info("CustomerEventList: " + customerEventListString);

				// NoDelayCustomerEventList
				string noDelayCustomerEventListString = AddinEnvironment.CloudSettings["NoDelayCustomerEventList"];
				if (!string.IsNullOrWhiteSpace(noDelayCustomerEventListString))
				{
					NoDelayCustomerEventList = noDelayCustomerEventListString.Split(',');
				}
				LogUtil.Logger.Info("NoDelayCustomerEventList: " + noDelayCustomerEventListString);
			}
			catch (Exception e)
			{
				// Failures leave whatever lists were assigned before the exception.
				LogUtil.Logger.Warn("AddinManifestAgent: Get Setting In AddinManifest failed for exception: " + e.Message);
			}
		}
	}
}
