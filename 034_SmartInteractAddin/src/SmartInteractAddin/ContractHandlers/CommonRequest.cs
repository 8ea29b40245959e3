/*
 * Decides whether the host should keep this add-in alive. It checks the keep-alive flags of
 * gesture, the night-light schedule, privacy protection and zero touch, then asks the host to keep
 * alive if any flag is set and cancels if none are. The check and the host call happen together
 * under one lock.
 */
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Addin;
using SmartInteractAddin.ContractHandlers.EyeCareMode.Utils;
using SmartInteractAddin.ContractHandlers.SmartGesture;
using SmartInteractAddin.ContractHandlers.PrivacyProtection;
using SmartInteractAddin.ContractHandlers.ZeroTouch;
using System;

namespace SmartInteractAddin.ContractHandlers
{
    public class CommonRequest
    {
        /// <summary>
        /// Serializes RequestKeepAlive, so two callers cannot each read the flags and then send
        /// request and cancel in swapped order.
        /// </summary>
        private static object _lock = new object();
        /// <summary>
        /// Request keep alive if necessary
        /// </summary>
        public static void RequestKeepAlive()
        {
            try
            {
                lock(_lock) {
                    if (GetAllAliveStatus())
                    {
                        AddinEnvironment.RequestKeepAlive();
                        LogUtil.Logger.Info("Request Keep Alive");
                    }
                    else
                    {
                        AddinEnvironment.CancelKeepAlive();
                        LogUtil.Logger.Info("Cancel Keep Alive");
                    }
                }
            }
            catch (Exception e) 
            {
                LogUtil.Logger.Error("request keep alive: " + e.Message);
            }
        }
        /// <summary>
        /// Ors the four flags. For example, if only ZeroTouch's flag is true the result is true. If
        /// all four are false the result is false, and RequestKeepAlive cancels.
        /// </summary>
        public static bool GetAllAliveStatus()
        {
            bool isAlive = false;
            if (SmartGestureAgent.GetAliveStatus() || NightLight.GetScheduleState() || PrivacyProtectionAgent.GetPrivacyProtectionKeepAliveStatus())
            {
                isAlive = true;
            }

            if (ZeroTouchAgent.GetZeroTouchKeepAliveStatus())
            {
                isAlive = true;
            }
            return isAlive;
        }
    }
}
