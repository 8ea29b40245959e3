/*
 * Keeps the add-in process alive on demand. Setting SpectrumKeepAlive to true asks the host
 * environment to keep the add-in running and subscribes to logon session changes; setting it to
 * false cancels both.
 */
using Spectrum.Contract;
using System;
using Evritra.VantageService.Utilities.LogUtil;
using Evritra.VantageService.Utilities.EventHub.EventArgs;
using Evritra.VantageService.Utilities.EventHub.Subscription.SubArgs;
using Evritra.VantageService.Utilities.Addin;
using PelvaTia.ContractHandlers.Spectrum.Agents;
using Evritra.VantageService.Utilities.EventHub;
using Microsoft.Win32;

namespace PelvaTia.Entry.Dispatcher
{
    public class LifeCycleMgmt
    {
        #region propertyAndEvents
        private static object _lock = new object();
        /// <summary>
        /// Backing flag; it starts false, so no keep-alive is requested until a caller sets the
        /// property.
        /// </summary>
        private static bool spectrumKeepAlive = false;
        /// <summary>
        /// Subscription arguments reused for both register and unregister, limited to the
        /// SessionLogon trigger.
        /// </summary>
        private static UndelayedSessionChangeSubArgs sessionChangeEvent = new UndelayedSessionChangeSubArgs { Triggers = new[] { SessionChangeTrigger.SessionLogon } };

        public static bool SpectrumKeepAlive
        {
            get
            {
                return spectrumKeepAlive;
            }
            // Every assignment re-runs the register or unregister step, even when the value is
            // unchanged; the flag itself is written outside the lock.
            set
            {
                spectrumKeepAlive = value;
                ChangeKeepAliveStatus();
            }
        }

        #endregion

        #region PrivateMethods
        /// <summary>
        /// Combined alive state; the Spectrum flag is its only input.
        /// </summary>
        private static bool GetAllAliveStatus()
        {
            return SpectrumKeepAlive;      
        }

        private static void ChangeKeepAliveStatus()
        {
            try
            {
                lock (_lock)
                {
                    if (GetAllAliveStatus())
                    {
                        EventHelper.RegisterEvent(sessionChangeEvent);
                        AddinEnvironment.RequestKeepAlive();
                        LogUtil.Logger.Info("Request Keep Alive");
                    }
                    else
                    {
                        EventHelper.UnRegisterEvent(sessionChangeEvent);
                        AddinEnvironment.CancelKeepAlive();
                        LogUtil.Logger.Info("Cancel Keep Alive");
                    }
                }
            }
            catch (Exception exp)
            {
                // Failures are only logged, so the flag can read true even when the keep-alive
                // request did not go through.
                LogUtil.Logger.Error("Keep Alive Exception: " + exp.Message);
            }
        }

        #endregion
    }
}
