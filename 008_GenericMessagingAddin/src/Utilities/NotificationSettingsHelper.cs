/*
 * Reads and turns on Windows toast notification settings for an app chosen by client ID. Both
 * public methods first map the client ID to an app ID through GetAppId.
 * GetSystemNotificationSettings asks the toast notifier API first and reads the per-app registry
 * value only when the API reports Enabled. EnableSystemNotification writes the per-app Enabled
 * value, then sets the user-wide ToastEnabled value and restarts the matching per-user push
 * notification service. Most failures inside are logged and returned as false or
 * DisabledForApplication instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.ServiceProcess;
using Windows.UI.Notifications;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Addin;
using Evritra.VantageService.Utilities.RegistryUtil;
using Newtonsoft.Json; 


namespace GenericMessagingAddin.Utilities
{
	public class NotificationSettingsHelper
	{
		private const string AppNotificationSettingsKeyPath = @"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Notifications\Settings";
		private const string UserNotificationSettingsKeyPath = @"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\PushNotifications";
		/// <summary>
		/// Keys are client IDs. Each value is passed to CreateToastNotifier and used as a subkey
		/// name under AppNotificationSettingsKeyPath; any client ID not listed falls back to the
		/// "Consumer" entry.
		/// </summary>
		private static readonly Dictionary<string, string> ClientId2AumIdMap = new Dictionary<string, string>
		{
			{"Consumer",   "E046963F.EvritraCompanion_k1h2ywk1493x8!App"},
			{"Commercial", "E046963F.EvritraSettingsforEnterprise_k1h2ywk1493x8!App"},
			{"Baiying",    "E046963F.EvritraBaiYing_k1h2ywk1493x8!App"}
		};

		/// <summary>
		/// A non-Enabled API result, such as DisabledForUser, is returned unchanged. An Enabled
		/// result is then narrowed by the registry: a missing, empty or "1" value stays Enabled,
		/// and any other value, such as "0", gives DisabledForApplication, as does any exception.
		/// </summary>
		public static NotificationSetting GetSystemNotificationSettings(string clientId)
		{
			try
			{
				LogUtil.Logger.Info($"GetSystemNotificationSettings: {clientId}");
				string appId = GetAppId(clientId);
				var settingFromApi = ToastNotificationManager.CreateToastNotifier(appId).Setting;
				LogUtil.Logger.Info($"GetSystemNotificationSettings: System Notification settings: {settingFromApi}");
				if (settingFromApi != NotificationSetting.Enabled)
				{
					return settingFromApi;
				}

				string regValueString = new RegistryHelper().QueryValue($@"{AppNotificationSettingsKeyPath}\{appId}", "Enabled", true);
				if (string.IsNullOrEmpty(regValueString) || regValueString == "1")
				{
					return NotificationSetting.Enabled;
				}

				LogUtil.Logger.Info($"GetSystemNotificationSettings: DisabledForApplication. {regValueString}");
				return NotificationSetting.DisabledForApplication; 
			}
			catch (Exception ex)
			{
				LogUtil.Logger.Error($@"Exception while GetSystemNotificationSettings. ErrMsg: {ex.Message}");
			}

			return NotificationSetting.DisabledForApplication;
		}

		/// <summary>
		/// The &amp;&amp; short-circuits, so if the per-app write fails, the user-wide write and
		/// the service restart are skipped.
		/// </summary>
		public static bool EnableSystemNotification(string clientId)
		{
			LogUtil.Logger.Info($"EnableSystemNotification: {clientId}");

			return EnableNotificationForApplication(GetAppId(clientId))
			    && EnableNotificationForUser();
		}

		/// <summary>
		/// A null clientId makes ContainsKey throw ArgumentNullException;
		/// GetSystemNotificationSettings catches it, but EnableSystemNotification does not.
		/// </summary>
		private static string GetAppId(string clientId)
		{
            if (ClientId2AumIdMap.ContainsKey(clientId))
            {
                return ClientId2AumIdMap[clientId];
            }
            return ClientId2AumIdMap["Consumer"];
		}

		/// <summary>
		/// Returns false if the registry write fails, if no service name matches, or on any
		/// exception; otherwise it returns the outcome of starting the service.
		/// </summary>
		private static bool EnableNotificationForUser()
		{
			ServiceController[] services = null;
			try
			{
				bool writeResult = new RegistryHelper().WriteValue(UserNotificationSettingsKeyPath, "ToastEnabled", 1, true, RegistryValueType.DWord);
				if (!writeResult)
				{
					LogUtil.Logger.Error(@"EnableNotificationForUser: Failed to update registry HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\PushNotifications ToastEnabled.");
					return false;
				}

				services = ServiceController.GetServices();
				foreach (var service in services)
				{
					// Only the first matching service is handled, because the return inside the
					// loop leaves it. The result of StopService is ignored, so a start is still
					// attempted after a failed stop.
					if (service.ServiceName.ToLowerInvariant().StartsWith("wpnuserservice_"))
					{
						StopService(service);
						return StartService(service);
					}
				}
			}
			catch (Exception ex)
			{
				LogUtil.Logger.Error($@"Exception while EnableNotificationForUser, ErrMsg: {ex.Message}");
			}
			finally
			{
				// Every controller returned by GetServices is disposed here, not only the one that
				// was restarted, and this runs on every exit path.
				if (services != null)
				{
					foreach (var service in services)
					{
						service.Dispose();
					}
				}
			}

			return false;
		}

		private static bool EnableNotificationForApplication(string appId)
		{
			try
			{
				return new RegistryHelper().WriteValue($@"{AppNotificationSettingsKeyPath}\{appId}", "Enabled", 1, true, RegistryValueType.DWord);
			}
			catch (Exception ex)
			{
				LogUtil.Logger.Error($@"Exception while EnableNotificationForApplication({appId}), ErrMsg: {ex.Message}");
			}

			return false;
		}

		/// <summary>
		/// An already stopped service counts as success without calling Stop. Otherwise it waits up
		/// to 5 seconds, and a timeout is logged and returns false.
		/// </summary>
		private static bool StopService(ServiceController service)
		{
			try
			{ 
				if (service.Status == ServiceControllerStatus.Stopped)
				{
					return true;
				}

				service.Stop();
				service.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(5));
				return true;
			}
			catch (System.ServiceProcess.TimeoutException)
			{
				LogUtil.Logger.Error($@"Exception while StopService. Timeout while WaitForStatus");
			}
			catch (Exception ex)
			{
				LogUtil.Logger.Error($@"Exception while StopService. ErrMsg: {ex.Message}");
			}

			return false;
		}

		/// <summary>
		/// There is no status check first, so starting a service that is already running throws
		/// InvalidOperationException, which is caught and returns false.
		/// </summary>
		private static bool StartService(ServiceController service)
		{
			try
			{
				service.Start();
				service.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(5));
				return true;
			}
			catch (System.ServiceProcess.TimeoutException)
			{
				LogUtil.Logger.Error($@"Exception while StartService. Timeout while WaitForStatus");
			}
			catch (Exception ex)
			{
				LogUtil.Logger.Error($@"Exception while StartService. ErrMsg: {ex.Message}");
			}

			return false;
		}
	}
}
