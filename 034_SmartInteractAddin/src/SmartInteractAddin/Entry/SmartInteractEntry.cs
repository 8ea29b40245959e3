/*
 * Add-in entry point, exported through MEF, that routes each contract request through
 * RequestDispatcher's contract-and-command table. It also reacts to host events: package install
 * and uninstall, process exit, custom events, session changes and shutdown. For each it resets,
 * recovers, updates or tears down the gesture, night-light, privacy-protection and zero-touch
 * features through their singletons, so events act on the same state the request handlers use. A
 * process exit can clear the zero-touch keep-alive flag that CommonRequest.GetAllAliveStatus
 * reads.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Reflection;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Addin;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.EventHub.EventArgs;
using Evritra.VantageService.Utilities.SerializeUtil;
using System.Collections.Generic;
using SmartInteractAddin.PayloadTypes.EyeCareMode;
using SmartInteractAddin.Toast;
using SmartInteractAddin.ContractHandlers.EyeCareMode.Utils;
using SmartInteractAddin.ContractHandlers.SmartGesture;
using SmartInteractAddin.ContractHandlers.PrivacyProtection;
using SmartInteractAddin.ContractHandlers.ZeroTouch;

namespace SmartInteractAddin.Entry
{
    [Export(typeof(GarneVel.Addin.IAddin))]
    public class AddinEntry : AddinBase
    {
        public AddinEntry()
        {
        }

        public override string Name => "SmartInteractAddin";

        /// <summary>
        /// Before dispatch, the command is logged and may pop a toast. A null request passes a null
        /// command, which matches no toast, and the dispatcher then returns its 404 response.
        /// </summary>
        public override Response HandleRequest(Request req, Action<Response> progressCallback)
        {
            // temporarily enable local toast
            LocalTestToast(req?.Command);

            // handle the request
            return RequestDispatcher.HandleRequest(req, progressCallback);
        }

        public override void OnAppxDeploymentEvent(AppxDeploymentEventArgs eventArgs)
        {
            if (eventArgs != null)
            {
                switch (eventArgs.Trigger)
                {
                    // Uninstalling the package named by SmartGestureHelper.VantageFamilyName
                    // resets gesture, privacy protection and zero touch. Night light is reset only
                    // if the enterprise settings package is absent.
                    case AppxDeploymentTrigger.Uninstall:
                        {
                            LogUtil.Logger.Info("OnAppxDeploymentEvent: uninstall");

                            // Fetched before the package checks because both uninstall branches
                            // may reset it.
                            NightLight nl = NightLight.Instance;
                            if (eventArgs.AppxPfn == SmartGestureHelper.VantageFamilyName)
                            {
                                SmartGestureAgent sm = SmartGestureAgent.GetInstance();
                                sm.Reset();

                                bool isBeta = InstallationChecker.IsPackageInstalled(InstallationChecker.VantageBetaFamilyName);
                                bool isSFE = InstallationChecker.IsPackageInstalled(InstallationChecker.SettingsForEnterpriseFamiliyName);

                                // The undelayed session-change event is unregistered before
                                // Reset(true). If the enterprise package is still installed, both
                                // calls are skipped and night light keeps running.
                                if (!isSFE)
                                {
                                    nl.RegisterUndelayedSessionChangeEvent(false);
                                    nl.Reset(true);
                                }

                                PrivacyProtectionAgent pp = PrivacyProtectionAgent.GetInstance();
                                pp.ResetPrivacyProtection();

                                ZeroTouchAgent zt = ZeroTouchAgent.GetInstance();
                                zt.Reset();
                            }
                            else if (eventArgs.AppxPfn == InstallationChecker.SettingsForEnterpriseFamiliyName)
                            {

                                // Mirror rule of the branch above. When the enterprise settings
                                // package is uninstalled, night light is torn down only if the
                                // package checked through InstallationChecker.VantageFamilyName is
                                // also absent.
                                bool isStore = InstallationChecker.IsPackageInstalled(InstallationChecker.VantageFamilyName);
                                bool isBeta = InstallationChecker.IsPackageInstalled(InstallationChecker.VantageBetaFamilyName);

                                if (!isStore)
                                {
                                    nl.RegisterUndelayedSessionChangeEvent(false);
                                    nl.Reset(true);
                                }
                            }
                        }
                        break;
                    case AppxDeploymentTrigger.Install:
                        {
                            LogUtil.Logger.Info("OnAppxDeploymentEvent: install");

                            // Installing that same package recovers gesture and privacy
                            // protection. Zero touch and night light are not called here.
                            if (eventArgs.AppxPfn == SmartGestureHelper.VantageFamilyName)
                            {
                                SmartGestureAgent sm = SmartGestureAgent.GetInstance();
                                sm.Recover();

                                PrivacyProtectionAgent pp = PrivacyProtectionAgent.GetInstance();
                                pp.RecoverPrivacyProtection();
                            }
                        }
                        break;
                    default:
                        break;

                }
            }
        }

        public override void OnProcMonEvent(ProcessMonitorEventArgs eventArgs)
        {
            if (eventArgs == null) return;

            // The switch has a case for Exit only, so every other trigger does nothing.
            switch (eventArgs.Trigger)
            {
                case ProcMonitorTrigger.Exit:
                    {
                        LogUtil.Logger.Info("OnProcMonEvent: exit");
                        // Exact, case-sensitive match on this package family name. Clearing the
                        // flag means the next keep-alive decision stops counting zero touch.
                        if (eventArgs.AppxPfn == "E046963F.EvritraCompanion_k1h2ywk1493x8")
                        {
                            ZeroTouchAgent.SetZeroTouchKeepAliveStatus(false);
                        }
                    }
                    break;
            }
        }

        public override void OnCustomEvents(Event e)
        {
            if (e != null)
            {
                // Every custom event is logged as indented JSON before its name is matched.
                LogUtil.Logger.Info(e.ToIntentedJson());

                // The unload event resets the same three features as uninstalling the main
                // package, but leaves night light as it is.
                if (e.Name == "UnloadBaiyingEvent")
                {
                    SmartGestureAgent sm = SmartGestureAgent.GetInstance();
                    sm.Reset();

                    PrivacyProtectionAgent pp = PrivacyProtectionAgent.GetInstance();
                    pp.ResetPrivacyProtection();

                    ZeroTouchAgent zt = ZeroTouchAgent.GetInstance();
                    zt.Reset();
                }
                else if (e.Name == "SmartInteractAddin_MessagingNotification")
                {
                    // The whole event is forwarded to privacy protection. The null-conditional
                    // skips the call if GetInstance returns null.
                    PrivacyProtectionAgent.GetInstance()?.ReceiveNotifyMessageCallback(e);
                }
            }
        }

        public override void OnSessionChange(SessionChangeEventArgs eventArgs)
        {
            if (eventArgs != null)
            {
                NightLight nl = null;
                // UnlockFromLocal recomputes sunset and sunrise times for night light.
                // SessionUnlock logs the event and fetches the feature singletons.
                switch (eventArgs.Trigger)
                {
                    case SessionChangeTrigger.SessionUnlock:
                        {
                            LogUtil.Logger.Info("sessionChange trigger: " + eventArgs.ToIntentedJson());
                            SmartGestureAgent sm = SmartGestureAgent.GetInstance();
                            nl = NightLight.Instance;
                            PrivacyProtectionAgent pp = PrivacyProtectionAgent.GetInstance();

                        }
                        break;
                    case SessionChangeTrigger.UnlockFromLocal:
                        {
                            LogUtil.Logger.Info("sessionUnlock trigger: " + eventArgs.ToIntentedJson());
                            nl = NightLight.Instance;
                            LogUtil.Logger.Info("UpdateSunsetSunRise Scenario11");
                            nl.UpdateSunsetSunRise();
                        }
                        break;
                    default:    // other events
                        break;
                }
            }
        }

        public override void OnUnDelayedSessionChangeEvent(SessionChangeEventArgs eventArgs)
        {
            if (eventArgs != null)
            {
                switch (eventArgs.Trigger)
                {
                    // Only SessionUnlock is matched here; it logs the event and fetches the
                    // night-light and privacy singletons.
                    case SessionChangeTrigger.SessionUnlock:
                        {
                            LogUtil.Logger.Info("UnDelayedSessionChangeEvent trigger: " + eventArgs.ToIntentedJson());
                            NightLight nl = NightLight.Instance;
                            PrivacyProtectionAgent pp = PrivacyProtectionAgent.GetInstance();
                        }
                        break;
                    default:    // other events
                        break;
                }
            }
        }

        // on deactive
        public override void OnExiting()
        {
            // When both are initialized, PrivacyProtectionAgent.UninitFusion is called and
            // SmartGestureAgent.Uninit is not. Gesture's Uninit runs only when gesture alone is
            // initialized, and privacy alone also goes through UninitFusion.
            if (SmartGestureAgent.IsInit() || PrivacyProtectionAgent.IsInit())
            {
                LogUtil.Logger.Info("OnExiting: UninitFusion");

                if(SmartGestureAgent.IsInit() && PrivacyProtectionAgent.IsInit())
                {
                    LogUtil.Logger.Info("OnExiting: UninitFusion Scenario1");
                    PrivacyProtectionAgent.GetInstance().UninitFusion();
                }
                else if (SmartGestureAgent.IsInit())
                {
                    LogUtil.Logger.Info("OnExiting: UninitFusion Scenario2");
                    SmartGestureAgent.GetInstance().Uninit();
                }
                else
                {
                    LogUtil.Logger.Info("OnExiting: UninitFusion Scenario3");
                    PrivacyProtectionAgent.GetInstance().UninitFusion();
                }
            }

            // Zero touch is torn down separately from the branch above, whatever its outcome.
            if (ZeroTouchAgent.IsInit())
            {
                ZeroTouchAgent.GetInstance().Uninit();
            }
            LogUtil.Logger.Info("OnExiting");
        }

        private void LocalTestToast(string strCommand)
        {
            LogUtil.Logger.Info("Request command: " + strCommand);
            // The match is exact and case-sensitive; any other command is only logged.
            if (strCommand == "CameraCover")
            {
                CameraCoverToast.Instance()?.PopupToast();
            }
            else if (strCommand == "PrivacyAlert")
            {
                PrivacyAlertToast.Instance()?.PopupToast();
            }
        }
    }

    /// <summary>
    /// Remove the warning of the method not referenced,
    /// which is actually called by the reflection.
    /// so add the annotation ExcludeFromCodeCoverage to avoid the warning.
    /// </summary>
    [SuppressMessage("ReSharper", "UnusedMember.Global")]
    [ExcludeFromCodeCoverage]
    public static class RequestDispatcher
    {
        /// <summary>
        /// Every table entry must match this signature. The whole Request is passed in, so a method
        /// registered for several commands still receives req.Command.
        /// </summary>
        public delegate Response CommandHandler(Request request, Action<Response> progressCallback = null);

        /// <summary>
        /// Two-level table: contract name, then command name, then handler. The initializers call
        /// Add, so a duplicate key at either level throws during type initialization and makes
        /// RequestDispatcher unusable. A command name such as Set-Settings may repeat under
        /// different contracts.
        /// </summary>
        public static readonly Dictionary<string, Dictionary<string, CommandHandler>> ContractHandlerMap =
        new Dictionary<string, Dictionary<string, CommandHandler>>
        {
            // export capabilities
            {
                "SystemManagement.SmartGesture", new Dictionary<string, CommandHandler>{
                    {"Get-AllSettings", ContractHandlers.SmartGesture.SmartGestureResponder.HandleCommand},
                    {"Set-Settings", ContractHandlers.SmartGesture.SmartGestureResponder.HandleCommand},
                }
            },// For RsArn
            {
                "SystemManagement.PrecisionTouchPad", new Dictionary<string, CommandHandler>
                {
                    {"Get-PrecisionTouchPad", ContractHandlers.PrecisionTouchpad.PrecisionTouchpadResponder.HandleCommand},
                    {"Set-PrecisionTouchPad", ContractHandlers.PrecisionTouchpad.PrecisionTouchpadResponder.HandleCommand},
                    {"Get-PrecisionTouchPadOnSystemChange", ContractHandlers.PrecisionTouchpad.PrecisionTouchpadResponder.HandleCommand},
                }
            },// For RsArn
            // export capabilities
            {
                // ecm
                PayloadTypes.EyeCareMode.CTempContractConstants.Get.ContractName, new Dictionary<string, CommandHandler>{
                    {CTempContractConstants.Get.CommandNameGetSettings , ContractHandlers.EyeCareMode.ECMContractHandlers.GetAllECMSettingsHandleCommand },
                    {CTempContractConstants.Get.CommandNameSetSettings , ContractHandlers.EyeCareMode.ECMContractHandlers.SetECMSettingsCommand },
                    {CTempContractConstants.Get.CommandNameGetCapabilityMetrics , ContractHandlers.EyeCareMode.ECMMetricsHandler.GetCapabilityMetrics },
                }
            },
             {
                "SystemManagement.ZeroTouch", new Dictionary<string, CommandHandler>{
                    {"Get-Settings", ContractHandlers.ZeroTouch.ZeroTouchResponder.HandleCommand},
                    {"Set-Settings", ContractHandlers.ZeroTouch.ZeroTouchResponder.HandleCommand},
                    {"Get-ExtendCapabilities", ContractHandlers.ZeroTouch.ZeroTouchResponder.HandleCommand},
                    {"Get-HPDStatus", ContractHandlers.ZeroTouch.ZeroTouchResponder.HandleCommand},
                    {"Set-HPDStatus", ContractHandlers.ZeroTouch.ZeroTouchResponder.HandleCommand},
                    {"Get-HPDDistanceDefinition", ContractHandlers.ZeroTouch.ZeroTouchResponder.HandleCommand},
                    {"Get-PresenceLeaveWaitTimeVal", ContractHandlers.ZeroTouch.ZeroTouchResponder.HandleCommand},
                    {"Get-CapabilityMetrics", ContractHandlers.ZeroTouch.ZeroTouchMetricsHandler.GetCapabilityMetrics}
                }
            },// For RsArn
            {
                "SystemManagement.PrivacyProtection", new Dictionary<string, CommandHandler>{
                    {"Get-AllSettings", ContractHandlers.PrivacyProtection.PrivacyProtectionResponder.HandleCommand},
                    {"Set-Settings", ContractHandlers.PrivacyProtection.PrivacyProtectionResponder.HandleCommand},
                    {"Get-CapabilityMetrics", ContractHandlers.PrivacyProtection.PPMetricsHandler.GetCapabilityMetrics},
                }
            },// For RsArn
        };

        private static readonly string BaseFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly()?.Location);

        public static Response HandleRequest(Request req, Action<Response> progressCallback = null)
        {
            try
            {
                // A null request returns 404 before any table lookup.
                if (req == null)
                {
                    return new Response { ErrorDesc = "Request is null", ErrorCode = 404, Type = ResponseType.Error };
                }

                // Both levels must match. For example, contract "SystemManagement.ZeroTouch" with
                // command "Get-Foo" gives 404 with "SystemManagement.ZeroTouch-Get-Foo is not
                // supported". A null Contract, or a null Command under a known contract, makes
                // ContainsKey throw ArgumentNullException, which the catch below returns as an
                // error response.
                if (ContractHandlerMap.ContainsKey(req.Contract) &&
                    ContractHandlerMap[req.Contract].ContainsKey(req.Command))
                {
                    var handler = ContractHandlerMap[req.Contract][req.Command];
                    return handler.Invoke(req, progressCallback);
                }

                return new Response
                {
                    ErrorDesc = req.Contract + "-" + req.Command + " is not supported",
                    ErrorCode = 404,
                    Type = ResponseType.Error
                };
            }
            catch (Exception e)
            {
                // A handler exception becomes an error response whose ErrorCode is the exception's
                // HResult, so dispatch returns instead of throwing.
                return new Response { ErrorCode = e.HResult, ErrorDesc = e.Message, Type = ResponseType.Error };
            }
        }
    }
}
