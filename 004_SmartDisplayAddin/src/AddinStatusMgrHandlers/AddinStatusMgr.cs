/*
 * Keeps the display addin's keep-alive request in step with which display features are switched
 * on. A singleton decides once, from a device tag and the enclosure type, whether it manages
 * keep-alive at all. On gaming or desktop machines, Init requests keep-alive once and later
 * feature changes are ignored. On other machines, StatusChangeEffectOnAddin records each feature
 * that is turned on in a shared map, requests keep-alive when the first one arrives and cancels it
 * when the map empties, with AddinStatus tracking which of the two was done last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evritra.VantageService.Utilities.Addin;
using Evritra.VantageService.Utilities.LogUtil;
using Evritra.VantageService.Utilities.DeviceInformation;
using DeviceInformation = Evritra.VantageService.Utilities.DeviceInformation;

/// <summary>
/// FeatureCodeToString turns these values into map keys, so a new member needs its own branch there
/// or it only logs an error.
/// </summary>
public enum FeatureCode
{
    Wireless = 0,
    SuperResolution,
    OverClock,
    WirelessSwitch,
}

public enum AddinRequest
{
    ON = 0,
    OFF,
}

public enum AddinStatus
{
    Alive = 0,
    NotAlive,
}

namespace SmartDisplayAddin.AddinStatusMgrHandlers
{
    public class AddinStatusMgr
    {
        public static AddinStatusMgr _instance = null;

        //跟踪自维护的feature code,由此判断Addin是否需要设置为alive 或者cancel
        public static Dictionary<string, AddinRequest>  AliveFeatureStatusMap = new Dictionary<string, AddinRequest>();
        

        /// <summary>
        /// Starts as NotAlive and is set only by StatusChangeEffectOnAddin, right after it requests
        /// or cancels keep-alive; the request Init makes on gaming or desktop machines leaves it
        /// unchanged.
        /// </summary>
        public static AddinStatus AddinStatus = AddinStatus.NotAlive;

        private static readonly object _lock = new object();
        
        /// <summary>
        /// True only when the device has no System.Profile.Gaming tag and its enclosure type is not
        /// desktop; it is set once in the constructor, and Init and StatusChangeEffectOnAddin take
        /// opposite paths on it.
        /// </summary>
        private static bool _isNotGamingOrDeskTop = false;

        public static AddinStatusMgr Instance
        {
            get
            {                
                // The null check is repeated inside the lock so that only one instance is built.
                if (_instance == null)
                {
                    lock (_lock)
                    {
                        if (_instance == null)
                        {
                            _instance = new AddinStatusMgr();
                        }
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Gaming is tested first, so a gaming tag wins whatever the enclosure; the enclosure
        /// type's text is lower-cased before comparing, so "Desktop" and "DESKTOP" both match.
        /// </summary>
        private AddinStatusMgr()
        {
            if (DeviceInformation.Device.Tag.DeviceTags.ContainsKey("System.Profile.Gaming"))//gaming机型已有addin在跟踪，所以这里不需要addin进行管理
            {
                _isNotGamingOrDeskTop = false;
                LogUtil.Logger.Info("Current is Gaming Machine, Not include in AddinKeepAlive management");
            }
            else if (DeviceInformation.Device.Smbios.EvritraEnclosureType.ToString().ToLower() == "desktop")//gaming机型一定不属于台式机,有这个的都有,无需判断gaming
            {
                _isNotGamingOrDeskTop = false;
                LogUtil.Logger.Info("Current is desktop, Not include in AddinKeepAlive management");
            }
            else
            {
                _isNotGamingOrDeskTop = true;
                LogUtil.Logger.Info("Current enclosureType is not Gaming, and is not desktop, so Manage AddinKeepAlive");
            }
        }

        /// <summary>
        /// Only gaming or desktop machines act here, with a single keep-alive request; on other
        /// machines nothing happens until the first feature turns on.
        /// </summary>
        public void Init()
        {
            if (_isNotGamingOrDeskTop == false)
            {
                LogUtil.Logger.Info("Request Addin Alive for Lighting in gaming and desktop");
                //Init的时候进行一次预防ALive设置
                RequestDisplayAddinAlive();
            }
        }

        /// <summary>
        /// request = 0 : On  request = 1 : Off
        /// </summary>
        public void StatusChangeEffectOnAddin(FeatureCode feature, AddinRequest request)
        {
            // Worked sequence on a managed machine: Wireless ON while NotAlive stores Wireless,
            // requests keep-alive and sets Alive; OverClock ON stores OverClock without a new
            // request; Wireless OFF leaves one entry, so keep-alive stays; OverClock OFF empties
            // the map, cancels keep-alive and sets NotAlive.
            LogUtil.Logger.Info(string.Format("StatusChangeEffectOnAddin! Feature: {0}, AddinRequest: {1},  CurrentStatus: {2}",
                                                                                                                            FeatureCodeToString(feature),
                                                                                                                            request,
                                                                                                                            AddinStatus));

            //如果是非gaming或者是台式机，那么管理addin的alive状态
            if (_isNotGamingOrDeskTop == true)
            {
                // This is false only for AddinRequest values cast from integers other than 0 and
                // 1, which go to the error log below.
                if (request == AddinRequest.ON || request == AddinRequest.OFF)
                {
                    if (request == AddinRequest.ON)
                    {
                        //Addin处于alive状态
                        if (AddinStatus == AddinStatus.Alive)
                        {                           
                            // The map is still updated while Alive, so that a later OFF for
                            // another feature doesn't cancel keep-alive while this one is on.
                            AliveFeatureStatusMap[FeatureCodeToString(feature)] = request;
                            LogUtil.Logger.Info("Current is alive, need not requestalive again");
                        }

                        //Addin处于NotAlive状态
                        if (AddinStatus == AddinStatus.NotAlive)
                        {
                            // Writing an existing key again leaves one entry, so repeated ON for
                            // one feature counts once when OFF requests later empty the map.
                            AliveFeatureStatusMap[FeatureCodeToString(feature)] = request;                            
                            RequestDisplayAddinAlive();
                            AddinStatus = AddinStatus.Alive;
                        }
                    }

                    if (request == AddinRequest.OFF)
                    {
                        //Addin处于NotAlive状态
                        if (AddinStatus == AddinStatus.NotAlive)
                        {
                            LogUtil.Logger.Info("Current is not alive, but also set off, Do not do anything");
                        }
                        //Addin处于Alive状态
                        if (AddinStatus == AddinStatus.Alive)
                        {
                            // Removing an absent feature changes nothing; keep-alive is cancelled
                            // only when no feature remains in the map.
                            if (AliveFeatureStatusMap.ContainsKey(FeatureCodeToString(feature)))
                            {
                                AliveFeatureStatusMap.Remove(FeatureCodeToString(feature));
                            }

                            int featuretotal = AliveFeatureStatusMap.Count();
                            if (featuretotal == 0)//无需保持常驻
                            {
                                CancelDisplayAddinAlive();
                                AddinStatus = AddinStatus.NotAlive;
                            }
                        }
                    }

                    OutputCurrentFeatureAliveStatus();
                }
                else
                {
                    LogUtil.Logger.Error("request error!");
                }
            }
            else
            {
                LogUtil.Logger.Info("is Gaming or desktop, return");
            }

            return;
        }

        /// <summary>
        /// Both keep-alive helpers call Setup with the addin's name right before the keep-alive
        /// call and only log, so callers keep AddinStatus in step themselves.
        /// </summary>
        private void RequestDisplayAddinAlive()
        {
            AddinEnvironment.Setup("SmartDisplayAddin");
            AddinEnvironment.RequestKeepAlive();
            LogUtil.Logger.Info("Has Request Alive");
        }

        private void CancelDisplayAddinAlive()
        {
            AddinEnvironment.Setup("SmartDisplayAddin");
            AddinEnvironment.CancelKeepAlive();
            LogUtil.Logger.Info("Has Cancle Alive");
        }

        /// <summary>
        /// Each defined code maps to its own name, which becomes the key in AliveFeatureStatusMap;
        /// an undefined value logs an error and returns string.Empty.
        /// </summary>
        private string FeatureCodeToString(FeatureCode featureCode)
        {
            if (featureCode == FeatureCode.Wireless)
            {
                return "Wireless";
            }
            else if (featureCode == FeatureCode.SuperResolution)
            {
                return "SuperResolution";
            }
            else if (featureCode == FeatureCode.OverClock)
            {
                return "OverClock";
            }
            else if(featureCode == FeatureCode.WirelessSwitch)
            {
                return "WirelessSwitch";
            }
            else
            {
                LogUtil.Logger.Error("Undefined feature!");
                return string.Empty;
            }
        }

        /// <summary>
        /// Every logged value is ON, since StatusChangeEffectOnAddin stores only ON requests and
        /// removes entries on OFF.
        /// </summary>
        public void OutputCurrentFeatureAliveStatus()
        {
            foreach (var item in AliveFeatureStatusMap)
            {
                LogUtil.Logger.Info(string.Format("===> {0}: {1}", item.Key, item.Value));
            }
        }
    }
}
