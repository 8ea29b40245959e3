/*
 * Wraps each call into the native keyboard utility layer (BaseUtilityAPI) in a method that turns
 * its error code into a bool: true only for BaseUtilErrorCode.SUCCESS, false for any other code or
 * any thrown exception. The class holds no state, so FnStateAgent, FnCtrlAgent and HotkeyVOIPAgent
 * create a fresh instance for each call. Values come back through ref parameters, and most getters
 * pass the caller's variable straight to the API. Exceptions never escape, and every method except
 * GetKeyboardVersion logs a warning when one is caught.
 */
using Evritra.VantageService.Utilities;
using System;

namespace ThinkKBDAddin.Entry.Agents
{
    internal class BaseUtilityAgent
    {
        public BaseUtilityAgent()
        {
        }

        /// <summary>
        /// options goes to the API by reference, so it may already be changed when the call fails;
        /// read it only after a true result.
        /// </summary>
        public bool GetKBDLayoutOptions(ref uint options)
        {
            bool result = false;
            try
            {
                // Any code other than SUCCESS gives false, and the code itself is dropped, so
                // callers cannot tell one failure from another.
                var errorCode = BaseUtilityAPI.GetKeyboardLayoutOptions(ref options);
                if (errorCode == BaseUtilErrorCode.SUCCESS)
                {
                    result = true;
                }
            }
            catch (Exception )
            {
                result = false;
                LogUtil.Logger.Warn("GetKBDLayoutOptions thrown exception.");
            }
            return result;
        }

        /// <summary>
        /// Returns one packed word holding both the current Fn state (low bits) and the Fn
        /// capabilities (bits 16, 20 and 24); FnStateAgent calls this from both GetFnState and
        /// GetFnCapability and applies its own masks.
        /// </summary>
        public bool GetFunctionState(ref uint state)
        {
            bool result = false;
            try
            {
                var errorCode = BaseUtilityAPI.GetFunctionState(ref state);
                if (errorCode == BaseUtilErrorCode.SUCCESS)
                {
                    result = true;
                }
            }
            catch (Exception )
            {
                result = false;
                LogUtil.Logger.Warn("GetFunctionState thrown exception.");
            }
            return result;
        }

        /// <summary>
        /// Unlike the other getters, the API writes into a local preset to uint.MaxValue, and state
        /// is copied only on SUCCESS, so the caller's value is untouched on failure or exception.
        /// HotkeyVOIPAgent maps the copied number to a KBDVersion.
        /// </summary>
        public bool GetKeyboardVersion(ref uint state)
        {
            bool result = false;
            try
            {
                uint stateUint = uint.MaxValue;
                var errorCode = BaseUtilityAPI.GetKeyboardVersion(ref stateUint);
                if (errorCode == BaseUtilErrorCode.SUCCESS)
                {
                    state = stateUint;
                    result = true;
                }
            }
            catch (Exception )
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// False covers both an API error and any non-SUCCESS answer about fileName, so a false
        /// result does not say which of the two happened.
        /// </summary>
        public bool IsExecutable(string fileName)
        {
            bool result = false;
            try
            {
                var errorCode = BaseUtilityAPI.IsExecutable(fileName);
                if (errorCode == BaseUtilErrorCode.SUCCESS)
                {
                    result = true;
                }
            }
            catch (Exception )
            {
                result = false;
                LogUtil.Logger.Warn("IsExecutable thrown exception.");
            }
            return result;
        }

        /// <summary>
        /// bReboot is passed straight to the API together with the new setting; callers should
        /// trust it only when the method returns true.
        /// </summary>
        public bool SelectPrimaryFunction(bool bEnable, ref bool bReboot)
        {
            bool result = false;
            try
            {
                var errorCode = BaseUtilityAPI.SelectPrimaryFunction(bEnable, ref bReboot);
                if (errorCode == BaseUtilErrorCode.SUCCESS)
                {
                    result = true;
                }
            }
            catch (Exception )
            {
                result = false;
                LogUtil.Logger.Warn("SelectPrimaryFunction thrown exception.");
            }
            return result;
        }

        /// <summary>
        /// Writes the Fn/Ctrl arrangement chosen by bLocation, and bReboot is filled as in
        /// SelectPrimaryFunction; GetFnKeyLocation reads the arrangement back.
        /// </summary>
        public bool SetFnKeyLocation(bool bLocation, ref bool bReboot)
        {
            bool result = false;
            try
            {
                var errorCode = BaseUtilityAPI.SetFnKeyLocation(bLocation, ref bReboot);
                if (errorCode == BaseUtilErrorCode.SUCCESS)
                {
                    result = true;
                }
            }
            catch (Exception )
            {
                result = false;
                LogUtil.Logger.Warn("SetFnKeyLocation thrown exception.");
            }
            return result;
        }

        /// <summary>
        /// FnCtrlAgent calls this with its own local and copies the value to its caller only on a
        /// true result.
        /// </summary>
        public bool GetFnKeyLocation(ref bool bLocation)
        {
            bool result = false;
            try
            {
                var errorCode = BaseUtilityAPI.GetFnKeyLocation(ref bLocation);
                if (errorCode == BaseUtilErrorCode.SUCCESS)
                {
                    result = true;
                }
            }
            catch (Exception )
            {
                result = false;
                LogUtil.Logger.Warn("GetFnKeyLocation thrown exception.");
            }
            return result;
        }

        /// <summary>
        /// The wrapped API calls are named GetFnAsCtrlState and SetFnAsCtrl, not the wrapper names.
        /// </summary>
        public bool GetFnAsCtrlSetting(ref uint value)
        {
            bool result = false;
            try
            {
                var errorCode = BaseUtilityAPI.GetFnAsCtrlState(ref value);
                if (errorCode == BaseUtilErrorCode.SUCCESS)
                {
                    result = true;
                }
            }
            catch (Exception )
            {
                result = false;
                LogUtil.Logger.Warn("GetFnAsCtrlSetting thrown exception.");
            }
            return result;
        }

        public bool SetFnAsCtrlSetting(uint value)
        {
            bool result = false;
            try
            {
                var errorCode = BaseUtilityAPI.SetFnAsCtrl(value);
                if (errorCode == BaseUtilErrorCode.SUCCESS)
                {
                    result = true;
                }
            }
            catch (Exception )
            {
                result = false;
                LogUtil.Logger.Warn("SetFnAsCtrlSetting thrown exception.");
            }
            return result;
        }

        /// <summary>
        /// bEnable is passed through unchanged; the result reports only whether the API returned
        /// SUCCESS.
        /// </summary>
        public bool EnableFnSticky(bool bEnable)
        {
            bool result = false;
            try
            {
                var errorCode = BaseUtilityAPI.EnableFnSticky(bEnable);
                if (errorCode == BaseUtilErrorCode.SUCCESS)
                {
                    result = true;
                }
            }
            catch (Exception )
            {
                result = false;
                LogUtil.Logger.Warn("EnableFnSticky thrown exception.");
            }
            return result;
        }

        public bool LockFnLock(bool bLock)
        {
            bool result = false;
            try
            {
                var errorCode = BaseUtilityAPI.LockFnLock(bLock);
                if (errorCode == BaseUtilErrorCode.SUCCESS)
                {
                    result = true;
                }
            }
            catch (Exception )
            {
                result = false;
                LogUtil.Logger.Warn("LockFnLock thrown exception.");
            }
            return result;
        }
        /// <summary>
        /// FnStateAgent.RestartMachine forwards here; true means only that the API accepted the
        /// request with SUCCESS.
        /// </summary>
        public bool RestartMachine()
        {
            bool result = false;
            try
            {
                var errorCode = BaseUtilityAPI.RestartMachine();
                if (errorCode == BaseUtilErrorCode.SUCCESS)
                {
                    result = true;
                }
            }
            catch (Exception )
            {
                result = false;
                LogUtil.Logger.Warn("RestartMachine thrown exception.");
            }
            return result;
        }

        /// <summary>
        /// The only wrapper whose warning includes the exception message.
        /// </summary>
        public bool GetShadowConfig(ref uint config)
        {
            bool result = false;
            try
            {
                var errorCode = BaseUtilityAPI.GetShadowConfig(ref config);
                if (errorCode == BaseUtilErrorCode.SUCCESS)
                {
                    result = true;
                }                
            }
            catch (Exception ex)
            {
                result = false;
                LogUtil.Logger.Warn("GetShadowConfig thrown exception. Ex:" + ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Both flags go to the API in one call, so there is no partial result: either the call
        /// returns SUCCESS or the method returns false.
        /// </summary>
        public bool EnablePasswordPrivacy(bool bWindowsPwd, bool bApplicationPwd)
        {
            bool result = false;
            try
            {
                var errorCode = BaseUtilityAPI.EnablePasswordPrivacy(bWindowsPwd, bApplicationPwd);
                if (errorCode == BaseUtilErrorCode.SUCCESS)
                {
                    result = true;
                }
            }
            catch (Exception )
            {
                result = false;
                LogUtil.Logger.Warn("EnablePasswordPrivacy thrown exception.");
            }
            return result;
        }

        /// <summary>
        /// level is passed through unchanged; no range check is made here.
        /// </summary>
        public bool SetShadowLevel(uint level)
        {
            bool result = false;
            try
            {
                var errorCode = BaseUtilityAPI.SetShadowLevel(level);
                if (errorCode == BaseUtilErrorCode.SUCCESS)
                {
                    result = true;
                }
            }
            catch (Exception )
            {
                result = false;
                LogUtil.Logger.Warn("SetShadowLevel thrown exception.");
            }
            return result;
        }
    }
}
