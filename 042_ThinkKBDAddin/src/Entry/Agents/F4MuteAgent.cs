/*
 * Manages the Fn+F4 microphone-mute action type, stored as the MuteMethod value under a MicMute
 * key in HKEY_CURRENT_USER. A lazily created singleton gives callers one shared instance, and the
 * agent keeps no state beyond its constant key names. Initialize reads the value and reports
 * support only when it is 0 or 1 and KbdCapabilityAgent accepts the keyboard ID. UpdateMicMuteType
 * accepts the strings "0" or "1" and passes the number to UpdateMicMuteRegistry, which writes it,
 * calls SvcCtrlResetMute.ResetMute with MicMuteName, and writes the previous value back if that
 * call returns false.
 */
using Evritra.VantageService.Utilities;
using Microsoft.Win32;
using System;

namespace ThinkKBDAddin.Entry.Agents
{
    class F4MuteAgent
    {
        #region Singleton
        private static readonly object syncRoot = new object();

        #region Fields

        /// <summary>
        /// Fn+F4 key action names
        /// </summary>
    
        private readonly string MicMuteRegistryNode = @"SOFTWARE\\Evritra\\MicMute";
        /// <summary>
        /// Name of the value, under MicMuteRegistryNode, that holds the action type.
        /// </summary>
        private readonly string MuteMethodKey = @"MuteMethod";
        private readonly string MicMuteName = @"tphkload";

        #endregion

        /// <summary>
        /// F4MuteAgent Constructor
        /// </summary>
        public F4MuteAgent()
        {           
        }

        private static volatile F4MuteAgent instance;
        public static F4MuteAgent Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                            instance = new F4MuteAgent();
                    }
                }
                return instance;
            }
        }
        #endregion

        /// <summary>
        /// actionType is preset to int.MaxValue before the read, so a value that is missing stays
        /// outside the 0/1 range and the method returns false. Example: MuteMethod = 1 on a
        /// supported keyboard gives true with actionType 1; MuteMethod = 2 gives false with
        /// actionType 2. actionType keeps whatever was read even when false is returned.
        /// </summary>
        public bool Initialize(ref int actionType)
        {
            bool bRet = false;
            try
            {
                // Existence is checked first so that an absent value returns false without running
                // the full read.
                if (IsRegistryValueAvailable(MicMuteRegistryNode, MuteMethodKey))
                {
                    actionType = int.MaxValue;
                    if (GetMicMuteRegistryValues(MicMuteRegistryNode, ref actionType))
                    { 
                        LogUtil.Logger.Info(string.Format("GetMicMuteRegistryValues: {0}", actionType));
                        if (actionType == 0 || actionType == 1)
                        {
                            bRet = true;
                            // The keyboard ID is checked only after a valid 0/1 value is found; an
                            // unsupported keyboard turns the result back to false.
                            KbdCapabilityAgent kbdCapabilityAgent = new KbdCapabilityAgent();
                            if (!kbdCapabilityAgent.IsSupportKeyboardID())
                            {
                                bRet = false;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("GetF4MuteKeyStatus - Initialize: " + ex.Message);
                bRet = false;
            }
            return bRet;
        }

        /// <summary>
        /// Any exception, such as denied access, is treated the same as a missing key or value.
        /// </summary>
        private bool IsRegistryValueAvailable(string registryNode, string registryKey)
        {
            try
            {
                using (RegistryKey localKey = Registry.CurrentUser.OpenSubKey(registryNode))
                {
                    if (localKey != null && localKey.GetValue(registryKey) != null)
                    {
                        return true;
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
            return false;
        }

        /// <summary>
        /// Query the action type
        /// </summary>
        /// <returns>If true, the action type will be filled in type, otherwise it will be false.</returns>
        private bool GetMicMuteRegistryValues(string registryNode, ref int type)
        {
            // ret starts true and only an exception clears it, so a missing key or value still
            // returns true with type unchanged; Initialize relies on its int.MaxValue preset to
            // catch that case.
            bool ret = true;           
            RegistryKey localKey = null;

            try
            {
                // Opens the 64-bit view of HKEY_CURRENT_USER explicitly and then the MicMute
                // subkey.
                localKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64);
                LogUtil.Logger.Info(string.Format("GetMicMuteRegistryValues - localKey: {0}", localKey));
                if (localKey != null)
                {
                    localKey = localKey.OpenSubKey(MicMuteRegistryNode);
                    if (localKey != null)
                    {
                        object currentTypeObject = localKey.GetValue(MuteMethodKey);
                            if (currentTypeObject != null)
                        {
                            // Convert.ToInt32 accepts the DWORD written by UpdateMicMuteRegistry
                            // and also numeric strings; a non-numeric value throws, which makes
                            // the method return false.
                            type = Convert.ToInt32(currentTypeObject);
                            LogUtil.Logger.Info(string.Format("GetMicMuteRegistryValues - currentTypeObject: {0}", type));
                        }
                    }
                }
                if (localKey != null)
                {
                    localKey.Close();
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("GetMicMuteRegistryValues : " + ex.Message);
                if (localKey != null)
                {
                    localKey.Close();
                }
                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// Update Fn+F4 key action type
        /// </summary>
        /// <param name="micMuteValue">1: turn on mic mute, 0: turn off mic mute</param>
        /// <returns></returns>
        public bool UpdateMicMuteType(string micMuteValue)
        {
            LogUtil.Logger.Info("SetF4MuteKeyStatus - micMuteValue: " + micMuteValue);
            bool ret;
            // The comparison is on the text, so inputs such as " 1" or "01" are rejected before
            // any registry write.
            if (micMuteValue == 0.ToString() || micMuteValue == 1.ToString())
            {
                ret = UpdateMicMuteRegistry(MicMuteRegistryNode, Convert.ToInt32(micMuteValue));
            }
            else
            {
                LogUtil.Logger.Info("SetF4MuteKeyStatus - UpdateMicMuteType: return false");
                return false;
            }

            return ret;
        }

        /// <summary>
        /// Update the action value of Fn+F4
        /// </summary>
        /// <param name="micMuteValue">1: turn on mic mute, 0: turn off mic mute</param>
        /// <returns></returns>
        public bool UpdateMicMuteRegistry(string registryNode, int micMuteValue)
        {
            // The current value is read first so it can be restored; if it is absent,
            // iTempMicMuteValue stays 0, and a failed reset then writes 0.
            bool ret = false;
            int iTempMicMuteValue = 0;
            GetMicMuteRegistryValues(MicMuteRegistryNode, ref iTempMicMuteValue);
            LogUtil.Logger.Info(string.Format("SetF4MuteKeyStatus - iTempMicMuteValue: {0}", iTempMicMuteValue));
            try
            {
                // CreateSubKey opens the key for writing and creates it if it is absent.
                RegistryKey localKey = Registry.CurrentUser.CreateSubKey(registryNode);
                if (localKey != null)
                {
                    localKey.SetValue(MuteMethodKey, micMuteValue);
                    // The new value is written before ResetMute is called. When ResetMute returns
                    // false, the previous value is written back, so a failed update leaves the
                    // stored value as it was.
                    ret = SvcCtrlResetMute.ResetMute(MicMuteName);
                    if (!ret)
                    {
                        localKey.SetValue(MuteMethodKey, iTempMicMuteValue);
                    }
                    localKey.Close();
                }
                LogUtil.Logger.Info(string.Format("SetF4MuteKeyStatus - SvcCtrlResetMute.ResetMute: {0}", ret));
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("SetF4MuteKeyStatus - UpdateMicMuteRegistry - Error: " + ex.Message);
                ret = false;
            }
            
            return ret;
        }
    }
}
