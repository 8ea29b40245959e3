using System;
using System.Collections.Generic;
using Microsoft.Win32;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.LogUtil;
using Evritra.VantageService.Utilities.EventHub.EventArgs;
using Evritra.VantageService.Utilities.EventHub.Subscription.SubArgs;
using SmartInteractAddin.ContractHandlers.SmartGesture;
using SmartInteractAddin.PayloadTypes.PrivacyProtection;
using SmartInteractAddin.DataAccessLayer;
using SmartInteractAddin.PayloadTypes.Toast;
using SmartInteractAddin.Toast;

namespace SmartInteractAddin.ContractHandlers.PrivacyProtection
{
    /// <summary>
    /// Single shared agent; the feature state lives in static fields, so every caller sees the same
    /// values, while the callback and registry-skip flags are per instance.
    /// </summary>
    public class PrivacyProtectionAgent
    {
        //singleton pattern
        static private Lazy<PrivacyProtectionAgent> _instance = new Lazy<PrivacyProtectionAgent>(() => new PrivacyProtectionAgent());
        /// <summary>
        /// Guards _initStatus and the first access to _instance, so IsInit, GetInstance,
        /// InitializeFusionService and UninitFusion never interleave.
        /// </summary>
        static private object _initLock = new object();
        /// <summary>
        /// True only after the service initialized successfully and reported the feature as
        /// SUPPORTED; UninitFusion clears it again.
        /// </summary>
        static private bool _initStatus = false;
        /// <summary>
        /// Starts as NOT_SUPPORTED so that every guarded public method does nothing until the
        /// service reports SUPPORTED.
        /// </summary>
        static private int _privacyProtectionAbility = (int)PrivacyProtectionContractConstants.FEATURE_ABILITY.NOT_SUPPORTED;
        /// <summary>
        /// Master switch; the sub-settings below keep their own values while this is OFF so they
        /// can be reapplied when it turns ON.
        /// </summary>
        static private int _privacyProtectionStatus = (int)PrivacyProtectionContractConstants.FEATURE_STATUS.OFF;
        /// <summary>
        /// Holds a FEATURE_STATUS value; besides ON and OFF it can become NOT_APPLYED when a
        /// service call fails.
        /// </summary>
        static private int _antiPeepingStatus = (int)PrivacyProtectionContractConstants.FEATURE_STATUS.ON;
        static private int _privacyAlertStatus = (int)PrivacyProtectionContractConstants.FEATURE_STATUS.ON;
        /// <summary>
        /// Snooze is kept apart from the alert and blur values and is not cleared by the reset
        /// paths.
        /// </summary>
        static private int _privacyAlertSnooze = (int)PrivacyProtectionContractConstants.FEATURE_STATUS.OFF;
        static private int _screenBlurStatus = (int)PrivacyProtectionContractConstants.FEATURE_STATUS.OFF;
        static private int _privateLoginStatus = (int)PrivacyProtectionContractConstants.FEATURE_STATUS.OFF;
        /// <summary>
        /// Set ON only by JudgeIsCVDSP; it decides whether the CV shutter status is included in the
        /// published response.
        /// </summary>
        static private int _isCVDSP = (int)PrivacyProtectionContractConstants.FEATURE_STATUS.OFF;
        /// <summary>
        /// Last known shutter status, refreshed by the service callback, JudgeIsCVDSP and
        /// GetCVShutterStatus.
        /// </summary>
        static private int _cvShutterStatus = (int)PrivacyProtectionContractConstants.FEATURE_STATUS.OFF;

        /// <summary>
        /// Set only after both service callbacks registered; ActivateCVShutterCallback does nothing
        /// while it is false.
        /// </summary>
        private bool _privacyProtectionCallbackLabel = false;
        /// <summary>
        /// One-shot flag: the action methods set it after writing their own key, so the next
        /// UpdateRegSettings skips the full write and clears it.
        /// </summary>
        private bool _skipRegUpdate = false;
        private bool _registUndelayedSessionChangeEvent = false;
        /// <summary>
        /// The delegates are stored in fields so the objects passed to the wrapper stay referenced
        /// for as long as the agent exists.
        /// </summary>
        private SmartGestureWrapper.privacyAlertTriggerDelegate _privacyAlertTriggerDelegate = null;
        private SmartGestureWrapper.cvShutterTriggerDelegate _cvShutterTriggerDelegate = null;

        private enum FUSION_ACTIVE_PRIVACY_ALERT_STATUS : int
        {
            NO_ACT = 0,
            POP_WND,
            BLUR_WND,
            ALL,
        };

        /// <summary>
        /// Private, so the only way to build the agent is through _instance; construction runs the
        /// whole initialization sequence.
        /// </summary>
        PrivacyProtectionAgent()
        {
            Initialize();
        }

        /// <summary>
        /// Reports whether the service came up with the feature supported, read under the same lock
        /// that InitializeFusionService and UninitFusion write it under.
        /// </summary>
        public static bool IsInit()
        {
            lock (_initLock)
            {
                return _initStatus;
            }
        }

        /// <summary>
        /// The first call builds the instance and so runs Initialize inside the lock; later calls
        /// return the same object, even after UninitFusion, because the Lazy value is never
        /// recreated.
        /// </summary>
        public static PrivacyProtectionAgent GetInstance()
        {
            lock (_initLock)
            {
                return _instance.Value;
            }
        }

        /// <summary>
        /// Turns every service-side setting off, returns the cached fields to the same defaults as
        /// their static initializers and writes them all to the registry; _isCVDSP and
        /// _cvShutterStatus are kept.
        /// </summary>
        public void ResetPrivacyProtection()
        {
            if (_privacyProtectionAbility == (int)PrivacyProtectionContractConstants.FEATURE_ABILITY.SUPPORTED)
            {
                // Runs before the fields are overwritten, because the reset reads the current
                // alert, blur and private login values to decide which service calls to make.
                ResetAllPrivacyProtectionStatus();
                _privacyProtectionStatus = (int)PrivacyProtectionContractConstants.FEATURE_STATUS.OFF;
                _antiPeepingStatus = (int)PrivacyProtectionContractConstants.FEATURE_STATUS.ON;
                _privacyAlertStatus = (int)PrivacyProtectionContractConstants.FEATURE_STATUS.ON;
                _privacyAlertSnooze = (int)PrivacyProtectionContractConstants.FEATURE_STATUS.OFF;
                _screenBlurStatus = (int)PrivacyProtectionContractConstants.FEATURE_STATUS.OFF;
                _privateLoginStatus = (int)PrivacyProtectionContractConstants.FEATURE_STATUS.OFF;
                _privacyProtectionCallbackLabel = false;
                // Cleared just before UpdateRegSettings so the full set of defaults is written
                // instead of a pending skip swallowing it.
                _skipRegUpdate = false;
                _registUndelayedSessionChangeEvent = false;
                UpdateRegSettings();
                KeepAliveAndUndelayedSessionChange();
            }
            // The camera cover toast is reset even when the feature is not supported.
            SmartInteractAddin.Toast.CameraCoverToast camToast = SmartInteractAddin.Toast.CameraCoverToast.Instance();
            camToast?.Reset();
        }

        /// <summary>
        /// Reapplies the stored sub-settings to the service, but only when the feature is supported
        /// and the master switch is ON; nothing is written to the registry here.
        /// </summary>
        public void RecoverPrivacyProtection()
        {
            if ((_privacyProtectionAbility == (int)PrivacyProtectionContractConstants.FEATURE_ABILITY.SUPPORTED) && (_privacyProtectionStatus == (int)PrivacyProtectionContractConstants.FEATURE_STATUS.ON))
            {
                RecoverAllPrivacyProtectionStatus();
            }
        }

        /// <summary>
        /// Static check used without an instance: false only when the master switch is exactly OFF,
        /// otherwise true if anti-peeping or private login is ON. A NOT_APPLYED master switch
        /// therefore counts as active here, unlike in CVShutterCallbackFlag.
        /// </summary>
        public static bool GetPrivacyProtectionKeepAliveStatus()
        {
            if(_privacyProtectionStatus == (int)PrivacyProtectionContractConstants.FEATURE_STATUS.OFF)
            {
                return false;
            }
            else
            {
                return (_antiPeepingStatus == (int)PrivacyProtectionContractConstants.FEATURE_STATUS.ON || _privateLoginStatus == (int)PrivacyProtectionContractConstants.FEATURE_STATUS.ON);
            }
        }

        #region Private Methods

        /// <summary>
        /// Order matters: the ability must come from the service first, callbacks must be
        /// registered before InitRegSettings so it can activate the shutter notification, and
        /// JudgeIsCVDSP runs last.
        /// </summary>
        private void Initialize()
        {
            // When the helper reports a block-list match the service is never initialized and the
            // ability is forced to NOT_SUPPORTED, which turns every public setter into a no-op.
            if (!PrivacyProtectionHelper.IsBlockPrivacyProtectionShow())
            {
                LogUtil.Logger.Info("Privacy Protection Black List Not Match");
                InitializeFusionService();
                if (_privacyProtectionAbility == (int)PrivacyProtectionContractConstants.FEATURE_ABILITY.SUPPORTED)
                {                
                    RegistPrivacyProtectionCallback();
                    InitRegSettings();
                    KeepAliveAndUndelayedSessionChange();
                    JudgeIsCVDSP();
                }
            }
            else
            {
                LogUtil.Logger.Info("Privacy Protection Black List Match");
                _privacyProtectionAbility = (int)PrivacyProtectionContractConstants.FEATURE_ABILITY.NOT_SUPPORTED;
            }
        }

        /// <summary>
        /// Refreshes _privacyProtectionAbility from the service without initializing it; on failure
        /// the previous value stays and only a log line is written.
        /// </summary>
        private void GetPrivacyProtectionAbilityFromService()
        {
            int retValue = SmartGestureWrapper.GetPrivacyProtectionAbility(ref _privacyProtectionAbility);
            if (retValue == (int)ResultCode.MESSAGE_OK)
            {
                LogUtil.Logger.Info("Privacy Protection InitializeFusionService Successful!");
            }
            else
            {
                LogUtil.Logger.Info("Privacy Protection InitializeFusionService Failed!");
            }
        }

        /// <summary>
        /// Initializes the service and fills _privacyProtectionAbility in one call; _initStatus
        /// becomes true only when the call succeeded and the ability is SUPPORTED.
        /// </summary>
        private void InitializeFusionService()
        {
            int retValue = SmartGestureWrapper.InitializeAndGetPrivacyProtectionAbility(ref _privacyProtectionAbility);
            if (retValue == (int)ResultCode.MESSAGE_OK)
            {
                lock (_initLock)
                {
                    // On a failed call _initStatus is left as it was, so it stays false on first
                    // start.
                    _initStatus = (_privacyProtectionAbility == (int)PrivacyProtectionContractConstants.FEATURE_ABILITY.SUPPORTED) ? true : false;
                }
                LogUtil.Logger.Info("Privacy Protection InitializeFusionService Successful!");
            }
            else
            {
                LogUtil.Logger.Info("Privacy Protection InitializeFusionService Failed!");
            }
        }

        /// <summary>
        /// Writes all eight cached values to the registry unless an action method has just set
        /// _skipRegUpdate; in that case nothing is written and the flag is cleared, so only that
        /// one call is skipped.
        /// </summary>
        private void UpdateRegSettings()
        {
            if(!_skipRegUpdate)
            {
                LogUtil.Logger.Info("UpdateRegSettings no skip");
                RegHelper.UpdateRegValue(PrivacyProtectionContractConstants.PrivacyProtectionAbility, _privacyProtectionAbility);
                RegHelper.UpdateRegValue(PrivacyProtectionContractConstants.PrivacyProtection, _privacyProtectionStatus);
                RegHelper.UpdateRegValue(PrivacyProtectionContractConstants.AntiPeeping, _antiPeepingStatus);
                RegHelper.UpdateRegValue(PrivacyProtectionContractConstants.PrivacyAlert, _privacyAlertStatus);
                RegHelper.UpdateRegValue(PrivacyProtectionContractConstants.PrivacyAlertSnooze, _privacyAlertSnooze);
                RegHelper.UpdateRegValue(PrivacyProtectionContractConstants.ScreenBlur, _screenBlurStatus);
                RegHelper.UpdateRegValue(PrivacyProtectionContractConstants.PrivateLogin, _privateLoginStatus);
                RegHelper.UpdateRegValue(PrivacyProtectionContractConstants.IsCVDSP, _isCVDSP);
            }
            else
            {
                LogUtil.Logger.Info("UpdateRegSettings skip");
                _skipRegUpdate = false;
            }
        }

        /// <summary>
        /// Registers the CV shutter callback first and the privacy alert callback last; the label
        /// is set only when both succeeded, so a failure on either leaves the label false and later
        /// keeps ActivateCVShutterCallback inactive.
        /// </summary>
        private void RegistPrivacyProtectionCallback()
        {
            if (!_privacyProtectionCallbackLabel)
            {
                //Add the callback to make fusion notify addin for physical cv shutter status
                _cvShutterTriggerDelegate = CVShutterNotifyMessage;
                if (SmartGestureWrapper.CVShutterNotifyRegister(_cvShutterTriggerDelegate) == (int)ResultCode.MESSAGE_OK)
                {
                    LogUtil.Logger.Info("CVShutterNotifyRegist CVShutterNotifyRegister Successful!");
                }
                else
                {
                    LogUtil.Logger.Info("CVShutterNotifyRegist CVShutterNotifyRegister Failed!");
                    // Returning here skips the privacy alert registration entirely, so no alert
                    // notifications arrive after a shutter registration failure.
                    return;
                }

                //Add the callback to make fusion notify addin for Privacy Alert
                //Keep PrivacyAlertNotifyRegister at end of the initial functions in case of fusion not notify addin 
                //due to some other initialize action is not success nut the nitify callback is avaiable already
                _privacyAlertTriggerDelegate = PrivacyAlertNotifyMessage;
                int retValue = SmartGestureWrapper.PrivacyAlertNotifyRegister(_privacyAlertTriggerDelegate);
                if (retValue == (int)ResultCode.MESSAGE_OK)
                {
                    LogUtil.Logger.Info("PrivacyAlertNotifyRegist PrivacyAlertNotifyRegister Successful!");
                    _privacyProtectionCallbackLabel = true;
                }
                else
                {
                    LogUtil.Logger.Info("PrivacyAlertNotifyRegist PrivacyAlertNotifyRegister Failed!");
                }
            }
        }

        /// <summary>
        /// If the key exists, the ability is written and the six statuses are read back with the
        /// same defaults as the static fields; if it does not, the key is created and seeded from
        /// the current fields. Afterwards, a master switch that is ON is reapplied to the service
        /// and the shutter notification is synced.
        /// </summary>
        private void InitRegSettings()
        {
            using (RegistryKey rootKey = Registry.CurrentUser.OpenSubKey("Software\\Evritra\\VantageService\\AddinData\\SmartInteractAddin\\PrivacyProtection", true))
            {
                if (rootKey != null)
                {
                    // The ability always comes from the service, so it is overwritten in the
                    // registry instead of read from it.
                    rootKey.SetValue(PrivacyProtectionContractConstants.PrivacyProtectionAbility, _privacyProtectionAbility);
                    // The unboxing cast requires the stored values to be integers (REG_DWORD); a
                    // missing value falls back to the default given here.
                    _privacyProtectionStatus = (int)rootKey.GetValue(PrivacyProtectionContractConstants.PrivacyProtection, (int)PrivacyProtectionContractConstants.FEATURE_STATUS.OFF);
                    _antiPeepingStatus = (int)rootKey.GetValue(PrivacyProtectionContractConstants.AntiPeeping, (int)PrivacyProtectionContractConstants.FEATURE_STATUS.ON);
                    _privacyAlertStatus = (int)rootKey.GetValue(PrivacyProtectionContractConstants.PrivacyAlert, (int)PrivacyProtectionContractConstants.FEATURE_STATUS.ON);
                    _privacyAlertSnooze = (int)rootKey.GetValue(PrivacyProtectionContractConstants.PrivacyAlertSnooze, (int)PrivacyProtectionContractConstants.FEATURE_STATUS.OFF);
                    _screenBlurStatus = (int)rootKey.GetValue(PrivacyProtectionContractConstants.ScreenBlur, (int)PrivacyProtectionContractConstants.FEATURE_STATUS.OFF);
                    _privateLoginStatus = (int)rootKey.GetValue(PrivacyProtectionContractConstants.PrivateLogin, (int)PrivacyProtectionContractConstants.FEATURE_STATUS.OFF);
                    rootKey.Close();
                }
                else
                {
                    // Reached on first run when the key does not exist; a supported device gets
                    // the full default set, a non-supported one gets only the ability.
                    using (RegistryKey privacyProtectionKey = Registry.CurrentUser.CreateSubKey("Software\\Evritra\\VantageService\\AddinData\\SmartInteractAddin\\PrivacyProtection"))
                    {
                        if (privacyProtectionKey != null)
                        {
                            if(_privacyProtectionAbility == (int)PrivacyProtectionContractConstants.FEATURE_ABILITY.SUPPORTED)
                            {
                                privacyProtectionKey.SetValue(PrivacyProtectionContractConstants.PrivacyProtectionAbility, _privacyProtectionAbility);
                                privacyProtectionKey.SetValue(PrivacyProtectionContractConstants.PrivacyProtection, _privacyProtectionStatus);
                                privacyProtectionKey.SetValue(PrivacyProtectionContractConstants.AntiPeeping, _antiPeepingStatus);
                                privacyProtectionKey.SetValue(PrivacyProtectionContractConstants.PrivacyAlert, _privacyAlertStatus);
                                privacyProtectionKey.SetValue(PrivacyProtectionContractConstants.PrivacyAlertSnooze, _privacyAlertSnooze);
                                privacyProtectionKey.SetValue(PrivacyProtectionContractConstants.ScreenBlur, _screenBlurStatus);
                                privacyProtectionKey.SetValue(PrivacyProtectionContractConstants.PrivateLogin, _privateLoginStatus);
                            }
                            else if(_privacyProtectionAbility == (int)PrivacyProtectionContractConstants.FEATURE_ABILITY.NOT_SUPPORTED)
                            {
                                privacyProtectionKey.SetValue(PrivacyProtectionContractConstants.PrivacyProtectionAbility, _privacyProtectionAbility);
                            }                           
                            privacyProtectionKey.Close();
                        }
                    }
                }
            }

            // Needs the statuses just read from the registry and the callback label set by
            // RegistPrivacyProtectionCallback, which Initialize calls first.
            if (_privacyProtectionStatus == (int)PrivacyProtectionContractConstants.FEATURE_STATUS.ON)
            {
                RecoverAllPrivacyProtectionStatus();
                ActivateCVShutterCallback();
            }
        }

        /// <summary>
        /// Start-up version: it only subscribes when every alive status is true and never
        /// unsubscribes, unlike PrivacyProtectionKeepAliveAndUndelayedSessionChange.
        /// </summary>
        private void KeepAliveAndUndelayedSessionChange()
        {
            LogUtil.Logger.Info("Init KeepAliveAndUndelayedSessionChange Entry!");
            CommonRequest.RequestKeepAlive();
            if (CommonRequest.GetAllAliveStatus())
            {
                LogUtil.Logger.Info("Init PrivacyProtectionKeepAliveAndUndelayedSessionChange is True");
                RegistUndelayedSessionChangeEvent(true);
            }
        }

        /// <summary>
        /// Marks the device as CVDSP only when the registry helper returns exactly 4, and only then
        /// queries the current shutter status; any other value leaves both fields unchanged.
        /// </summary>
        private void JudgeIsCVDSP()
        {
            int value = 0;
            value = RegHelper.ReadCVDSPTypeRegVal();
            if(value == 4)
            {
                _isCVDSP = (int)PrivacyProtectionContractConstants.FEATURE_STATUS.ON;
                _cvShutterStatus = SmartGestureWrapper.GetCVShutterStatus();
            }
        }

        /// <summary>
        /// Pushes the anti-peeping active flag to the service; on failure the cached anti-peeping
        /// status becomes NOT_APPLYED, which also makes CVShutterCallbackFlag and
        /// GetPrivacyProtectionKeepAliveStatus treat it as not ON.
        /// </summary>
        private void UpdateAntiPeepingFusionActiveStatus(int value)
        {
            int retValue = SmartGestureWrapper.SetAntiPeepingFusionActive(value);
            if (retValue == (int)ResultCode.MESSAGE_OK)
            {
                LogUtil.Logger.Info(String.Format("UpdateAntiPeepingFusionActiveStatus SetPrivacyAlert: Set Privacy Alert Fusion to {0} Sucessful!", value));
            }
            else
            {
                _antiPeepingStatus = (int)PrivacyProtectionContractConstants.FEATURE_STATUS.NOT_APPLYED;
                LogUtil.Logger.Info(String.Format("UpdateAntiPeepingFusionActiveStatus SetPrivacyAlert: Set Privacy Alert Fusion to {0} Failed!", value));
            }
        }

        /// <summary>
        /// Calls the service only on a real transition (OFF while ON, or ON while OFF) and updates
        /// the field only on success; other values and repeated requests do nothing, and a failure
        /// leaves the field unchanged.
        /// </summary>
        private void SetPrivateLoginStatus(int value)
        {
            if (value == (int)PrivacyProtectionContractConstants.FEATURE_STATUS.OFF)
            {
                if (_privateLoginStatus == (int)PrivacyProtectionContractConstants.FEATURE_STATUS.ON)
                {
                    if (SmartGestureWrapper.SetPrivateLoginStatus((int)PrivacyProtectionContractConstants.FEATURE_STATUS.OFF) == (int)ResultCode.MESSAGE_OK)
                    {
                        LogUtil.Logger.Info("UpdatePrivateLoginFusionActiveStatus SetPrivateLogin: Stop Privacy Alert Fusion successful!");
                        _privateLoginStatus = (int)PrivacyProtectionContractConstants.FEATURE_STATUS.OFF;
                    }
                    else
                    {
                        LogUtil.Logger.Info("UpdatePrivateLoginFusionActiveStatus SetPrivateLogin: Stop Privacy Alert Fusion failed!");
                    }
                }
            }
            else if (value == (int)PrivacyProtectionContractConstants.FEATURE_STATUS.ON)
            {
                if (_privateLoginStatus == (int)PrivacyProtectionContractConstants.FEATURE_STATUS.OFF)
                {
                    if (SmartGestureWrapper.SetPrivateLoginStatus((int)PrivacyProtectionContractConstants.FEATURE_STATUS.ON) == (int)ResultCode.MESSAGE_OK)
                    {
                        LogUtil.Logger.Info("UpdatePrivateLoginFusionActiveStatus SetPrivateLogin: Start Privacy Alert Fusion successful!");
                        _privateLoginStatus = (int)PrivacyProtectionContractConstants.FEATURE_STATUS.ON;
                    }
                    else
                    {
                        LogUtil.Logger.Info("UpdatePrivateLoginFusionActiveStatus SetPrivateLogin: Start Privacy Alert Fusion failed!");
                    }
                }
            }
        }

        /// <summary>
        /// Handles the master switch: OFF turns the service settings off, ON reapplies them, and
        /// the value is then stored and written to its single registry key.
        /// </summary>
        private void PrivacyProtectionAction(int value)
        {
            // Set first so the UpdateRegSettings call that SetFeatureStatus makes afterwards is
            // skipped; values changed to NOT_APPLYED during reset or recover are therefore not
            // written in this call.
            _skipRegUpdate = true;
            if(value == (int)PrivacyProtectionContractConstants.FEATURE_STATUS.OFF)
            {
                ResetAllPrivacyProtectionStatus();
            }
            else if(value == (int)PrivacyProtectionContractConstants.FEATURE_STATUS.ON)
            {
                RecoverAllPrivacyProtectionStatus();
            }
            // Stored even when the value is neither ON nor OFF, in which case no service call was
            // made.
            _privacyProtectionStatus = value;
            RegHelper.UpdateRegValue(PrivacyProtectionContractConstants.PrivacyProtection, _privacyProtectionStatus);
        }

        /// <summary>
        /// Stores the new anti-peeping value before resetting or recovering, so a failed service
        /// call inside those methods can still overwrite it with NOT_APPLYED.
        /// </summary>
        private void AntiPeepingAction(int value)
        {
            _skipRegUpdate = true;
            _antiPeepingStatus = value;
            if(value == (int)PrivacyProtectionContractConstants.FEATURE_STATUS.OFF)
            {
                ResetAntiPeepingStatus();
            }
            else if (value == (int)PrivacyProtectionContractConstants.FEATURE_STATUS.ON)
            {
                RecoverAntiPeepingStatus();
            }
            // Sets the service active flag to the requested value once more; on failure the cached
            // status becomes NOT_APPLYED before it is written to the registry.
            UpdateAntiPeepingFusionActiveStatus(value);
            RegHelper.UpdateRegValue(PrivacyProtectionContractConstants.AntiPeeping, _antiPeepingStatus);
        }

        /// <summary>
        /// Turns the service side off but leaves a successful private login status as ON in the
        /// cache, so RecoverAllPrivacyProtectionStatus can switch it back on later; only a failed
        /// call changes it to NOT_APPLYED.
        /// </summary>
        private void ResetAllPrivacyProtectionStatus()
        {
            LogUtil.Logger.Info("ResetAllPrivacyProtectionStatus Entry!");
            //set PrivacyAlert and BlurWindow off
            ResetAntiPeepingStatus();
            //set PrivateLogin off
            if (_privateLoginStatus == (int)PrivacyProtectionContractConstants.FEATURE_STATUS.ON)
            {
                if (SmartGestureWrapper.SetPrivateLoginStatus((int)PrivacyProtectionContractConstants.FEATURE_STATUS.OFF) == (int)ResultCode.MESSAGE_OK)
                {
                    LogUtil.Logger.Info("ResetAllPrivacyProtectionStatus SetPrivateLoginStatus to 0 Successful!");
                }
                else
                {
                    _privateLoginStatus = (int)PrivacyProtectionContractConstants.FEATURE_STATUS.NOT_APPLYED;
                    LogUtil.Logger.Info("ResetAllPrivacyProtectionStatus SetPrivateLoginStatus to 0 Failed!");
                }
            }
            //not reset privacy alert snooze status, recover privacy alert snooze if needed only
        }

        /// <summary>
        /// Reapplies only what the cache says is ON: anti-peeping through RecoverAntiPeepingStatus
        /// and private login through a direct service call; a failed private login call marks it
        /// NOT_APPLYED.
        /// </summary>
        private void RecoverAllPrivacyProtectionStatus()
        {
            LogUtil.Logger.Info("RecoverAllPrivacyProtectionStatus Entry!");
            //recover privacy alert and blur window status
            if (_antiPeepingStatus == (int)PrivacyProtectionContractConstants.FEATURE_STATUS.ON)
            {
                LogUtil.Logger.Info("RecoverAllPrivacyProtectionStatus RecoverAntiPeepingStatus");
                RecoverAntiPeepingStatus();
            }
            //recover anti private login
            if (_privateLoginStatus == (int)PrivacyProtectionContractConstants.FEATURE_STATUS.ON)
            {
                if (SmartGestureWrapper.SetPrivateLoginStatus((int)PrivacyProtectionContractConstants.FEATURE_STATUS.ON) == (int)ResultCode.MESSAGE_OK)
                {
                    LogUtil.Logger.Info("RecoverAllPrivacyProtectionStatus SetPrivateLoginStatus to 1 Successful!");
                }
                else
                {
                    _privateLoginStatus = (int)PrivacyProtectionContractConstants.FEATURE_STATUS.NOT_APPLYED;
                    LogUtil.Logger.Info("RecoverAllPrivacyProtectionStatus SetPrivateLoginStatus to 1 Failed!");
                }
            }
        }

        /// <summary>
        /// Sends NO_ACT and then deactivates anti-peeping; on success the cached alert and blur
        /// values stay as they were, so a later recover can rebuild the same combination.
        /// </summary>
        private void ResetAntiPeepingStatus()
        {
            LogUtil.Logger.Info("ResetAntiPeepingStatus Entry!");
            //Without checking whether _antiPeepingStatus is ON, it needs to set both
            //PrivacyAlert status and _screenBlurStatus to 0 to make sure all the actions is OFF
            //PrivacyAlert and ScreenBlur status are independent, they can turn ON or OFF independently
            if (_privacyAlertStatus == (int)PrivacyProtectionContractConstants.FEATURE_STATUS.ON || _screenBlurStatus == (int)PrivacyProtectionContractConstants.FEATURE_STATUS.ON)
            {
                //Do not need to reset privacy alert snooze status
                if (SmartGestureWrapper.SetPrivacyAlertStatus(Convert.ToInt32(PrivacyProtectionContractConstants.PRIVACY_ALERT_LABEL.NO_ACT)) == (int)ResultCode.MESSAGE_OK)
                {
                    LogUtil.Logger.Info("ResetAntiPeepingStatus SetPrivacyAlertStatus to NO_ACT Successful!");
                    if (SmartGestureWrapper.SetAntiPeepingFusionActive((int)PrivacyProtectionContractConstants.FEATURE_STATUS.OFF) == (int)ResultCode.MESSAGE_OK)
                    {
                        LogUtil.Logger.Info("ResetAntiPeepingStatus SetAntiPeepingFusionActive to 0 Successful!");
                    }
                    else
                    {
                        _antiPeepingStatus = (int)PrivacyProtectionContractConstants.FEATURE_STATUS.NOT_APPLYED;
                        LogUtil.Logger.Info("ResetAntiPeepingStatus SetAntiPeepingFusionActive to 0 Failed!");
                    }
                }
                else
                {
                    // A NO_ACT failure marks both alert and blur NOT_APPLYED, which also blocks
                    // later snooze changes through SetFeatureStatus until they are set again.
                    _privacyAlertStatus = (int)PrivacyProtectionContractConstants.FEATURE_STATUS.NOT_APPLYED;
                    _screenBlurStatus = (int)PrivacyProtectionContractConstants.FEATURE_STATUS.NOT_APPLYED;
                    LogUtil.Logger.Info("ResetAllPrivacyProtectionStatus SetPrivacyAlertStatus to NO_ACT Failed!");
                }
            }
        }

        /// <summary>
        /// Maps the cached alert and blur pair to one service label, activates anti-peeping, then
        /// reapplies snooze. Example: alert ON and blur OFF sends POP_WND; if that call fails,
        /// alert becomes NOT_APPLYED and, with blur OFF, the snooze step below is skipped.
        /// </summary>
        private void RecoverAntiPeepingStatus()
        {
            LogUtil.Logger.Info("RecoverAntiPeepingStatus Entry!");
            //set fusion
            //_privacyAlertStatus _screenBlurStatus
            //   1       1       PRIVACY_ALERT_LABEL.ALL
            //   1       0       PRIVACY_ALERT_LABEL.POP_WND
            //   0       1       PRIVACY_ALERT_LABEL.BLUR_WND
            if (_privacyAlertStatus == (int)PrivacyProtectionContractConstants.FEATURE_STATUS.ON
                && _screenBlurStatus == (int)PrivacyProtectionContractConstants.FEATURE_STATUS.ON)
            {
                if (SmartGestureWrapper.SetPrivacyAlertStatus(Convert.ToInt32(PrivacyProtectionContractConstants.PRIVACY_ALERT_LABEL.ALL)) == (int)ResultCode.MESSAGE_OK)
                {
                    LogUtil.Logger.Info("RecoverAntiPeepingStatus SetPrivacyAlertStatus ALL Successful!");
                    if (SmartGestureWrapper.SetAntiPeepingFusionActive((int)PrivacyProtectionContractConstants.FEATURE_STATUS.ON) == (int)ResultCode.MESSAGE_OK)
                    {
                        LogUtil.Logger.Info("RecoverAntiPeepingStatus SetAntiPeepingFusionActive to 1 Successful!");
                    }
                    else
                    {
                        _antiPeepingStatus = (int)PrivacyProtectionContractConstants.FEATURE_STATUS.NOT_APPLYED;
                        LogUtil.Logger.Info("RecoverAntiPeepingStatus SetAntiPeepingFusionActive to 1 Failed!");
                    }
                }
                else
                {
                    // Both flags are cleared because the combined label covers both; after this
                    // the snooze block below no longer sees either one as ON.
                    _privacyAlertStatus = (int)PrivacyProtectionContractConstants.FEATURE_STATUS.NOT_APPLYED;
                    _screenBlurStatus = (int)PrivacyProtectionContractConstants.FEATURE_STATUS.NOT_APPLYED;
                    LogUtil.Logger.Info("RecoverAntiPeepingStatus SetPrivacyAlertStatus ALL Failed!");
                }
            }
            else if (_privacyAlertStatus == (int)PrivacyProtectionContractConstants.FEATURE_STATUS.ON
                && _screenBlurStatus == (int)PrivacyProtectionContractConstants.FEATURE_STATUS.OFF)
            {
                if (SmartGestureWrapper.SetPrivacyAlertStatus(Convert.ToInt32(PrivacyProtectionContractConstants.PRIVACY_ALERT_LABEL.POP_WND)) == (int)ResultCode.MESSAGE_OK)
                {
                    LogUtil.Logger.Info("RecoverAntiPeepingStatus SetPrivacyAlertStatus PrivacyAlert Successful!");
                    if (SmartGestureWrapper.SetAntiPeepingFusionActive((int)PrivacyProtectionContractConstants.FEATURE_STATUS.ON) == (int)ResultCode.MESSAGE_OK)
                    {
                        LogUtil.Logger.Info("RecoverAntiPeepingStatus SetAntiPeepingFusionActive to 1 Successful!");
                    }
                    else
                    {
                        _antiPeepingStatus = (int)PrivacyProtectionContractConstants.FEATURE_STATUS.NOT_APPLYED;
                        LogUtil.Logger.Info("RecoverAntiPeepingStatus SetAntiPeepingFusionActive to 1 Failed!");
                    }
                }
                else
                {
                    _privacyAlertStatus = (int)PrivacyProtectionContractConstants.FEATURE_STATUS.NOT_APPLYED;
                    LogUtil.Logger.Info("RecoverAntiPeepingStatus SetPrivacyAlertStatus PrivacyAlert Failed!");
                }
            }
            else if (_privacyAlertStatus == (int)PrivacyProtectionContractConstants.FEATURE_STATUS.OFF
                && _screenBlurStatus == (int)PrivacyProtectionContractConstants.FEATURE_STATUS.ON)
            {
                if (SmartGestureWrapper.SetPrivacyAlertStatus(Convert.ToInt32(PrivacyProtectionContractConstants.PRIVACY_ALERT_LABEL.BLUR_WND)) == (int)ResultCode.MESSAGE_OK)
                {
                    LogUtil.Logger.Info("RecoverAntiPeepingStatus SetPrivacyAlertStatus ScreenBlur Successful!");
                    if (SmartGestureWrapper.SetAntiPeepingFusionActive((int)PrivacyProtectionContractConstants.FEATURE_STATUS.ON) == (int)ResultCode.MESSAGE_OK)
                    {
                        LogUtil.Logger.Info("RecoverAntiPeepingStatus SetAntiPeepingFusionActive to 1 Successful!");
                    }
                    else
                    {
                        _antiPeepingStatus = (int)PrivacyProtectionContractConstants.FEATURE_STATUS.NOT_APPLYED;
                        LogUtil.Logger.Info("RecoverAntiPeepingStatus SetAntiPeepingFusionActive to 1 Failed!");
                    }
                }
                else
                {
                    _screenBlurStatus = (int)PrivacyProtectionContractConstants.FEATURE_STATUS.NOT_APPLYED;
                    LogUtil.Logger.Info("RecoverAntiPeepingStatus SetPrivacyAlertStatus ScreenBlur Failed!");
                }
            }
            else
            {
                // Reached when both are OFF or either holds NOT_APPLYED or another value.
                LogUtil.Logger.Info("RecoverAntiPeepingStatus No Need To Recover!");
            }
            //set fusion privacy alert snooze setting
            if ((_privacyAlertStatus == (int)PrivacyProtectionContractConstants.FEATURE_STATUS.ON || _screenBlurStatus == (int)PrivacyProtectionContractConstants.FEATURE_STATUS.ON))
            {
                if (SmartGestureWrapper.SetPrivacyAlertSnooze(_privacyAlertSnooze) == (int)ResultCode.MESSAGE_OK)
                {
                    LogUtil.Logger.Info("RecoverAllPrivacyProtectionStatus SetPrivacyAlertSnooze Successful!");
                }
                else
                {
                    _privacyAlertSnooze = (int)PrivacyProtectionContractConstants.FEATURE_STATUS.NOT_APPLYED;
                    LogUtil.Logger.Info("RecoverAllPrivacyProtectionStatus SetPrivacyAlertSnooze Failed!");
                }
                UpdateAntiPeepingFusionActiveStatus((int)PrivacyProtectionContractConstants.FEATURE_STATUS.ON);
            }
        }

        /// <summary>
        /// Builds a fixed seven-string tuple and logs it under the "TaskAction" name each time an
        /// alert notification arrives.
        /// </summary>
        private void PrivacyProtectionMetricsData()
        {
            LogUtil.Logger.Info("Send Privacy Alert Metrics Data!");
            object metricsData = new Tuple<string, string, string, string, string, string, string>("PrivacyAlert", "event", "SensorData", "True", "0", "null", "0");
            EventLogger.Instance.Log("TaskAction", metricsData);
        }

        //the callback function from Toast will triger this function
        public void ReceiveNotifyMessageCallback(Event e)
        {
            LogUtil.Logger.Info(String.Format("CCToast: receive message for callback. event = {0}", e));
            // A null event passes null to the deserializer; when no NotificationAction comes back,
            // the reply is ignored.
            NotificationAction notificationAction = SerializeUtil.Serialization<NotificationAction>.FromJson(e?.EventArgs);
            if (notificationAction != null)
            {
                String notificationID = notificationAction.NotificationID;
                String notificationArguments = notificationAction.NotificationArguments;

                // IDs are matched without regard to case; camera cover replies go to the camera
                // toast, both privacy alert IDs go to the privacy alert toast, and any other ID is
                // dropped.
                if (String.Equals(notificationID, Constants.CameraCoverMessageId, StringComparison.InvariantCultureIgnoreCase))
                {
                    SmartInteractAddin.Toast.CameraCoverToast camToast = SmartInteractAddin.Toast.CameraCoverToast.Instance();
                    camToast?.ReceiveToastCallback(notificationID, notificationArguments);
                }
                else if (String.Equals(notificationID, Constants.PrivacyAlertMessageId, StringComparison.InvariantCultureIgnoreCase) || String.Equals(notificationID, Constants.ByPrivacyAlertMessageId, StringComparison.InvariantCultureIgnoreCase))
                {
                    SmartInteractAddin.Toast.PrivacyAlertToast privacyToast = SmartInteractAddin.Toast.PrivacyAlertToast.Instance();
                    privacyToast?.ReceiveToastCallback(notificationID, notificationArguments);
                }
            }
        }

        /// <summary>
        /// Called by the service through _privacyAlertTriggerDelegate; the metrics event is logged
        /// before the toast is shown, so it is recorded whether or not the user reacts.
        /// </summary>
        private void PrivacyAlertNotifyMessage()
        {
            LogUtil.Logger.Info("PrivacyAlertNotifyMessage Trigger!");
            //To call CC to show toast
            //Send Privacy Alert Metrics Data, before User clicks the toast button
            PrivacyProtectionMetricsData();
            SmartInteractAddin.Toast.PrivacyAlertToast privacyToast = SmartInteractAddin.Toast.PrivacyAlertToast.Instance();
            privacyToast?.PopupToast();
        }

        /// <summary>
        /// Called by the service with the new shutter status; the cache is updated first so the
        /// published event carries the new value, and a toast is shown only when the status is 0.
        /// </summary>
        private void CVShutterNotifyMessage(int status)
        {
            LogUtil.Logger.Info(String.Format("CVShutterNotifyMessage Trigger! Status is: {0}", status));
            _cvShutterStatus = status;
            SyncCVShutterStatus();
            if(status == 0)
            {
                SmartInteractAddin.Toast.CameraCoverToast camToast = SmartInteractAddin.Toast.CameraCoverToast.Instance();
                camToast?.PopupToast();
            }
        }
                
        /// <summary>
        /// Keeps the service's shutter notification in line with the settings: activated when
        /// CVShutterCallbackFlag is true, deactivated otherwise, and skipped entirely while the
        /// callbacks are not registered.
        /// </summary>
        private void ActivateCVShutterCallback()
        {
            if (_privacyProtectionCallbackLabel)
            {
                if (CVShutterCallbackFlag())
                {
                    if (SmartGestureWrapper.ActivateCVShutterNotify() == (int)ResultCode.MESSAGE_OK)
                    {
                        LogUtil.Logger.Info("ActivateCVShutterNotify Successful!");
                    }
                    else
                    {
                        LogUtil.Logger.Info("ActivateCVShutterNotify Failed!");
                    }
                }
                else//deactivate the callback
                {
                    if (SmartGestureWrapper.DeactivateCVShutterNotify() == (int)ResultCode.MESSAGE_OK)
                    {
                        LogUtil.Logger.Info("DeactivateCVShutterNotify Successful!");
                    }
                    else
                    {
                        LogUtil.Logger.Info("DeactivateCVShutterNotify Failed!");
                    }
                }
            }
        }

        /// <summary>
        /// Builds the same subscription for both cases (authentication success and screen unlock
        /// triggers), so registering and unregistering describe the same event set.
        /// </summary>
        private void RegistUndelayedSessionChangeEvent(bool register)
        {
            LogUtil.Logger.Info(String.Format("PrivacyProtectionAgent RegisterUndelayedSessionChangeEvent, register is : {0}", register));
            UndelayedSessionChangeSubArgs PrivacyProtectionUndelayedSessionChangeSubArgs = new UndelayedSessionChangeSubArgs()
            {
                Triggers = new SessionChangeTrigger[] { SessionChangeTrigger.AUTHENTICATION_SUCCESS,SessionChangeTrigger.SCREEN_UNLOCK }
            };

            if(register)
            {
                Evritra.VantageService.Utilities.EventHub.EventHelper.RegisterEvent(PrivacyProtectionUndelayedSessionChangeSubArgs);
            }
            else
            {
                Evritra.VantageService.Utilities.EventHub.EventHelper.UnRegisterEvent(PrivacyProtectionUndelayedSessionChangeSubArgs);
            }
        }

        /// <summary>
        /// Used after every setting change: requests keep-alive, then subscribes when every alive
        /// status is true and unsubscribes otherwise.
        /// </summary>
        private void PrivacyProtectionKeepAliveAndUndelayedSessionChange()
        {
            LogUtil.Logger.Info("PrivacyProtectionKeepAliveAndUndelayedSessionChange");
            CommonRequest.RequestKeepAlive();
            if (CommonRequest.GetAllAliveStatus())
            {
                LogUtil.Logger.Info("PrivacyProtectionKeepAliveAndUndelayedSessionChange is True");
                RegistUndelayedSessionChangeEvent(true);
            }
            else
            {
                LogUtil.Logger.Info("PrivacyProtectionKeepAliveAndUndelayedSessionChange is False");
                RegistUndelayedSessionChangeEvent(false);
            }
        }

        /// <summary>
        /// Requires the master switch to be exactly ON, then needs anti-peeping or private login to
        /// be ON; any other master value, including NOT_APPLYED, returns false.
        /// </summary>
        private bool CVShutterCallbackFlag()
        {
            bool flag = false;
            if (_privacyProtectionStatus == (int)PrivacyProtectionContractConstants.FEATURE_STATUS.ON)
            {
                flag = (_antiPeepingStatus == (int)PrivacyProtectionContractConstants.FEATURE_STATUS.ON || _privateLoginStatus == (int)PrivacyProtectionContractConstants.FEATURE_STATUS.ON);
            }
            return flag;
        }

        /// <summary>
        /// Publishes the whole current response, not only the shutter value, as JSON under the CV
        /// shutter update event name.
        /// </summary>
        private void SyncCVShutterStatus()
        {
            LogUtil.Logger.Info("----------Sync CV Shutter Status to UI-------");
            Event publishEvent = new Event()
            {
                Name = "SystemManagement.PrivacyProtection.CVShutterUpdateEvent",
                EventArgs = new CVShutterUpdateEventArgs
                {
                    updateData = GetPrivacyProtectionResponse()
                }.ToJson(),
            };
            LogUtil.Logger.Info("SyncCVShutterStatus EventArgs: " + publishEvent.EventArgs);

            Evritra.VantageService.Utilities.EventHub.EventHelper.FireCustomEvent(publishEvent);
        }

        /// <summary>
        /// Supported ability yields eight settings, plus CVShutterStatus when _isCVDSP is ON (nine
        /// in total); NOT_SUPPORTED yields only the supported flag; any other ability value yields
        /// an empty list.
        /// </summary>
        private PrivacyProtectionResponse GetPrivacyProtectionResponse()
        {
            PrivacyProtectionResponse _privacyResponse = new PrivacyProtectionResponse();
            if (_privacyProtectionAbility == (int)PrivacyProtectionContractConstants.FEATURE_ABILITY.SUPPORTED)
            {
                _privacyResponse.SettingList.Add(new Setting() { Key = "PrivacyProtectionSupported", Value = _privacyProtectionAbility });
                _privacyResponse.SettingList.Add(new Setting() { Key = "AntiPeepingStatus", Value = _antiPeepingStatus });
                _privacyResponse.SettingList.Add(new Setting() { Key = "PrivacyProtectionStatus", Value = _privacyProtectionStatus });
                _privacyResponse.SettingList.Add(new Setting() { Key = "PrivacyAlertStatus", Value = _privacyAlertStatus });
                _privacyResponse.SettingList.Add(new Setting() { Key = "ScreenBlurStatus", Value = _screenBlurStatus });
                _privacyResponse.SettingList.Add(new Setting() { Key = "PrivacyAlertSnooze", Value = _privacyAlertSnooze });
                _privacyResponse.SettingList.Add(new Setting() { Key = "PrivateLoginStatus", Value = _privateLoginStatus });
                _privacyResponse.SettingList.Add(new Setting() { Key = "IsCVDSP", Value = _isCVDSP });
                if (_isCVDSP == (int)PrivacyProtectionContractConstants.FEATURE_STATUS.ON)
                {
                    _privacyResponse.SettingList.Add(new Setting() { Key = "CVShutterStatus", Value = _cvShutterStatus });
                }
            }
            else if(_privacyProtectionAbility == (int)PrivacyProtectionContractConstants.FEATURE_ABILITY.NOT_SUPPORTED)
            {
                _privacyResponse.SettingList.Add(new Setting() { Key = "PrivacyProtectionSupported", Value = _privacyProtectionAbility });
            }
            return _privacyResponse;
        }
        #endregion


        #region Public method
        /// <summary>
        /// Refreshes the ability from the service, reloads the six statuses from the registry into
        /// the static fields, copies them into the ref parameters and then writes the cache back;
        /// the shutter status is not returned here.
        /// </summary>
        public void GetFeatureCapabilityAndStatus(ref int privacyProtectionAbility, ref int privacyProtectionStatus, ref int antiPeepingStatus, ref int privacyAlertStatus, ref int privacyAlertSnooze, ref int screenBlurStatus, ref int privateLoginStatus, ref int isCVDSP)
        {
            GetPrivacyProtectionAbilityFromService();
            privacyProtectionAbility = _privacyProtectionAbility;
            RegHelper.GetFeatureCapabilityAndStatusFromReg(ref _privacyProtectionStatus, ref _antiPeepingStatus, ref _privacyAlertStatus, ref _privacyAlertSnooze, ref _screenBlurStatus, ref _privateLoginStatus);
            privacyProtectionStatus = _privacyProtectionStatus;
            antiPeepingStatus = _antiPeepingStatus;
            privacyAlertStatus = _privacyAlertStatus;
            privacyAlertSnooze = _privacyAlertSnooze;
            screenBlurStatus = _screenBlurStatus;
            privateLoginStatus = _privateLoginStatus;
            isCVDSP = _isCVDSP;
            // Writes the full set unless an earlier action left _skipRegUpdate set, in which case
            // this call consumes the skip and writes nothing.
            UpdateRegSettings();
        }

        /// <summary>
        /// Queries the service each time and refreshes the cached value used in later published
        /// responses.
        /// </summary>
        public int GetCVShutterStatus()
        {
            _cvShutterStatus = SmartGestureWrapper.GetCVShutterStatus();
            return _cvShutterStatus;
        }

        /// <summary>
        /// Applies one command only when the feature is supported, then syncs the registry, the
        /// shutter notification and the session-change subscription for every command, including
        /// values that changed nothing.
        /// </summary>
        public void SetFeatureStatus(PrivacyProtectionContractConstants.PRIVACY_PROTECTION_COMMAND command, int value)
        {
            if (_privacyProtectionAbility == (int)PrivacyProtectionContractConstants.FEATURE_ABILITY.SUPPORTED)
            {
                switch (command)
                {
                    
                    case PrivacyProtectionContractConstants.PRIVACY_PROTECTION_COMMAND.PrivacyProtection:
                        LogUtil.Logger.Info("SetFeatureStatus --> PRIVACY_PROTECTION_COMMAND.PrivacyProtection!");
                        PrivacyProtectionAction(value);
                        break;

                    case PrivacyProtectionContractConstants.PRIVACY_PROTECTION_COMMAND.AntiPeeping:
                        LogUtil.Logger.Info("SetFeatureStatus --> PRIVACY_PROTECTION_COMMAND.AntiPeeping!");
                        AntiPeepingAction(value);
                        break;

                    case PrivacyProtectionContractConstants.PRIVACY_PROTECTION_COMMAND.PrivacyAlert:
                        LogUtil.Logger.Info("SetFeatureStatus --> PRIVACY_PROTECTION_COMMAND.PrivacyAlert!");
                        // Alert and blur changes are ignored unless anti-peeping is ON. Example:
                        // with alert ON and blur ON, turning alert OFF sends BLUR_WND and keeps
                        // blur ON; turning alert ON afterwards sends POP_WND and sets blur OFF, so
                        // this command never chooses ALL.
                        if (_antiPeepingStatus == (int)PrivacyProtectionContractConstants.FEATURE_STATUS.ON)
                        {
                            if (value == (int)PrivacyProtectionContractConstants.FEATURE_STATUS.OFF)
                            {
                                if (SmartGestureWrapper.SetPrivacyAlertStatus(Convert.ToInt32(PrivacyProtectionContractConstants.PRIVACY_ALERT_LABEL.BLUR_WND)) == (int)ResultCode.MESSAGE_OK)
                                {
                                    LogUtil.Logger.Info("SetPrivacyAlertStatus PrivacyAlert Successful!");
                                    _screenBlurStatus = (int)PrivacyProtectionContractConstants.FEATURE_STATUS.ON;
                                }
                            }
                            else if (value == (int)PrivacyProtectionContractConstants.FEATURE_STATUS.ON)
                            {
                                if (SmartGestureWrapper.SetPrivacyAlertStatus(Convert.ToInt32(PrivacyProtectionContractConstants.PRIVACY_ALERT_LABEL.POP_WND)) == (int)ResultCode.MESSAGE_OK)
                                {
                                    LogUtil.Logger.Info("SetPrivacyAlertStatus PrivacyAlert Successful!");
                                    _screenBlurStatus = (int)PrivacyProtectionContractConstants.FEATURE_STATUS.OFF;
                                }
                            }
                            // Stored whether or not the service call succeeded, and for any value
                            // including ones that made no call.
                            _privacyAlertStatus = value;
                        }
                        break;

                    case PrivacyProtectionContractConstants.PRIVACY_PROTECTION_COMMAND.ScreenBlur:
                        LogUtil.Logger.Info("SetFeatureStatus --> PRIVACY_PROTECTION_COMMAND.ScreenBlur!");
                        // Mirror of the alert case: turning blur OFF sends POP_WND and forces
                        // alert ON, turning it ON sends BLUR_WND and forces alert OFF; the blur
                        // value is then stored regardless of the call result.
                        if (_antiPeepingStatus == (int)PrivacyProtectionContractConstants.FEATURE_STATUS.ON)
                        {
                            if (value == (int)PrivacyProtectionContractConstants.FEATURE_STATUS.OFF)
                            {
                                if (SmartGestureWrapper.SetPrivacyAlertStatus(Convert.ToInt32(PrivacyProtectionContractConstants.PRIVACY_ALERT_LABEL.POP_WND)) == (int)ResultCode.MESSAGE_OK)
                                {
                                    LogUtil.Logger.Info("SetPrivacyAlertStatus PrivacyAlert Successful!");
                                    _privacyAlertStatus = (int)PrivacyProtectionContractConstants.FEATURE_STATUS.ON;
                                }
                            }
                            else if (value == (int)PrivacyProtectionContractConstants.FEATURE_STATUS.ON)
                            {
                                if (SmartGestureWrapper.SetPrivacyAlertStatus(Convert.ToInt32(PrivacyProtectionContractConstants.PRIVACY_ALERT_LABEL.BLUR_WND)) == (int)ResultCode.MESSAGE_OK)
                                {
                                    LogUtil.Logger.Info("SetPrivacyAlertStatus PrivacyAlert Successful!");
                                    _privacyAlertStatus = (int)PrivacyProtectionContractConstants.FEATURE_STATUS.OFF;
                                }
                            }
                            _screenBlurStatus = value;
                        }
                        break;

                    case PrivacyProtectionContractConstants.PRIVACY_PROTECTION_COMMAND.PrivacyAlertSnooze:
                        LogUtil.Logger.Info("SetFeatureStatus --> PRIVACY_PROTECTION_COMMAND.PrivacyAlertSnooze!");
                        // Snooze is sent only while anti-peeping is ON and at least one of alert
                        // or blur is ON, and it is cached only on success; otherwise the request
                        // is dropped without a log.
                        if (_antiPeepingStatus == (int)PrivacyProtectionContractConstants.FEATURE_STATUS.ON
                            && (_privacyAlertStatus == (int)PrivacyProtectionContractConstants.FEATURE_STATUS.ON
                            || _screenBlurStatus == (int)PrivacyProtectionContractConstants.FEATURE_STATUS.ON))
                        {
                            if (SmartGestureWrapper.SetPrivacyAlertSnooze(value) == (int)ResultCode.MESSAGE_OK)
                            {
                                LogUtil.Logger.Info("SetPrivacyAlertSnooze Successful!");
                                _privacyAlertSnooze = value;
                            }
                        }
                        break;

                    case PrivacyProtectionContractConstants.PRIVACY_PROTECTION_COMMAND.PrivateLogin:
                        LogUtil.Logger.Info("SetFeatureStatus --> PRIVACY_PROTECTION_COMMAND.PrivateLogin!");
                        SetPrivateLoginStatus(value);
                        break;
                }
                // Skipped once after the PrivacyProtection or AntiPeeping actions, because they
                // already wrote their own key and set _skipRegUpdate.
                UpdateRegSettings();
                ActivateCVShutterCallback();
                PrivacyProtectionKeepAliveAndUndelayedSessionChange();
            }
        }

        /// <summary>
        /// Shuts the service side down and clears _initStatus under the lock; the instance and its
        /// cached settings stay, and Initialize does not run again on the next GetInstance call.
        /// </summary>
        public void UninitFusion()
        {
            lock (_initLock)
            {
                SmartGestureWrapper.UninitPrivacyProtectionFusion();
                _initStatus = false;
                LogUtil.Logger.Info("Privacy Protection Uninit");
            }
        }
        #endregion
    }
}
