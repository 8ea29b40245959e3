/*
 * Serves power and ITS mode requests and reports ITS mode changes. Request handlers deserialize a
 * JSON payload into a PowerSettingsRequest where needed, call the shared IPower backend, and wrap
 * the result as JSON in a success Response, handing any exception to
 * RequestDispatcher.HandleException. GetItsMode also starts one of two background monitors, picked
 * by the versions it reads. Each monitor opens a registry key and waits on a named event signaled
 * by a change notification. It compares a stored reading with the new one and, on a change, fires
 * ITSStatusChangeEvent and GeekITSStatusChangeEvent with fresh readings from PowerAgent.
 */
using IdeaNotebookAddin.Entry;
using IdeaNotebookAddin.ToastUtils;
using Evritra.Modern.Contracts.Keyboard;
using Evritra.Modern.Contracts.Power;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.SerializeUtil;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using Evritra.VantageService.Utilities.EventHub.EventArgs;
using IdeaPowerAgent;

namespace IdeaNotebookAddin.ContractHandlers
{
    public static class PowerHandler
    {
        /// <summary>
        /// This is the shared backend for every handler here, created once when the class is first
        /// used; SetMockPower swaps it for all later calls.
        /// </summary>
        private static IPower power = IdeaNotebookAgent.GetInstance();
        /*
         * Unit Test, use mock var to call power API
         */
        public static void SetMockPower( IPower power) {
            // Replaces the static instance process-wide, so a test that sets it affects every
            // other caller until it is set again.
            PowerHandler.power = power;
        }

        /// <summary>
        /// No handler in this class uses progressCallback. On success each returns ErrorSuccess
        /// with the backend result serialized to JSON; any exception becomes the response from
        /// RequestDispatcher.HandleException.
        /// </summary>
        public static Response GetCapability(string payload,
            Action<Response> progressCallback = null)
        {
            try
            {
                var result = power.GetCapability();
                return new Response
                {
                    ErrorCode = (int)ErrorCodeType.ErrorSuccess,
                    ErrorDesc = ErrorCodeType.ErrorSuccess.ToString(),
                    Payload = result.ToJson(),
                    Type = ResponseType.ACTION
                };
            }
            catch (Exception ex)
            {
                return RequestDispatcher.HandleException(ex);
            }
        }

        public static Response GetAllPowerSettings(string payload,
            Action<Response> progressCallback = null)
        {
            try
            {
                var result = power.GetAllPowerSettings();
                return new Response
                {
                    ErrorCode = (int)ErrorCodeType.ErrorSuccess,
                    ErrorDesc = ErrorCodeType.ErrorSuccess.ToString(),
                    Payload = result.ToJson(),
                    Type = ResponseType.ACTION
                };
            }
            catch (Exception ex)
            {
                return RequestDispatcher.HandleException(ex);
            }
        }

        /// <summary>
        /// Besides returning the current mode, this call starts a background monitor chosen by the
        /// versions in the result. The monitors guard themselves, so calling this repeatedly does
        /// not start duplicates.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public static Response GetItsMode(string payload,
            Action<Response> progressCallback = null)
        {
            var response = new Response();
            try
            {

                PowerSettingsRequest powerSettingsRequest = null;
                try
                {
                    // A payload that fails to deserialize is swallowed here, so GetITSMode
                    // receives null instead of the call failing.
                    powerSettingsRequest = Serialization<PowerSettingsRequest>.FromJson(payload);
                }
                catch
                { }
                var result = power.GetITSMode(powerSettingsRequest);
                response.Type = ResponseType.ACTION;
                response.Payload = result.ToJson();
                response.ErrorCode = (int)ErrorCodeType.ErrorSuccess;
                response.ErrorDesc = ErrorCodeType.ErrorSuccess.ToString();
                // A dispatcher version of 3 or higher starts the dispatcher monitor; otherwise a
                // non-null ItsVersion starts the ITS monitor. For example, "3" picks the
                // dispatcher, "2" with an ItsVersion picks ITS, and an empty version with a null
                // ItsVersion starts nothing. A non-numeric version makes int.Parse throw, so the
                // caller gets the exception response instead.
                if (!string.IsNullOrEmpty(result.DispatcherVersion) && int.Parse(result.DispatcherVersion) >= 3)
                {
                    //monitor dispatcher
                    MonitorDispatcher();
                }
                else if (result.ItsVersion != null)
                {
                    //monitor ITS
                    MonitorITS();
                }
            }
            catch (Exception ex)
            {
                return RequestDispatcher.HandleException(ex);
            }
            // The response fields are filled before the monitor is started, so the returned value
            // does not depend on it.
            return response;
        }

        public static Response SetItsMode(string payload,
            Action<Response> progressCallback = null)
        {
            try
            {
                // Unlike in GetItsMode, a payload that fails to deserialize here reaches the outer
                // catch and produces the exception response.
                var powerSettingsRequest = Serialization<PowerSettingsRequest>.FromJson(payload);
                var result = power.SetITSMode(powerSettingsRequest);
                return new Response
                {
                    ErrorCode = (int)ErrorCodeType.ErrorSuccess,
                    ErrorDesc = ErrorCodeType.ErrorSuccess.ToString(),
                    Payload = result.ToJson(),
                    Type = ResponseType.ACTION
                };
            }
            catch (Exception ex)
            {
                return RequestDispatcher.HandleException(ex);
            }
        }

        public static Response SetItsAutoTransition(string payload,
            Action<Response> progressCallback = null)
        {
            try
            {
                var powerSettingsRequest = Serialization<PowerSettingsRequest>.FromJson(payload);
                var result = power.SetITSAutoTransition(powerSettingsRequest);
                return new Response
                {
                    ErrorCode = (int)ErrorCodeType.ErrorSuccess,
                    ErrorDesc = ErrorCodeType.ErrorSuccess.ToString(),
                    Payload = result.ToJson(),
                    Type = ResponseType.ACTION
                };
            }
            catch (Exception ex)
            {
                return RequestDispatcher.HandleException(ex);
            }
        }

        #region MonitorITS

        /// <summary>
        /// The lock and flag together let only one ITS monitor task exist at a time. The flag is
        /// cleared only when the registry key cannot be opened, which lets a later call try again.
        /// </summary>
        private static object gLockITSMonitor = new object();
        private static bool isITSMonitorRunning = false;
        public static void MonitorITS()
        {
            lock (gLockITSMonitor)
            {
                if (!isITSMonitorRunning)
                {
                    isITSMonitorRunning = true;
                }
                else
                {
                    return;
                }
            }
            // The monitor runs on a thread-pool task so the caller returns immediately; the task
            // blocks in WaitOne for the rest of its life.
            Task.Run(() =>
            {
                // A fresh GUID names the auto-reset event, so this run gets its own named event
                // rather than one shared by name.
                var guidITS = Guid.NewGuid();
                using EventWaitHandle waitHandleITS = new EventWaitHandle(false, EventResetMode.AutoReset, guidITS.ToString());
                IntPtr hKey = IntPtr.Zero;
                try
                {
                    hKey = ITSRegistryHelper.RegOpenItsKey();
                    if (hKey == IntPtr.Zero)
                    {
                        isITSMonitorRunning = false;
                        return;
                    }
                    // Registration happens before the baseline read, so a change landing between
                    // the two still signals the handle; the wakeup then finds equal values and
                    // fires nothing.
                    ITSRegistryHelper.RegNotifyChangeKeyValue(hKey, waitHandleITS);
                    int? beforeValue = ITSRegistryHelper.RegQueryItsCurrentSettingValueEx(hKey);
                    int? afterValue = null;
                    // WaitOne without a timeout returns true each time the handle is signaled, so
                    // the loop only leaves through an exception, after which finally closes the
                    // key.
                    while (waitHandleITS.WaitOne())
                    {
                        afterValue = ITSRegistryHelper.RegQueryItsCurrentSettingValueEx(hKey);
                        // This is a nullable comparison: a null reading differs from any number,
                        // while two nulls count as equal.
                        if (afterValue != beforeValue)
                        {
                            PowerAgent powerAgent = PowerAgent.GetInstance();
                            PowerSettingsResponse res = powerAgent.GetITSMode(new PowerSettingsRequest
                            {
                                UISupportGeekMode = false
                            });
                            // One non-geek reading is sent as the payload of both the ITS and the
                            // geek ITS change events.
                            string payload = res.ToJson();
                            EventUtils.FireCustomEvent(EventUtils.CustomEventType.ITSStatusChangeEvent, payload);
                            EventUtils.FireCustomEvent(EventUtils.CustomEventType.GeekITSStatusChangeEvent, payload);
                            beforeValue = afterValue;
                        }
                        // Registration is repeated after each wakeup, before the next WaitOne, so
                        // the next change signals the handle again.
                        if (hKey != IntPtr.Zero)
                        {
                            ITSRegistryHelper.RegNotifyChangeKeyValue(hKey, waitHandleITS);
                        }
                    }
                }
                finally
                {
                    if (hKey != IntPtr.Zero)
                    {
                        ITSRegistryHelper.RegCloseKey(hKey);
                        // RegistryKeyMmc is a static field of ITSRegistryHelper that the
                        // dispatcher monitor also closes and clears, so whichever monitor ends
                        // first resets it.
                        if (ITSRegistryHelper.RegistryKeyMmc != null)
                        {
                            ITSRegistryHelper.RegistryKeyMmc.Close();
                            ITSRegistryHelper.RegistryKeyMmc = null;
                        }
                    }
                }
            });
        }
        #endregion

        #region MonitorDispatcher

        /// <summary>
        /// This is the same single-run guard as the ITS monitor, with its own lock and flag, so
        /// both monitors can run side by side.
        /// </summary>
        private static object gLockDispatcherMonitor = new object();
        private static bool isDispatcherMonitorRunning = false;
        public static void MonitorDispatcher()
        {
            lock (gLockDispatcherMonitor)
            {
                if (!isDispatcherMonitorRunning)
                {
                    isDispatcherMonitorRunning = true;
                }
                else
                {
                    return;
                }
            }
            // The task first asks for the geek-mode response to learn whether the Hardware bit is
            // set in SupportedMmcMode, treating null as None. That choice fixes which loop below
            // runs for the task's lifetime.
            Task.Run(() =>
            {
                /* Check hardware or not */
                bool isHardWare = ((PowerAgent.GetInstance().GetITSMode(new PowerSettingsRequest { UISupportGeekMode = true }).SupportedMmcMode
                    ?? SupportedMmcModeType.None) & SupportedMmcModeType.Hardware) == SupportedMmcModeType.Hardware;
                var guidDispatcher = Guid.NewGuid();
                using EventWaitHandle waitHandleDispatcher = new EventWaitHandle(false, EventResetMode.AutoReset,
                guidDispatcher.ToString());
                IntPtr hKey = IntPtr.Zero;
                try
                {
                    hKey = ITSRegistryHelper.RegOpenDispatcherKey();
                    if (hKey == IntPtr.Zero)
                    {
                        // Clearing the flag when the key cannot be opened lets a later GetItsMode
                        // call start this monitor again.
                        isDispatcherMonitorRunning = false;
                        return;
                    }
                    int? currentValue = null;
                    int? afterValue = null;
                    bool? beforeGodMode = null;
                    bool? afterGodMode = null;
                    ITSRegistryHelper.RegNotifyChangeKeyValue(hKey, waitHandleDispatcher);
                    // The hardware case tracks two readings: the slider value and bit 0x400 of the
                    // vantage setting, held as the god mode flag.
                    if (isHardWare) {
                        currentValue = ITSRegistryHelper.RegQueryDispatcherCurrentSettingVValueEx(hKey);
                        int? hexGodMode = ITSRegistryHelper.RegQueryDispatcherVantageSetting(hKey);
                        if (hexGodMode != null)
                            beforeGodMode = (hexGodMode & 0x400) == 0x400;
                        while (waitHandleDispatcher.WaitOne())
                        {
                            afterValue = ITSRegistryHelper.RegQueryDispatcherCurrentSettingVValueEx(hKey);
                            hexGodMode = ITSRegistryHelper.RegQueryDispatcherVantageSetting(hKey);
                            // When the vantage setting reads null, afterGodMode keeps its last
                            // value, so a failed read is not taken as a change.
                            if (hexGodMode != null)
                                afterGodMode = (hexGodMode & 0x400) == 0x400;
                            // Either change fires the geek event once; the non-geek event below
                            // follows only if the slider value itself changed.
                            if ((afterValue != currentValue) || (afterGodMode != beforeGodMode))
                            {
                                //God mode and Vantage mode changed at the same time
                                PowerSettingsResponse powerSettingsResponse = PowerAgent.GetInstance().GetITSMode(new PowerSettingsRequest
                                {
                                    UISupportGeekMode = true
                                });
                                EventUtils.FireCustomEvent(EventUtils.CustomEventType.GeekITSStatusChangeEvent, powerSettingsResponse.ToJson());
                                // The non-geek mode is polled until it agrees with the geek
                                // reading, up to five times, so the event carries the mode after a
                                // delayed update.
                                if (afterValue != currentValue)
                                {
                                    //User Change Slider Value
                                    for (int i = 0; i < 5; i++)
                                    {
                                        PowerSettingsResponse res = PowerAgent.GetInstance().GetITSMode(new PowerSettingsRequest
                                        {
                                            UISupportGeekMode = false
                                        });
                                        // A matching mode is reported at once; a mismatch waits
                                        // and retries, except for the one pair below.
                                        if (res.ItsMode != powerSettingsResponse.ItsMode)
                                        {
                                            // Geek UnityStamina with non-geek QuickCooling is
                                            // accepted as final and reported without further
                                            // retries.
                                            if (powerSettingsResponse.ItsMode == ItsModeType.UnityStamina && res.ItsMode == ItsModeType.QuickCooling)
                                            {
                                                //Change Slider same as BIOS: quickCooling, and God mode show unityStamina, but Vantage mode show quickCooling
                                                EventUtils.FireCustomEvent(EventUtils.CustomEventType.ITSStatusChangeEvent, res.ToJson());
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            EventUtils.FireCustomEvent(EventUtils.CustomEventType.ITSStatusChangeEvent, res.ToJson());
                                            break;
                                        }
                                        //BIOS may set delay
                                        if (i < 4)
                                        {
                                            // Sleeps follow attempts 0 to 3 only, so at most four
                                            // 50 ms waits, 200 ms in total, pass before the fifth
                                            // attempt. That attempt fires a fresh reading whatever
                                            // it shows.
                                            Thread.Sleep(50);
                                        }
                                        else
                                        {
                                            //Retries exhausted, report the current value anyway
                                            EventUtils.FireCustomEvent(EventUtils.CustomEventType.ITSStatusChangeEvent, PowerAgent.GetInstance().GetITSMode(new PowerSettingsRequest
                                            {
                                                UISupportGeekMode = false
                                            }).ToJson());
                                        }
                                    }
                                }

                                // Both baselines move forward only after the events are sent, so
                                // the next wakeup compares against what was last reported.
                                currentValue = afterValue;
                                beforeGodMode = afterGodMode;
                            }
                            if (hKey != IntPtr.Zero)
                            {
                                ITSRegistryHelper.RegNotifyChangeKeyValue(hKey, waitHandleDispatcher);
                            }
                        }
                    }
                    else
                    {
                        // The non-hardware case reads the value through
                        // RegQueryDispatcherCurrentSettingValueEx. Like the ITS monitor, it fires
                        // both events with one non-geek payload.
                        currentValue = ITSRegistryHelper.RegQueryDispatcherCurrentSettingValueEx(hKey);
                        while (waitHandleDispatcher.WaitOne())
                        {
                            afterValue = ITSRegistryHelper.RegQueryDispatcherCurrentSettingValueEx(hKey);
                            if (afterValue != currentValue)
                            {
                                string payload = PowerAgent.GetInstance().GetITSMode(new PowerSettingsRequest
                                {
                                    UISupportGeekMode = false
                                }).ToJson();
                                EventUtils.FireCustomEvent(EventUtils.CustomEventType.ITSStatusChangeEvent, payload);
                                EventUtils.FireCustomEvent(EventUtils.CustomEventType.GeekITSStatusChangeEvent, payload);
                                currentValue = afterValue;
                            }
                            if (hKey != IntPtr.Zero)
                            {
                                ITSRegistryHelper.RegNotifyChangeKeyValue(hKey, waitHandleDispatcher);
                            }
                        }
                    }
                }
                finally
                {
                    if (hKey != IntPtr.Zero)
                    {
                        ITSRegistryHelper.RegCloseKey(hKey);
                        if (ITSRegistryHelper.RegistryKeyMmc != null)
                        {
                            ITSRegistryHelper.RegistryKeyMmc.Close();
                            ITSRegistryHelper.RegistryKeyMmc = null;
                        }
                        // This monitor also closes and clears RegistryKeyPowerSlider, which the
                        // ITS monitor leaves alone.
                        if (ITSRegistryHelper.RegistryKeyPowerSlider != null)
                        {
                            ITSRegistryHelper.RegistryKeyPowerSlider.Close();
                            ITSRegistryHelper.RegistryKeyPowerSlider = null;
                        }
                    }
                }
            });
        }
        #endregion
    }
}
