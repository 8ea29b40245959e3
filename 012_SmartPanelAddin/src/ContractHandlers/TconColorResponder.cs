/*
 * Serves the color-scene contract by translating between the scene numbers exposed to callers and
 * TCON gamut types, with ACMAgent handling the auto-color scene. The static constructor runs
 * before any handler and initializes TconAgent once, caching the capability bits and the init
 * status. On machines not matched by GetIfSupportYogaMonitor, it also replays the saved gamut from
 * the registry and records the starting ACM state. SetColorManagerState either turns ACM on, or
 * turns it off and sets a gamut, saving the read-back gamut under regPath. GetColorManagerState
 * reports auto color when ACM is on and supported, and otherwise the scene for the current gamut.
 * Uninstall resets the gamut, restores the recorded ACM state and deletes the key.
 */
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.DeviceInformation;
using Evritra.VantageService.Utilities.DeviceInformation.Smbios;
using Evritra.VantageService.Utilities.LogUtil;
using Microsoft.Win32;
using System;

namespace SmartPanelAddin.ContractHandlers
{ 

    public class TconColorResponder
    {
        /// <summary>
        /// Scene numbers used in payloads; AutoColor is the largest value SetColorManagerState
        /// accepts.
        /// </summary>
        private enum COLOR_SCENERY
        {
            None = 0,
            WebBrowsing = 1,
            PhotoBrowsing = 2,
            GamingVideo = 3,
            FactoryReset = 4,
            AutoColor = 5,
        };

        private const string regPath = @"SOFTWARE\Evritra\VantageService\AddinData\SmartPanelAddin";
        /// <summary>
        /// Indexed by gamut type: 0 gives FactoryReset, 1 GamingVideo, 2 WebBrowsing and 3
        /// PhotoBrowsing. Callers take the type modulo 4, so type 5 reads as GamingVideo.
        /// </summary>
        private static readonly int[] _tcon2Color = { (int)COLOR_SCENERY.FactoryReset, (int)COLOR_SCENERY.GamingVideo, (int)COLOR_SCENERY.WebBrowsing, (int)COLOR_SCENERY.PhotoBrowsing };
        /// <summary>
        /// Indexed by scene number and used modulo 5: WebBrowsing gives gamut 2, PhotoBrowsing 3
        /// and GamingVideo 1; None and FactoryReset give 0, and AutoColor wraps to index 0. In a
        /// round trip, scene 2 maps to gamut 3, which _tcon2Color maps back to 2, while None comes
        /// back as FactoryReset.
        /// </summary>
        private static readonly int[] _color2Tcon = { 0,                            2,                               3,                               1,                               0};
        /// <summary>
        /// Capability bitmask written by TconAgent.Init and decoded in GetAbility.
        /// </summary>
        static ulong _ability = 0;
        /// <summary>
        /// Status from TconAgent.Init, where 0 means success; GetAbility reports it.
        /// </summary>
        static ulong _initRet = 0;

        static TconColorResponder()
        {
            LogUtil.Logger.Info("TconColor---Constructed!");

            bool isPanelMachine = ACMAgent.GetWhiteListStatus();
            _initRet = TconAgent.Init(ref _ability, isPanelMachine);
            LogUtil.Logger.Info("TconColorResponder---_ability: %d," + _ability.ToString());
            LogUtil.Logger.Info("TconColorResponder---isPanelMachine: %d," + ACMAgent.GetWhiteListStatus().ToString());

            bool ifsupport = GetIfSupportYogaMonitor();
            LogUtil.Logger.Info(@"The PC Which Support Yoga Monitor? " + (ifsupport == true ? @"Yes" : @"No"));


            try
            {
                // Registry recovery and the ACM snapshot are skipped on machines matched by
                // GetIfSupportYogaMonitor.
                if(ifsupport == false)
                {
                    LogUtil.Logger.Info(@"TconColorResponder Init, Start Receovery From Registry");
                    RecoveryFromRegistry();
                    using (RegistryKey key = Registry.LocalMachine.CreateSubKey(regPath, true))
                    {
                    // The ACM state is recorded only when no value exists yet, so later starts
                    // keep the first one for Uninstall to restore.
                    if (key.GetValue(@"ACMInitialState") == null)
                    {
                        key.SetValue(@"ACMInitialState", ACMAgent.GetACMStatus());
                    }
                    }
                }               
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
        }

        ~TconColorResponder()
        {
            TconAgent.Uninit();
            LogUtil.Logger.Info(@"TconColor---Destructed!");
        }

        /// <summary>
        /// ErrorCode carries the raw init status. Bit 3 of the ability mask enables color support,
        /// and bits 8, 9 and 10 enable the gaming, web and photo scenes. A mask of 0x308 therefore
        /// yields ability 1, Gamingvideo 1, Webbrowsing 1 and Photobrowsing 0. AutoColor is
        /// reported only when bit 3 is set and ACMAgent also reports support, and Factoryreset is
        /// always 0.
        /// </summary>
        public static Response GetAbility(string payload, Action<Response> progressCallback)
        {
            LogUtil.Logger.Info("TconGetAbility---GetAbility !");
            Response response = new Response() { ErrorCode = (int)_initRet };


            response.ErrorDesc = (_initRet == 0) ? "Succeed" : "Failed";

            PayloadTypes.TconColor_GetAbility abilityInfo = new PayloadTypes.TconColor_GetAbility();

            int colorAbility = (((_ability & (1 << 3)) != 0) ? 1 : 0);
            abilityInfo.F2003 = abilityInfo.ability = colorAbility;
            abilityInfo.Gamingvideo = (uint)(((_ability & (1 << 8)) != 0) ? 1 : 0);
            abilityInfo.Webbrowsing = (uint)(((_ability & (1 << 9)) != 0) ? 1 : 0);
            abilityInfo.Photobrowsing = (uint)(((_ability & (1 << 10)) != 0) ? 1 : 0);

            if (colorAbility == 0)
            {
                abilityInfo.AutoColor = 0;
            }
            else
            {
                abilityInfo.AutoColor = (uint)((ACMAgent.GetAbility() == true) ? 1 : 0);
            }

            abilityInfo.Factoryreset = 0; //Turn off factoryreset support            
            LogUtil.Logger.Info(@"TconColorGetAbility-colorAbility %d:" + colorAbility.ToString());

            response.Payload = abilityInfo.ToJson();
            LogUtil.Logger.Info(response.Payload);

            return response;
        }

        /// <summary>
        /// The payload is "true" only when ACMAgent returns exactly 1; ErrorCode is 0 in every
        /// case.
        /// </summary>
        public static Response GetIs24H2OrLater(string payload, Action<Response> reportProgress)
        {
            ulong ret = ACMAgent.GetIs24H2OrLater();
            Response response = new Response();
            response.ErrorCode = 0;
            response.ErrorDesc = "Succeed";
            response.Payload = ret == 1 ? "true" : "false";
            response.Type = ResponseType.SyncData;
            Logger.Info("TconColor---GetIs24H2OrLater:" + response.Payload);
            return response;
        }

        /// <summary>
        /// With ACM on and supported, the answer is "5" without asking the TCON. Otherwise the
        /// gamut type is mapped through _tcon2Color; if the read fails, the type stays 0 and the
        /// payload is "4" with a nonzero ErrorCode.
        /// </summary>
        public static Response GetColorManagerState(string payload, Action<Response> progressCallback)
        {
            ulong ret = 0;
            ulong tcon_color_state = 0;
            Response response = new Response();
            if (ACMAgent.GetACMStatus() && ACMAgent.GetAbility())
            {
                response.ErrorCode = 0;
                response.ErrorDesc = "Succeed";
                response.Payload = ((int)COLOR_SCENERY.AutoColor).ToString();
                response.Type = ResponseType.SyncData;
            }
            else
            {
                ret = TconAgent.GetGamutType(ref tcon_color_state);

                response.ErrorCode = Convert.ToInt32(ret);
                response.ErrorDesc = (ret == 0) ? "Succeed" : "Failed";
                int scene_state = _tcon2Color[tcon_color_state % (ulong)_tcon2Color.Length];
                response.Payload = scene_state.ToString();
                response.Type = ResponseType.SyncData;
            }

            Logger.Info("TconColor---GetColorManagerState:" + response.Payload);
            return response;
        }

        public static Response SetColorManagerState(string payload, Action<Response> progressCallback)
        {
            LogUtil.Logger.Info("[Command] TconColor--SetColorManagerState:" + payload);
            ulong ret;
            // ulong.Parse throws on non-numeric or negative payloads, so those never produce a
            // Response.
            ulong state = ulong.Parse(payload);
            Response response = new Response();
            // Values above 5 give ErrorCode 3 and payload "false" without touching ACM or the
            // gamut, and ErrorDesc is left unset.
            if (state > (ulong)COLOR_SCENERY.AutoColor)
            {
                response.ErrorCode = 3;
                response.Payload = "false";
            }
            else
            {
                // AutoColor with ACM support only turns ACM on and leaves the gamut alone.
                // AutoColor without ACM support falls to the else branch, where 5 modulo 5 sets
                // gamut 0.
                if ((state == (ulong)COLOR_SCENERY.AutoColor) && ACMAgent.GetAbility())
                {
                    ACMAgent.SetACMStatus(true);
                    response.ErrorCode = 0;
                    response.ErrorDesc = "Succeed";
                }
                else
                {
                    ACMAgent.SetACMStatus(false);
                    int type = _color2Tcon[state % (ulong)_color2Tcon.Length];
                    LogUtil.Logger.Info("TconAgent.SetGamutType:" + type.ToString());
                    ret = TconAgent.SetGamutType((ulong)type);
                    // Saved after every gamut write so that RecoveryFromRegistry can replay it at
                    // the next start.
                    SaveToRegistry();
                    response.ErrorCode = Convert.ToInt32(ret);
                    response.ErrorDesc = (ret == 0) ? "Succeed" : "Failed";
                }
                // The payload is "true" for any in-range value, even when SetGamutType fails;
                // ErrorCode carries the native status.
                response.Payload = "true";
            }
            response.Type = ResponseType.SyncData;
            return response;
        }

        /// <summary>
        /// Stores the gamut as a decimal string read back from the TCON rather than the requested
        /// value; a failed read stores "0".
        /// </summary>
        private static void SaveToRegistry()
        {
            try
            {
                RegistryKey key = Registry.LocalMachine.CreateSubKey(regPath, true);

                ulong state = 0;
                string gamutType = string.Empty;
                TconAgent.GetGamutType(ref state);
                gamutType += state.ToString();

                LogUtil.Logger.Info(@"Save To Reg: " + gamutType);

                key.SetValue(@"TconSettings_GamutType", gamutType);
                key.Close();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
        }

        /// <summary>
        /// Returns quietly when the key or the value is missing. A value that is not a decimal
        /// ulong makes ulong.Parse throw, and that exception is caught and printed.
        /// </summary>
        private static void RecoveryFromRegistry()
        {
            LogUtil.Logger.Info(@"[Command] RecoveryFromRegistry");
            try
            {
                
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(regPath))
                {
                if (key == null)
                {
                    return;
                }

                object obj = key.GetValue(@"TconSettings_GamutType");
                if (obj == null)
                {
                    return;
                }

                string str = obj.ToString();
                LogUtil.Logger.Info("TconAgent.SetGamutType:" + ulong.Parse(str).ToString());
                TconAgent.SetGamutType(ulong.Parse(str));
                key.Close();
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
        }

        /// <summary>
        /// Gamut 0 is the type that GetColorManagerState reports as FactoryReset.
        /// </summary>
        public static void Reset()
        {
            LogUtil.Logger.Info("TconColor---Reset called!");
            LogUtil.Logger.Info("TconAgent.SetGamutType: 0");
            TconAgent.SetGamutType(0);
        }

        /// <summary>
        /// Resets the gamut before reading the key, so uninstall resets it even when no registry
        /// data exists.
        /// </summary>
        public static void Uninstall()
        {
            
            Reset();
            LogUtil.Logger.Info(@"TconColor---Uninstall called!");
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(regPath))
                {
                    if (key == null)
                    {
                        return;
                    }

                    // A missing ACMInitialState leaves the ACM state as it is; the key is still deleted.
                    object initState = key.GetValue(@"ACMInitialState");
                    if (initState != null)
                    {
                        ACMAgent.SetACMStatus(bool.Parse(initState.ToString()));
                    }
                    // Passing false makes the delete succeed quietly if the key is already gone.
                    Registry.LocalMachine.DeleteSubKey(regPath, false);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
        }

        /// <summary>
        /// Returns true only for three exact, case-sensitive pairs of SMBIOS family name and
        /// machine type; any other machine gets false.
        /// </summary>
        public static bool GetIfSupportYogaMonitor()
        {
            bool bRet = false;
            ISmbInfo smbios = Device.Smbios;
            string FamilyName = smbios.Family.ToString();
            string machineTypeCode = smbios.Mt.ToString();
            Logger.Info(@"FamilyName: " + FamilyName + @"mtcode" + machineTypeCode);
            if((FamilyName == @"YOGA Pro 16 IPH11" && machineTypeCode == @"83SF") || (FamilyName == @"Yoga Pro 9 16IPH11" && machineTypeCode == @"83SF") || (FamilyName == @"Pro 9 16IPH11" && machineTypeCode == @"83U9"))
            {
                bRet = true;
            }
            else
            {
                bRet = false;
            }
            return bRet;
        }

    }
}
