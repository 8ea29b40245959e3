/*
 * Reads and writes the game-tool settings as values under one per-user registry key and turns them
 * into the string payloads that GameToolResponder returns. Ability, aiming mode, aiming color and
 * FPS mode each have a private registry getter, and all but ability have a setter; the public
 * methods are thin wrappers over them. The two mode values are stored one lower than the value
 * callers see: setters raise the value to at least 1 and store value - 1, and getters return
 * stored + 1, so an absent key or value reads as 0. GetAbility ties them together and seeds both
 * modes when the ability flag is 1.
 */
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Contract;
using Microsoft.Win32;
using System;

namespace SmartColorAddin.ContractHandlers
{
    class GameToolAgent
    {
        /// <summary>
        /// Lazy&lt;T&gt; with its default thread-safety mode builds the single shared instance
        /// once, on the first GetInstance call.
        /// </summary>
        private static readonly Lazy<GameToolAgent> _instance =
            new Lazy<GameToolAgent>(() => new GameToolAgent());

        public static GameToolAgent GetInstance()
        {
            return _instance.Value;
        }

        const string AuxiliaryModeProperty = "AuxiliaryMode";
        const string AuxiliaryColorProperty = "AuxiliaryColor";
        const string FpsModeProperty = "FpsMode";
        const string ConfigPath = @"SOFTWARE\Evritra\VantageService\AddinData\SmartColorAddin\GameTool";
        const string ability = "ability";
        /// <summary>
        /// Builds the combined status. When the stored ability is exactly 1, a mode that reads 0
        /// (never written) is written as 1, which stores 0, so later reads also give 1;
        /// StartSEGameTool is then called. For any other ability both states are reported as 0,
        /// while the stored modes stay as they are.
        /// </summary>
        public string GetAbility()
        {
            var  smartEngineAbility = GetGameToolAbility();
            var auxiliaryMode = GetAuxiliaryMode();
            var auxiliaryColor = GetAuxiliaryColor();
            var fpsMode = GetFPSMode();
            if (smartEngineAbility == 1)
            {
                if (auxiliaryMode < 1)
                {
                    SetAuxiliaryMode(1);
                    auxiliaryMode = 1;
                }
                if (fpsMode < 1)
                {
                    SetFPSMode(1);
                    fpsMode = 1;
                }
                StartSEGameTool();
            }
			else {
				auxiliaryMode = 0;
				fpsMode = 0;
			}
            // The color string goes in without quotes, so the result only parses as JSON when the
            // stored color is itself a JSON value, as the built-in default object is.
            return $@"{{""Ability"":{smartEngineAbility.ToString()}, ""AuxiliaryAimingState"":{auxiliaryMode.ToString()}, ""AuxiliaryAimingColor"":{auxiliaryColor}, ""FPSState"": {fpsMode.ToString()}}}";
        }

        public string SetAuxiliaryAimingState(int state)
        {

            return SetAuxiliaryMode(state);
        }
        
        public string SetAuxiliaryAimingColor(string color)
        {
            return SetAuxiliaryColor(color);
        }
        
        public string SetFPSState(int state)
        {
            return SetFPSMode(state);
        }

        public string GetAuxiliaryAimingState()
        {
            return GetAuxiliaryMode().ToString();
        }

        public string GetAuxiliaryAimingColor()
        {
            return GetAuxiliaryColor();
        }

        public string GetFPSState()
        {
            return GetFPSMode().ToString();
        }

        /// <summary>
        /// Does no work and always returns "true"; GetAbility ignores the result and GameToolStart
        /// passes it back as the payload.
        /// </summary>
        public string StartSEGameTool()
        {
            return "true";
        }

        /// <summary>
        /// Starts at -1 so that a missing key or value yields 0 after the +1. A stored value that
        /// is not an int makes the cast throw, which is logged, and the method also returns 0.
        /// Example: a stored 2 returns 3.
        /// </summary>
        private int GetAuxiliaryMode()
        {
            int res = -1;
            try
            {
                using(RegistryKey configKey = Registry.CurrentUser.OpenSubKey(ConfigPath))
                {
                    if(configKey != null)
                    {
                        res = (int)configKey.GetValue(AuxiliaryModeProperty, res);
                        configKey.Close();
                    }
                }
            }
            catch(Exception ex)
            {
                LogUtil.Logger.Error("get reg value failed:" + ex.Message);
            }
            
            return res + 1;
        }

        /// <summary>
        /// Returns the stored color string, or the built-in default object when the key or value is
        /// missing or reading fails. Any stored value type is turned into text with ToString.
        /// </summary>
        private string GetAuxiliaryColor()
        {
            string res = @"{""a"": 255, ""r"": 50, ""g"": 255, ""b"": 50}";
            try
            {
                using(RegistryKey configKey = Registry.CurrentUser.OpenSubKey(ConfigPath))
                {
                    if(configKey != null)
                    {
                        res = configKey.GetValue(AuxiliaryColorProperty, res).ToString();
                        configKey.Close();
                    }
                }
            }
            catch(Exception ex)
            {
                LogUtil.Logger.Error("get reg value failed:" + ex.Message);
            }
            
            return res;
        }

        /// <summary>
        /// Same encoding as GetAuxiliaryMode: a stored 0 reads as 1, and nothing stored reads as 0.
        /// </summary>
        private int GetFPSMode()
        {
            int res = -1;
            try
            {
                using(RegistryKey configKey = Registry.CurrentUser.OpenSubKey(ConfigPath))
                {
                    if(configKey != null)
                    {
                        res = (int)configKey.GetValue(FpsModeProperty, res);
                        configKey.Close();
                    }
                }
            }
            catch(Exception ex)
            {
                LogUtil.Logger.Error("get reg value failed:" + ex.Message);
            }
            
            return res + 1;
        }

        /// <summary>
        /// Returns "true" on success, "key == null" if the key cannot be opened, or the exception
        /// message; these strings become response payloads. Values below 1 are raised to 1, so
        /// SetAuxiliaryMode(0) and SetAuxiliaryMode(1) both store 0 and read back as 1, while
        /// SetAuxiliaryMode(3) stores 2.
        /// </summary>
        private string SetAuxiliaryMode(int value)
        {
            try
            {
                if (value < 1)
                    value = 1;
                // CreateSubKey opens the key for writing and creates the path first if it does not
                // exist.
                using(RegistryKey configKey = Registry.CurrentUser.CreateSubKey(ConfigPath))
                {

                    if(configKey != null)
                    {
                        configKey.SetValue(AuxiliaryModeProperty, (value - 1));
                        configKey.Close();
                    }
                    else
                    {
                        return "key == null";
                    }
                }
                
            }
			catch(Exception ex)
            {
                return ex.Message;
            }
            return "true";
        }

        private string SetAuxiliaryColor(string value)
        {
            try
            {
                // Null or empty input is replaced by the same default object that
                // GetAuxiliaryColor falls back to. Any other text is stored as given, without
                // checking its format.
                if (value == null || value.Length == 0)
                    value = @"{""a"": 255, ""r"": 50, ""g"": 255, ""b"": 50}";
                using(RegistryKey configKey = Registry.CurrentUser.CreateSubKey(ConfigPath))
                {

                    if(configKey != null)
                    {
                        configKey.SetValue(AuxiliaryColorProperty, value);
                        configKey.Close();
                    }
                    else
                    {
                        return "key == null";
                    }
                }
                
            }
			catch(Exception ex)
            {
                return ex.Message;
            }
            return "true";
        }

        /// <summary>
        /// Same clamping, offset and status strings as SetAuxiliaryMode, applied to the FPS value.
        /// </summary>
        private string SetFPSMode(int value)
        {
            try
            {
                if (value < 1)
                    value = 1;
                using(RegistryKey configKey = Registry.CurrentUser.CreateSubKey(ConfigPath))
                {
                    if(configKey != null)
                    {
                        configKey.SetValue(FpsModeProperty, (value - 1));
                        configKey.Close();
                    }
                    else
                    {
                        return "key == null";
                    }
                }
            }
			catch(Exception ex)
            {
                return ex.Message;
            }
            return "true";
        }

        /// <summary>
        /// Unlike the mode getters this value has no offset: a missing key, a missing value or a
        /// read failure all give 0, which GetAbility treats as no ability.
        /// </summary>
        private int GetGameToolAbility()
        {
            int res = 0;
            try
            {
                using(RegistryKey configKey = Registry.CurrentUser.OpenSubKey(ConfigPath))
                {
                    if(configKey != null)
                    {
                        res = (int)configKey.GetValue(ability, res);
                        configKey.Close();
                    }
                }
            }
            catch(Exception ex)
            {
                LogUtil.Logger.Error("get reg value failed:" + ex.Message);
            }
            
            return res;
        }
    }
}
