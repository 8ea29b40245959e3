/*
 * Hosts the addin: the host creates it through MEF, calls HandleRequest for contract commands and
 * calls the On* methods for events. The constructor checks policy, builds the contract-to-command
 * map, writes a registry marker, opens a native WLAN handle with a notification callback and
 * subscribes to a custom event. Requests resolve through the two-level map to CommandHandler
 * delegates, and most of those forward to the RequestResponder singleton and block on its tasks.
 * Most entry points first call ExitIfDisabledByPolicy, which schedules an exit when policy turns
 * the feature off. RegisterAllWlanEvent opens the static NativeMethods.ClientHandle, and
 * TryCloseWlanHandle closes it once, from OnExiting.
 */
using RenveVel.Services;
using RenveVel.Utilities;
using GarneVel.Addin;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Addin;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.EventHub;
using Evritra.VantageService.Utilities.EventHub.EventArgs;
using Evritra.VantageService.Utilities.LogUtil;
using Evritra.VantageService.Utilities.RegistryUtil;
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using ManagedNativeWifi;
using RenveVel.PayloadTypes;
using SecurityCenter.Services.Wlan;


namespace RenveVel.Entry
{
    /// <summary>
    /// The MEF export under IAddin lets the host discover this class, and the host needs the public
    /// parameterless constructor below to create it.
    /// </summary>
    [Export(typeof(IAddin))]
    public class AddinEntry : AddinBase
    {
        /// <summary>
        /// The outer key is the request's Contract and the inner key is its Command, both matched
        /// with the default case-sensitive comparer. Only InitContractHandler fills it, so it stays
        /// null if the constructor returns or throws before that call.
        /// </summary>
        private Dictionary<string, Dictionary<string, CommandHandler>> _contractHandlerMap;

        //Used to protect NativeWifi callback from GC.
        private static NativeMethods.WLAN_NOTIFICATION_CALLBACK _wlanCallback = OnWlanNotification;

        public AddinEntry() : base()
        {
            try
            {
                // Policy is checked before anything else, so a disabled addin opens no WLAN
                // handle, registers no event and builds no handler map. ExitIfDisabledByPolicy has
                // already scheduled the exit by the time this returns.
                if (ExitIfDisabledByPolicy())
                {
                    return;
                }

                if (VantageInstallationChecker.IsConsumerVantageInstalled())
                {
                    // Launch reporting and the online config fetch run on a thread-pool task that
                    // is not awaited, so construction does not wait for them, and an exception
                    // inside that task never reaches the catch below.
                    _ = Task.Run(() =>
                    {
                        AddinLaunchEventAgent.SendAddinLaunchEvent();
                        // Get online config at the beginning
                        ConfigAgent.GetConfig();
                    });
                }

                // The map is built before the registry and WLAN steps, so an exception in those
                // steps still leaves commands routable.
                InitContractHandler();
                AddRenveVelExistTag();
                // Register for native WLAN notifications
                RegisterAllWlanEvent();

                // Subscribes to custom events with this name so that OnCustomEvents receives them.
                // The returned code is only logged, and a failure does not stop initialisation.
                int result = EventHelper.RegisterCustomEvent(new Evritra.VantageService.Utilities.EventHub.Subscription.EventSubscription()
                {
                    Name = PluginConstants.Get.CustomeMessageActionName,

                });
                LogUtil.Logger.Info($"Register custom event, result code:{result}");
            }
            catch (Exception ex)
            {
                // Construction never rethrows. The host still gets an instance, with only the
                // steps before the failing one completed.
                LogUtil.Logger.Info("Got exception when init Addin. " + ex.Message);
            }
        }

        public override string Name
        {
            get
            {
                return "RenveVel";
            }
        }

        /// <summary>
        /// Produces the response in one of four ways: a 404 when policy disables the feature, the
        /// mapped handler's result, a 404 naming the pair, or ex.ToErrResponse() for any exception.
        /// For example, contract "Vantage.Security" with command "Get-State" gives
        /// "Vantage.Security-Get-State is not supported". A null Contract or Command makes the
        /// dictionary lookup throw, which also ends in the error response.
        /// </summary>
        public override Response HandleRequest(Request req, Action<Response> progressCallback)
        {
            Response response = null;

            try
            {
                if (ExitIfDisabledByPolicy())
                {
                    response = new Response()
                    {
                        ErrorCode = 404,
                        ErrorDesc = "Contract will not be handled because Commercial Vantage policy disable WiFiSecurity!",
                        Type = ResponseType.Error
                    };
                }
                else if (_contractHandlerMap.ContainsKey(req.Contract) && _contractHandlerMap[req.Contract].ContainsKey(req.Command))
                {
                    // The handler runs on the caller's thread, and most handlers block on a task's
                    // Result, so this returns only when the work is finished. progressCallback is
                    // passed through unchanged.
                    response = _contractHandlerMap[req.Contract][req.Command].Invoke(req, progressCallback);
                }
                else
                {
                    response = new Response()
                    {
                        ErrorDesc = req.Contract + "-" + req.Command + " is not supported",
                        ErrorCode = 404,
                        Type = ResponseType.Error
                    };
                }

            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("HandleRequest exception: " + ex.Message);
                response = ex.ToErrResponse();
            }

            // Every non-null response is logged as prettified JSON. The null-conditional access
            // keeps this log line from throwing when req is null.
            if (response != null)
            {
                LogUtil.Logger.Info("Response to " + req?.Command + "#" + req?.Id + ": "
                   + JsonUtil.Prettify(response.ToJson()));
            }
            return response;
        }

        public override void OnCustomEvents(Event e)
        {
            LogUtil.Logger.Info("Got custom event");

            if(ExitIfDisabledByPolicy())
            {
                return;
            }

            try
            {
                // The name comparison ignores case, so the subscribed name matches in any casing.
                // A null e.Name throws here and is logged by the catch.
                if (e.Name.Equals(PluginConstants.Get.CustomeMessageActionName, StringComparison.InvariantCultureIgnoreCase))
                {
                    RequestResponder.Instance.HandleNotificationEvent(e.EventArgs);

                }
                // The base class receives every custom event, whether or not it matched above.
                base.OnCustomEvents(e);

            }
            catch (Exception ex)
            {
                LogUtil.Logger.Info("On Custom event got exception:" + ex.Message);

            }
        }

        /// <summary>
        /// Each trigger is tested separately. Logon and unlock are forwarded to RequestResponder,
        /// and AddinExit schedules AddinEnvironment.Exit on a thread-pool task, so this callback
        /// returns to the host without waiting for the exit.
        /// </summary>
        public override void OnSessionChange(SessionChangeEventArgs eventArgs)
        {
            if (ExitIfDisabledByPolicy())
            {
                return;
            }

            if (eventArgs.Trigger == SessionChangeTrigger.SessionLogon)
            {
                RequestResponder.Instance.OnUserLogin();
            }

            if (eventArgs.Trigger == SessionChangeTrigger.SessionUnlock)
            {
                RequestResponder.Instance.OnSessionUnlock();
            }
            if (eventArgs.Trigger == SessionChangeTrigger.AddinExit)
            {
                LogUtil.Logger.Info("Addin exit wase called!");
                _ = Task.Run(() =>
                {
                    Evritra.VantageService.Utilities.Addin.AddinEnvironment.Exit();
                });
            }

        }
        /// <summary>
        /// Handles events delivered by the host. RequestResponder.OnWlanDisconnected is also called
        /// from OnWlanNotification, which has no policy check.
        /// </summary>
        public override void OnWlanEvent(WlanEventArgs eventArgs)
        {
            if (ExitIfDisabledByPolicy())
            {
                return;
            }

            if (eventArgs.Trigger == WlanEventTrigger.Connected)
            {
                RequestResponder.Instance.OnWlanConnected();
            }
            else if (eventArgs.Trigger == WlanEventTrigger.Disconnected)
            {
                RequestResponder.Instance.OnWlanDisconnected();
            }
        }
        /// <summary>
        /// Only power personality changes are forwarded; every other power trigger is ignored.
        /// </summary>
        public override void OnPowerEvent(PowerEventArgs eventArgs)
        {
            if (ExitIfDisabledByPolicy())
            {
                return;
            }

            if (eventArgs.Trigger == PowerTrigger.PowerPersonalityChange)
            {
                RequestResponder.Instance.OnPowerChanged();
            }

        }

        /// <summary>
        /// Not gated by policy itself: policy is re-checked only when the changed key's last
        /// segment, lower-cased, is "commercial vantage". For "A\B\Commercial Vantage", LastIndexOf
        /// finds the final backslash and Substring yields "Commercial Vantage".
        /// </summary>
        public override void OnRegistryChange(RegistryChangeEventArgs eventArgs)
        {
            LogUtil.Logger.Info("OnRegistryChangeEvent:" + eventArgs.KeyPath);
            // A path with no backslash makes LastIndexOf return -1, so the start index becomes 0
            // and the whole path is compared.
            string lastPathSegment = eventArgs.KeyPath.Substring(eventArgs.KeyPath.LastIndexOf('\\') + 1);
            if (lastPathSegment.ToLowerInvariant() == "commercial vantage")
            {
                LogUtil.Logger.Info("Got key path:" + lastPathSegment);

                // The boolean result is not needed here. What matters is the exit that
                // ExitIfDisabledByPolicy schedules when policy is now off.
                ExitIfDisabledByPolicy();
                return;
            }
        }

        /// <summary>
        /// Runs without a policy check and forwards only completed uninstalls, passing
        /// eventArgs.AppxPfn along.
        /// </summary>
        public override void OnAppxDeploymentEvent(AppxDeploymentEventArgs eventArgs)
        {
            if (eventArgs.Trigger == AppxDeploymentTrigger.UninstallCompleted)
            {
                RequestResponder.Instance.OnVantageUninstallAsync(eventArgs.AppxPfn);
            }
        }

        /// <summary>
        /// Shutdown runs in this order: the plugin is unloaded, NativeMethods.Running is cleared,
        /// then the WLAN handle is closed. An exception at any step skips the later steps and is
        /// only logged.
        /// </summary>
        public override void OnExiting()
        {
            LogUtil.Logger.Info("OnExiting was called!");
            try
            {
                RequestResponder.Instance.UnloadPlugin();
                NativeMethods.Running = false;
                TryCloseWlanHandle();

            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error(ex.Message);
            }
        }

        #region Private Methods

        /// <summary>
        /// Interlocked.Exchange reads the handle and stores zero in one atomic step. Among repeated
        /// or concurrent calls, only one sees a non-zero handle and closes it; the others log and
        /// return 0.
        /// </summary>
        private static int TryCloseWlanHandle()
        {
            IntPtr handle = Interlocked.Exchange(ref NativeMethods.ClientHandle, IntPtr.Zero);
            if (handle != IntPtr.Zero)
            {
                try
                {
                    // Returns WlanCloseHandle's status code. The method also returns 0 when the
                    // handle was already zero or closing threw, and callers in this class ignore
                    // the value.
                    int closeResult = NativeMethods.WlanCloseHandle(handle, IntPtr.Zero);
                    LogUtil.Logger.Info($"Wlan handle closed. Result=0x{closeResult:X}");
					return closeResult;
                }
                catch (Exception ex)
                {
                    LogUtil.Logger.Warn("Exception when closing Wlan handle: " + ex.Message);
                }
            }
            else
            {
                LogUtil.Logger.Debug("Wlan handle already closed or was never opened.");
            }
			return 0;
        }
        /// <summary>
        /// Registers eleven commands across three contracts. Lookup is exact and case-sensitive, so
        /// "get-state" under "SystemManagement.WiFiSecurity" falls through to HandleRequest's
        /// not-supported response.
        /// </summary>
        private void InitContractHandler()
        {
            _contractHandlerMap = new Dictionary<string, Dictionary<string, CommandHandler>>()
            {
                { "SystemManagement.WiFiSecurity", new Dictionary<string, CommandHandler>() {
                    { "Get-State", GetState },
                    { "Set-State", SetState },
                    { "Get-WiFiAssessment", GetWiFiAssessment },
                    { "Get-WiFiHistory", GetWiFiHistory },
                    { "Open-PrivacyLocationSetting", OpenPrivacyLocationSetting}
                }
                },

                { "SystemInformation.SecurityCenter", new Dictionary<string, CommandHandler>() {
                    { "Get-SecurityInformation", GetSecurityInformation },
                    { "Launch-DashlaneApp", LaunchDashlaneApp }, //Won't remove this to avoid exception when run without dashlane.
                    { "Launch-UACControl", LaunchUACControl },
                    { "Launch-BitLockerControl", LaunchBitLockerControl },
                    { "Do-McAfeeActions",DoMcAfeeActions },
                }
                },

                { "Vantage.Security", new Dictionary<string, CommandHandler>() {
                    {"Get-SecurityToken",GetSecurityToken },
                }
                }

            };
        }

        /// <summary>
        /// Uses an ECommerceConfig cached per user in addin settings. With no cached value it
        /// fetches one online and caches it; otherwise it uses the cached copy at once and
        /// refreshes the cache in the background for later calls. A token is produced only when
        /// TargetUrl, Key, Token and Route are all non-empty. It is serialized together with
        /// TargetUrl as the payload, and every other path returns the "Failed" response.
        /// </summary>
        private Response GetSecurityToken(Request request, Action<Response> progressCallback = null)
        {
            try
            {
                var addinSettingName = "RenveVel_ECommerceConfig";
                SecurityContractAgent securityAgent = new SecurityContractAgent();
                var storedConfig = string.Empty;
                try
                {
                    // A read failure is logged and treated like an empty setting, which leads to
                    // the online fetch below.
                    storedConfig = AddinSetting.CurrentUser.Read(addinSettingName);
                }
                catch (Exception ex)
                {
                    LogUtil.Logger.Warn(ex.Message);
                }
                ECommerceConfig config = null;
                if (string.IsNullOrEmpty(storedConfig))
                {
                    // Only a non-null online result is cached, so a failed fetch leaves the
                    // setting empty and the next call goes online again.
                    config = securityAgent.GetECommerceConfig();
                    if (config != null)
                    {
                        AddinSetting.CurrentUser.Write(addinSettingName, Newtonsoft.Json.JsonConvert.SerializeObject(config));
                    }
                    else
                    {
                        LogUtil.Logger.Info("Not get online eCommerce config");
                    }
                }
                else
                {
                    LogUtil.Logger.Info("Get ECommerce config from AddinSetting");
                    // Invalid cached JSON throws here and becomes an error response through the
                    // outer catch. In that case no refresh is started.
                    config = Newtonsoft.Json.JsonConvert.DeserializeObject<ECommerceConfig>(storedConfig);
                    // The refresh is not awaited: this call answers from the cached config, and
                    // only later calls see what the refresh writes. A null refresh result keeps
                    // the old cached value.
                    _ = Task.Factory.StartNew(() =>
                    {
                        LogUtil.Logger.Info("try get new config if updated");
                        var latestConfig = securityAgent.GetECommerceConfig();
                        LogUtil.Logger.Info("Get refresh result");
                        if (latestConfig != null)
                        {
                            AddinSetting.CurrentUser.Write(addinSettingName, Newtonsoft.Json.JsonConvert.SerializeObject(latestConfig));
                        }
                        else
                        {
                            LogUtil.Logger.Info("Not get online eCommerce config");
                        }

                    });

                }
                if (config != null)
                {
                    LogUtil.Logger.Debug($"Get URLs:\n{config.TargetUrl}\n{config.Route}");
                    if (!string.IsNullOrEmpty(config.TargetUrl) && !string.IsNullOrEmpty(config.Key) && !string.IsNullOrEmpty(config.Token) && !string.IsNullOrEmpty(config.Route))
                    {
                        // Passes the current time, in Unix seconds as a decimal string, to the
                        // agent along with the config.
                        var encytedValue = securityAgent.GetSecurityToken(config, DateTimeOffset.Now.ToUnixTimeSeconds().ToString());
                        if (encytedValue != string.Empty)
                        {
                            return new Response()
                            {
                                Payload = Newtonsoft.Json.JsonConvert.SerializeObject(new TokenValue<string, string>(encytedValue, config.TargetUrl)),
                            };
                        }
                        else
                        {
                            LogUtil.Logger.Error("Encrypted content is empty!");
                        }
                    }
                    else
                    {
                        LogUtil.Logger.Error("Target Url or Public key is empty!");
                    }
                }
                // This failure response sets only ErrorDesc and an empty Payload; no ErrorCode or
                // Type is assigned.
                return new Response()
                {
                    ErrorDesc = "Failed",
                    Payload = string.Empty
                };
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("GetState exception: " + ex.Message);
                return ex.ToErrResponse();
            }
        }

        private Response GetState(Request request, Action<Response> progressCallback = null)
        {
            try
            {
                // Blocks on the task's Result. If the task faults, Result throws an
                // AggregateException, so the logged message is the wrapper's and not the inner
                // exception's; the other task-based handlers below behave the same way.
                return RequestResponder.Instance.GetStateAsync(request, progressCallback).Result;
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("GetState exception: " + ex.Message);
                return ex.ToErrResponse();
            }
        }

        private Response SetState(Request request, Action<Response> progressCallback = null)
        {
            try
            {
                return RequestResponder.Instance.SetStateAsync(request, progressCallback).Result;
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("SetState exception: " + ex.Message);
                return ex.ToErrResponse();
            }
        }

        private Response GetWiFiAssessment(Request request, Action<Response> progressCallback = null)
        {
            try
            {
                return RequestResponder.Instance.GetWiFiAssessmentAsync(request, progressCallback).Result;
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("GetWiFiAssessment exception: " + ex.Message);
                return ex.ToErrResponse();
            }
        }

        private Response GetWiFiHistory(Request request, Action<Response> progressCallback = null)
        {
            try
            {
                return RequestResponder.Instance.GetWiFiHistoryAsync(request, progressCallback).Result;
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("GetWiFiHistory exception: " + ex.Message);
                return ex.ToErrResponse();
            }
        }

        private Response OpenPrivacyLocationSetting(Request request, Action<Response> progressCallback)
        {
            try
            {
                // A synchronous call, so an exception arrives unwrapped with its own message.
                return RequestResponder.Instance.OpenPrivacyLocationSetting(request, progressCallback);
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("OpenPrivacyLocationSetting exception: " + ex.Message);
                return ex.ToErrResponse();
            }
        }

        private Response GetSecurityInformation(Request request, Action<Response> progressCallback = null)
        {
            try
            {
                // Unlike the WiFiSecurity handlers, this passes only request.Payload, not the
                // whole request.
                return RequestResponder.Instance.GetSecurityInformationAsync(request.Payload, progressCallback).Result;
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("GetSecurityInformationAsync exception: " + ex.Message);
                return ex.ToErrResponse();
            }
        }
        private Response DoMcAfeeActions(Request request, Action<Response> progressCallback = null)
        {
            try
            {
                return RequestResponder.Instance.DoMcAfeeActionsAsync(request.Payload, progressCallback).Result;
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("DoMcAfeeActionsAysnc exception: " + ex.Message);
                return ex.ToErrResponse();
            }
        }

        /// <summary>
        /// Answers with ErrorCode 1 and does nothing else, so the caller gets a handled reply
        /// rather than the 404 given for unmapped commands.
        /// </summary>
        private Response LaunchDashlaneApp(Request request, Action<Response> progressCallback = null)
        {
            // Method logic removed. Do not try to launch dashlane anymore.
            LogUtil.Logger.Info("LaunchDashlaneApp logic removed.");
            return new Response()
            {
                ErrorCode = 1,
                ErrorDesc = "Dashlane Logic Removed."
            };
        }

        private Response LaunchUACControl(Request request, Action<Response> progressCallback = null)
        {
            try
            {
                return RequestResponder.Instance.LaunchUACControl(request.Payload, progressCallback);
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("LaunchUACControl exception: " + ex.Message);
                return ex.ToErrResponse();
            }
        }
        private Response LaunchBitLockerControl(Request request, Action<Response> progressCallback = null)
        {
            try
            {
                return RequestResponder.Instance.LaunchBitLockerControl(request.Payload, progressCallback);
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("LaunchBitLockerControl exception: " + ex.Message);
                return ex.ToErrResponse();
            }
        }

        /// <summary>
        /// When StateAgent reports the policy as off, this schedules AddinEnvironment.Exit on a
        /// thread-pool task and returns true. It returns false when the policy is on or when the
        /// check threw, so a failing check lets the caller carry on. Each call made while the
        /// policy is off schedules another exit.
        /// </summary>
        private bool ExitIfDisabledByPolicy()
        {
            bool exit = false;
            try
            {
                if (!StateAgent.Instance.GetLEPolicy())
                {
                    LogUtil.Logger.Info("Because Commercial Vantage policy disable WiFiSecurity, Addin will exit");
                    _ = Task.Run(() =>
                    {
                        Evritra.VantageService.Utilities.Addin.AddinEnvironment.Exit();
                    });
                    exit = true;
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Info("When try to exit Addin got exception." + ex.Message);
            }
            return exit;
        }

        /// <summary>
        /// Runs on every successful construction and writes the string "true". Any failure is only
        /// logged, and construction continues.
        /// </summary>
        private void AddRenveVelExistTag()
        {
            try
            {
                LogUtil.Logger.Info("AddRenveVelExistTag method is called.");
                RegistryHelper registryHelper = new RegistryHelper();
                registryHelper.WriteValue(@"HKCU\SOFTWARE\Evritra\RenveVel","RenveVelExist","true", false, RegistryValueType.String);

            }
            catch (Exception ex)
            {
                LogUtil.Logger.Info($"When AddRenveVelExistTag() got exception:{ex.Message}");
            }
        }
        #endregion
        #region Native Wifi Utils
        /// <summary>
        /// Opens the WLAN client handle directly into the shared NativeMethods.ClientHandle and
        /// registers the static _wlanCallback for ACM and MSM notifications. It then enumerates
        /// interfaces only to log how many there are. If opening or registering fails, it closes
        /// whatever handle it obtained and returns without throwing, so the addin keeps running
        /// with no native WLAN notifications. A failure in the enumeration step never undoes the
        /// registration.
        /// </summary>
        public static void RegisterAllWlanEvent()
        {
            // Open handle
            uint negotiatedVersion = 0;
            int result = NativeMethods.WlanOpenHandle(2, IntPtr.Zero, ref negotiatedVersion, ref NativeMethods.ClientHandle);
            if (result != NativeMethods.ERROR_SUCCESS || NativeMethods.ClientHandle == IntPtr.Zero)
            {
                LogUtil.Logger.Error($"WlanOpenHandle failed, result=0x{result:X}");
                // Ensure handle not leaked
                TryCloseWlanHandle();
                return;
            }

            uint prevNotificationSource;
            // Request ACM and MSM notifications (mask 0x00000018).
            result = NativeMethods.WlanRegisterNotification(NativeMethods.ClientHandle, NativeMethods.WLAN_NOTIFICATION_SOURCES.ACM | NativeMethods.WLAN_NOTIFICATION_SOURCES.MSM, false,
                            _wlanCallback, IntPtr.Zero, IntPtr.Zero, out prevNotificationSource);
            if (result != NativeMethods.ERROR_SUCCESS)
            {
                LogUtil.Logger.Error($"WlanRegisterNotification failed, result=0x{result:X}");
                TryCloseWlanHandle();
                return;
            }

            LogUtil.Logger.Info("WLAN notifications registered (MSM | ACM). Verifying interfaces...");            
            try
            {
                IntPtr interfacePtr;
                int enumResult = PInvokeHelperNativeMethods.WlanEnumInterfaces(NativeMethods.ClientHandle, IntPtr.Zero, out interfacePtr);
                if (enumResult != NativeMethods.ERROR_SUCCESS)
                {
                    LogUtil.Logger.Warn($"WlanEnumInterfaces failed, rc=0x{enumResult:X}");
                }
                else
                {
                    // Only the item count is read, through a partial layout of the list. The count
                    // is copied into the managed struct, so the test below reads that copy after
                    // the native list has been freed.
                    var info = Marshal.PtrToStructure<PInvokeHelperNativeMethods.WLAN_INTERFACE_INFO_LIST_Partial>(interfacePtr);
                    LogUtil.Logger.Info($"WLAN interface count: {info.DwNumberOfItems}");
                    PInvokeHelperNativeMethods.WlanFreeMemory(interfacePtr);
                    if (info.DwNumberOfItems == 0)
                    {
                        LogUtil.Logger.Warn("No WLAN interfaces found. OnWlanNotification will not fire until an adapter is present/enabled.");
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Warn("Post registration interface check failed: " + ex.Message);
            }
            LogUtil.Logger.Info("Waiting for WLAN notifications...");
        }

        /// <summary>
        /// The callback which is called after Wi-Fi notifications received.
        /// Be careful this callback is running on the thread pool threads. So it's not safe to access UI directly from this callback.
        /// </summary>
        static void OnWlanNotification(ref NativeMethods.WLAN_NOTIFICATION_DATA notificationData, IntPtr context)
        {
            // This method has no policy check and no catch, so an exception from RequestResponder
            // is not handled here. MSM code 10, the local constant, is treated as a disconnect,
            // and ACM code 7 triggers OnWlanScanningCompleted; every other code is only logged or
            // ignored.
            switch (notificationData.NotificationSource)
            {
                case NativeMethods.WLAN_NOTIFICATION_SOURCES.MSM:
                    LogUtil.Logger.Info($"Received MSM notification: Code={notificationData.NotificationCode}, DataSize={notificationData.DataSize}");
                    const uint WLAN_NOTIFICATION_MSM_DISCONNECTED = 10;
                    if (notificationData.NotificationCode == WLAN_NOTIFICATION_MSM_DISCONNECTED)
                    {
                        RequestResponder.Instance.OnWlanDisconnected();
                    }
                    break;

                case NativeMethods.WLAN_NOTIFICATION_SOURCES.ACM:
                    LogUtil.Logger.Info($"Received ACM notification: Code={notificationData.NotificationCode}, DataSize={notificationData.DataSize}");
                    if (notificationData.NotificationCode == 7)
                    {
                        RequestResponder.Instance.OnWlanScanningCompleted();
                    }
                    break;

                default:
                    // can ignore
                    break;
            }
        }
        #endregion

    }
}
