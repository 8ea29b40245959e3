/*
 * Exposes display timing-controller settings (overdrive level, gamut, shadow boost, BeyondVision,
 * display mode) as static handlers. Each handler takes a string payload and returns a Response
 * built from the TconAgent return code, where 0 means success. The static constructor initializes
 * the agent once, caches its capability bitmask for GetAbility, and registers RecoveryFromRegistry
 * with EventMerge. Every setter, and Reset, follows the hardware call with SaveToRegistry, which
 * reads the current values back from the agent and writes them as strings under an HKLM key.
 * RecoveryFromRegistry parses those strings and reapplies them, except on machines that report
 * Yoga monitor support.
 */
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Contract;
using SmartPanelAddin.Entry.Dispatcher;
using SmartPanelAddin.PayloadTypes;
using Microsoft.Win32;

using System;

namespace SmartPanelAddin.ContractHandlers
{
    public enum PowerMode
    {
        ACmode = 0,
        DCmode = 1
    }

    public class TconResponder
    {
        /// <summary>
        /// Capability bitmask filled by TconAgent.Init in the static constructor; GetAbility tests
        /// it against the TconAbility flags.
        /// </summary>
        private static UInt64 _ability;
        /// <summary>
        /// Return code of TconAgent.Init, reported as the ErrorCode of every GetAbility response; 0
        /// means initialization succeeded.
        /// </summary>
        private static UInt64 _initRet;

        /// <summary>
        /// Relative to HKEY_LOCAL_MACHINE; SaveToRegistry creates it, RecoveryFromRegistry reads it
        /// and Uninstall deletes it.
        /// </summary>
        const string regPath = "SOFTWARE\\Evritra\\VantageService\\AddinData\\SmartPanelAddin";

        /**
        * Constructor of Contract
        */
        static TconResponder()
        {
            LogUtil.Logger.Info("TconResponder Init, Start Receovery From Registry");
            bool isSupport = ACMAgent.GetWhiteListStatus();
            // RecoveryFromRegistry is handed to EventMerge as a callback;
            // RecoveryEsportStatusOnSessionLogon later adds events to this same instance.
            EventMerge.GetInstance().RegisteryCallback(RecoveryFromRegistry);
            // Init fills _ability through the ref argument and receives the whitelist status read
            // above; its return code is kept so GetAbility can report it on every later call.
            _initRet = TconAgent.Init(ref _ability, isSupport);
            
            var isSupportYogaMonitor = TconColorResponder.GetIfSupportYogaMonitor();
            LogUtil.Logger.Info($"The PC Which Support Yoga Monitor? {(isSupportYogaMonitor == true ? "Yes" : "No")}");

            // Settings are restored only after Init because they are applied through the agent;
            // RecoveryFromRegistry repeats the Yoga monitor check itself, so calls arriving
            // through EventMerge are filtered the same way.
            if (isSupportYogaMonitor == false)
            {
                RecoveryFromRegistry();
            }

            LogUtil.Logger.Info("Tcon---Constructed!");
        }

        ~TconResponder()
        {
            TconAgent.Uninit();
            LogUtil.Logger.Info("Tcon---Destructed!");
        }

        /**
        * Get Ability for 'Init' Contract
        */
        public static Response GetAbility(string payload, Action<Response> reportProgress)
        {
            LogUtil.Logger.Info("Tcon---GetAbility:" + _ability);
            var initPayload = new Tcon_Init();

            // Each feature flag is true when its bit is set in _ability; for example _ability = 33
            // (DynamicOD 1 + DisplayMode 32) gives DynamicOD and DisplayMode true and the rest
            // false.
            UInt64 ret = _ability & (UInt64)TconAbility.DynamicOD;
            initPayload.DynamicOD = ret > 0 ? true : false;

            ret = _ability & (UInt64)TconAbility.DisplayMode;
            initPayload.DisplayMode = ret > 0 ? true : false;

            ret = _ability & (UInt64)TconAbility.ShadowBoost;
            initPayload.ShadowBoost = ret > 0 ? true : false;

            ret = _ability & (UInt64)TconAbility.BeyondVision;
            initPayload.BeyondVision = ret > 0 ? true : false;

            // GamutSwitch stays null unless bit 8 is set; then bits 256, 512 and 1024 add "P3",
            // "SRGB" and "Adobe", so _ability = 8 + 256 + 1024 = 1288 yields ["P3", "Adobe"].
            ret = _ability & (UInt64)TconAbility.GamutSwitch;
            initPayload.GamutSwitch = null;
            if (ret > 0)
            {
                initPayload.GamutSwitch = new System.Collections.Generic.List<string>();

                if ((_ability & (UInt64)TconAbility.Gamut_P3) != 0)
                {
                    initPayload.GamutSwitch.Add("P3");
                }

                if ((_ability & (UInt64)TconAbility.Gamut_SRGB) != 0)
                {
                    initPayload.GamutSwitch.Add("SRGB");
                }

                if ((_ability & (UInt64)TconAbility.Gamut_Adobe) != 0)
                {
                    initPayload.GamutSwitch.Add("Adobe");
                }

                // With the switch bit set but no gamut bit, the empty list becomes null, so the
                // unsupported and empty cases look the same to callers.
                if (initPayload.GamutSwitch.Count < 1)
                {
                    initPayload.GamutSwitch = null;
                }
            }
            
            // The error code reflects initialization, not this call; the description is "Succeed"
            // only when _initRet is 0.
            return new Response
            {
                ErrorCode = (int)_initRet,
                ErrorDesc = _initRet == 0 ? "Succeed" : "Failed",
                Payload = initPayload.ToJson(),
                Type = ResponseType.Final
            };
        }

        /**
        * UnInit Tcon
        */
        public static Response Uninit(string payload, Action<Response> reportProgress)
        {
            // TconAgent.Uninit returns a bool here, mapped to error code 0 for true and 1 for
            // false.
            var ret = TconAgent.Uninit();
            return new Response
            {
                ErrorCode = ret ? 0 : 1,
                ErrorDesc = (ret ? "Succeed" : "Failed"),
                Type = ResponseType.Final
            };
        }

        /**
          * Contract implementation for 'GetDynamicOD'
          */
        public static Response GetDynamicOD(string payload, Action<Response> reportProgress)
        {
            UInt64 ret = 0;
            UInt64 level = 0;
            // The agent writes the level through the ref argument; the payload carries whatever
            // level holds afterwards, 0 if left unchanged, even when ret is nonzero.
            ret = TconAgent.GetDynamicOD(ref level);

            Response result = new Response();
            result.ErrorCode = Convert.ToInt32((ret));
            result.ErrorDesc = (ret == 0 ? "Succeed" : "Failed");
            result.Payload = level.ToString();
            result.Type = ResponseType.Final;

            LogUtil.Logger.Info($"Tcon---GetDynamicOD:" + result.Payload);
            return result;
        }


        /**
          * Contract implementation for 'SetDynamicOD'
          */
        public static Response SetDynamicOD(string payload, Action<Response> reportProgress)
        {
            LogUtil.Logger.Info($"Tcon---SetDynamicOD:" + payload);
            // A payload that is not an integer makes int.Parse throw before the agent is called,
            // so neither the setting nor the registry changes.
            UInt64 ret = TconAgent.SetDynamicOD((UInt64)int.Parse(payload));
            // The registry is updated whether or not the set succeeded; SaveToRegistry reads
            // values back from the agent instead of saving the payload, so it stores what the
            // hardware reports.
            SaveToRegistry();

            return new Response
            {
                ErrorCode = Convert.ToInt32((ret)),
                ErrorDesc = (ret == 0 ? "Succeed" : "Failed"),
                Type = ResponseType.Final
            };
        }

        /**
        * Contract implementation for 'GetGamutType'
        */
        public static Response GetGamutType(string payload, Action<Response> reportProgress)
        {
            UInt64 ret = 0;
            UInt64 gamut = 0;
            // Same ref pattern as GetDynamicOD; the gamut value is returned as its decimal string.
            ret = TconAgent.GetGamutType(ref gamut);

            Response result = new Response();
            result.ErrorCode = Convert.ToInt32((ret));
            result.ErrorDesc = (ret == 0 ? "Succeed" : "Failed");
            result.Payload = gamut.ToString();
            result.Type = ResponseType.Final;

            LogUtil.Logger.Info("Tcon---GetGamutType:" + result.Payload);
            return result;
        }


        /**
          * Contract implementation for 'SetGamutType'
          */
        public static Response SetGamutType(string payload, Action<Response> reportProgress)
        {
            LogUtil.Logger.Info($"[Command] TconResponder--SetGamutType:" + payload);

            // The payload is a numeric gamut code; the names "P3", "SRGB" or "Adobe" from
            // GetAbility would make int.Parse throw.
            int value = int.Parse(payload);
            LogUtil.Logger.Info("TconAgent.SetGamutType: " + ((UInt64)value).ToString());
            UInt64 ret = TconAgent.SetGamutType((UInt64)value);
            SaveToRegistry();
            return new Response
            {
                ErrorCode = Convert.ToInt32((ret)),
                ErrorDesc = (ret == 0 ? "Succeed" : "Failed"),
                Type = ResponseType.Final
            };
        }


        /**
        * Contract implementation for 'GetBeyondVision'
        */
        public static Response GetBeyondVision(string payload, Action<Response> reportProgress)
        {
            UInt64 ret = 0;
            bool bEnable = false;
            // The flag comes back through the ref bool and is sent as "true" or "false", the forms
            // bool.Parse accepts in SetBeyondVision.
            ret = TconAgent.GetBeyondVision(ref bEnable);

            Response result = new Response();
            result.ErrorCode = Convert.ToInt32((ret));
            result.ErrorDesc = (ret == 0 ? "Succeed" : "Failed");
            result.Payload = bEnable ? "true" : "false";
            result.Type = ResponseType.Final;

            LogUtil.Logger.Info("Tcon---GetBeyondVision:" + result.Payload);
            return result;
        }


        /**
         * Contract implementation for 'SetBeyondVision'
         */
        public static Response SetBeyondVision(string payload, Action<Response> reportProgress)
        {
            LogUtil.Logger.Info($"Tcon---SetBeyondVision:" + payload);
            // bool.Parse accepts "true" or "false" in any letter case with surrounding whitespace;
            // "1" or "0" throw here.
            UInt64 ret = TconAgent.SetBeyondVision(bool.Parse(payload));
            SaveToRegistry();

            return new Response
            {
                ErrorCode = Convert.ToInt32((ret)),
                ErrorDesc = (ret == 0 ? "Succeed" : "Failed"),
                Type = ResponseType.Final
            };
        }


        /**
        * Contract implementation for 'GetShadowBoost'
        */
        public static Response GetShadowBoost(string payload, Action<Response> reportProgress)
        {
            UInt64 ret = 0;
            UInt64 level = 0;
            ret = TconAgent.GetShadowBoost(ref level);

            Response result = new Response();
            result.ErrorCode = Convert.ToInt32((ret));
            result.ErrorDesc = (ret == 0 ? "Succeed" : "Failed");
            result.Payload = level.ToString();
            result.Type = ResponseType.Final;

            LogUtil.Logger.Info($"Tcon---GetShadowBoost:" + result.Payload);
            return result;
        }


        /**
        * Contract implementation for 'SetShadowBoost'
        */
        public static Response SetShadowBoost(string payload, Action<Response> reportProgress)
        {
            LogUtil.Logger.Info($"Tcon---SetShadowBoost:" + payload);
            UInt64 ret = TconAgent.SetShadowBoost((UInt64)int.Parse(payload));
            SaveToRegistry();

            return new Response
            {
                ErrorCode = Convert.ToInt32((ret)),
                ErrorDesc = (ret == 0 ? "Succeed" : "Failed"),
                Type = ResponseType.Final
            };
        }

        /**
        * Contract implementation for 'GetDisplayMode'
        */
        public static Response GetDisplayMode(string payload, Action<Response> reportProgress)
        {
            UInt64 ret = 0;
            UInt64 mode = 0;
            ret = TconAgent.GetDisplayMode(ref mode);

            Response result = new Response();
            result.ErrorCode = Convert.ToInt32((ret));
            result.ErrorDesc = (ret == 0 ? "Succeed" : "Failed");
            result.Payload = mode.ToString();
            result.Type = ResponseType.Final;

            LogUtil.Logger.Info($"Tcon---GetDisplayMode:" + result.Payload);
            LogUtil.Logger.Info($"Tcon---GetDisplayMode ErrorCode:" + result.ErrorCode);
            return result;
        }


        /**
          * Contract implementation for 'SetDisplayMode'
          */
        public static Response SetDisplayMode(string payload, Action<Response> reportProgress)
        {
            LogUtil.Logger.Info($"Tcon---SetDisplayMode:" + payload);
            // Display mode is numeric like the other level setters; SaveToRegistry then records it
            // under TconSettings_DisplayMode.
            UInt64 ret = TconAgent.SetDisplayMode((UInt64)int.Parse(payload));
            SaveToRegistry();

            return new Response
            {
                ErrorCode = Convert.ToInt32((ret)),
                ErrorDesc = (ret == 0 ? "Succeed" : "Failed"),
                Type = ResponseType.Final
            };
        }

        /**
        * Contract implementation for 'Reset'
        */
        public static Response Reset(string payload, Action<Response> reportProgress)
        {
            // Return codes are combined, and the reset values are saved to the registry so the
            // next restore applies them.
            LogUtil.Logger.Info($"Tcon---Reset called!");

            // Every setter runs even if an earlier one fails; OR-ing keeps ret nonzero if any call
            // returned nonzero, e.g. 0 | 2 | 0 gives 2, so the reported code is a bit union rather
            // than one call's code.
            UInt64 ret = TconAgent.SetDynamicOD(0);
            LogUtil.Logger.Info("TconAgent.SetGamutType 0");
            ret |= TconAgent.SetGamutType(0);
            ret |= TconAgent.SetShadowBoost(0);
            ret |= TconAgent.SetBeyondVision(false);
            ret |= TconAgent.SetDisplayMode(0);
            SaveToRegistry();

            return new Response
            {
                ErrorCode = Convert.ToInt32((ret)),
                ErrorDesc = (ret == 0 ? "Succeed" : "Failed"),
                Type = ResponseType.Final
            };
        }

        /**
        * Uninstall of contract
        */
        public static void Uninstall()
        {
            
            LogUtil.Logger.Info($"Tcon---Uninstall called!");
            // Reset runs first because it ends with SaveToRegistry, which creates the key;
            // deleting afterwards leaves no key behind. Reset reads neither argument, so null is
            // accepted.
            Reset(null, null);

            // The false argument means a missing key raises no exception.
            Registry.LocalMachine.DeleteSubKey(TconResponder.regPath, false);
        }

        /// <summary>
        /// Adds an event to the EventMerge instance with which the static constructor registered
        /// RecoveryFromRegistry.
        /// </summary>
        public static void RecoveryEsportStatusOnSessionLogon()
        {
            EventMerge.GetInstance().AddEvent();
        }

        private static void RecoveryFromRegistry()
        {
            LogUtil.Logger.Info($"Tcon Responder, start recovery from reg");

            // Yoga monitor machines never have settings reapplied here, whether this runs from the
            // static constructor or through EventMerge.
            var isSupportYogaMonitor = TconColorResponder.GetIfSupportYogaMonitor();
            if (isSupportYogaMonitor == true)
            {
                LogUtil.Logger.Info("Yoga monitor machine, need not recovery");
                return;
            }

            try
            {
                // OpenSubKey without a writable flag opens read-only; the key is absent until the
                // first SaveToRegistry, and then nothing is restored.
                using (var hkey = Registry.LocalMachine.OpenSubKey(TconResponder.regPath))
                {
                if (hkey == null)
                {
                    return;
                }
                // Values are applied in the order display mode, overdrive, gamut, shadow boost,
                // BeyondVision; each missing value is skipped on its own.
                var storedValue = hkey.GetValue("TconSettings_DisplayMode");
                if (storedValue != null)
                {
                    // Values were written as decimal strings, so ToString then UInt64.Parse
                    // recovers them; a malformed value throws into the catch below and the
                    // remaining values are not applied.
                    TconAgent.SetDisplayMode(UInt64.Parse(storedValue.ToString()));
                }

                storedValue = hkey.GetValue("TconSettings_DynamicOD");
                if (storedValue != null)
                {
                    TconAgent.SetDynamicOD(UInt64.Parse(storedValue.ToString()));
                }

                storedValue = hkey.GetValue("TconSettings_GamutType");
                if (storedValue != null)
                {
                    var value = storedValue.ToString();
                    LogUtil.Logger.Info($"TconAgent.SetGamutType: {UInt64.Parse(value).ToString()}");
                    TconAgent.SetGamutType(UInt64.Parse(value));
                }

                storedValue = hkey.GetValue("TconSettings_ShadowBoost");
                if (storedValue != null)
                {
                    TconAgent.SetShadowBoost(UInt64.Parse(storedValue.ToString()));
                }

                storedValue = hkey.GetValue("TconSettings_BeyondVision");
                if (storedValue != null)
                {
                    // Only the exact string "1", as written by SaveToRegistry, enables
                    // BeyondVision; any other stored text disables it.
                    TconAgent.SetBeyondVision(storedValue.ToString() == "1");
                }

                hkey.Close();
                }

            }
            catch (Exception e)
            {
                // Failures are written to the console and swallowed, so callers, including the
                // static constructor, never see them.
                Console.WriteLine(e.ToString());
            }
        }

        private static void SaveToRegistry()
        {
            try
            {

                // CreateSubKey opens the key for writing, creating it if missing.
                RegistryKey hkey = Registry.LocalMachine.CreateSubKey(TconResponder.regPath, true);

                // One variable is reused for every read; a value is written only when its get
                // succeeds.
                UInt64 level = 0;
                bool bEnable = false;
                String value = string.Empty;
                if (TconAgent.GetDisplayMode(ref level) == 0)
                {
                    value = level.ToString();
                    hkey.SetValue("TconSettings_DisplayMode", value);
                }

                if (TconAgent.GetDynamicOD(ref level) == 0)
                {
                    value = level.ToString();
                    hkey.SetValue("TconSettings_DynamicOD", value);
                }

                if (TconAgent.GetGamutType(ref level) == 0)
                {
                    value = level.ToString();
                    hkey.SetValue("TconSettings_GamutType", value);
                }

                if (TconAgent.GetShadowBoost(ref level) == 0)
                {
                    value = level.ToString();
                    hkey.SetValue("TconSettings_ShadowBoost", value);
                }

                // Unlike the others, BeyondVision is written even if the get fails; bEnable then
                // keeps false unless the agent set it, and "0" is stored.
                TconAgent.GetBeyondVision(ref bEnable);
                value = bEnable == true ? "1" : "0";
                hkey.SetValue("TconSettings_BeyondVision", value);

                hkey.Close();

            }
            catch (Exception e)
            {
                // Errors are only printed, so the setters still return the agent's result even
                // when saving failed.
                Console.WriteLine(e.ToString());
            }
        }
    }
}
