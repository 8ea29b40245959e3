/*
 * Reports Windows activation as a nullable flag from SLIsGenuineLocal in Slwga.dll. It is true
 * only for SL_GEN_STATE_IS_GENUINE, false for any other state, and null when the call returns
 * nonzero or throws.
 */
using System;
using System.Runtime.InteropServices;
using Evritra.VantageService.Utilities.LogUtil;
using SecurityCenterContract.DataTypes.GetSecurityInformation;

namespace SecurityCenter.Services
{
    class WindowsActivationAgent
    {
        public WindowsActivation GetWindowsActivation()
        {
            return new WindowsActivation()
            {
                IsActivated = IsGenuineWindows()
            };
        }

        public bool? IsGenuineWindows()
        {
            bool? isGenuine = null;
            try
            {
                // Fixed ID passed by reference as the first SLIsGenuineLocal argument.
                Guid slid = new Guid("55c92734-d682-4d71-983e-d6ec3f16059f");
                // Placeholder that the call overwrites. It is read only when ret is 0.
                SL_GENUINE_STATE genuineState = SL_GENUINE_STATE.SL_GEN_STATE_LAST;
                uint ret = SLIsGenuineLocal(ref slid, ref genuineState, IntPtr.Zero);
                if (ret == 0)
                {
                    isGenuine = genuineState == SL_GENUINE_STATE.SL_GEN_STATE_IS_GENUINE;
                    Logger.Log(Logger.Level.Verbose, $"GenuineState {genuineState}.");
                }
                else
                {
                    Logger.Log(Logger.Level.Error, $"SLIsGenuineLocal failed with result: " + ret.ToString());
                }
            }
            catch (Exception e)
            {
                Logger.Log(Logger.Level.Error, "SLIsGenuineLocal failed for exception, error message: " + e.Message);
            }
            return isGenuine;
        }

        /// <summary>
        /// The search-path attribute limits where Slwga.dll is loaded from to the System32
        /// directory.
        /// </summary>
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [PreserveSig]
        [DllImport("Slwga.dll", BestFitMapping = false, ThrowOnUnmappableChar = false)]
        internal static extern UInt32 SLIsGenuineLocal(ref Guid slid, [In, Out] ref SL_GENUINE_STATE genuineState, IntPtr val3);
    }
}
