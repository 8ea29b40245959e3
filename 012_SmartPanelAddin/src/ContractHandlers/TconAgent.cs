/*
 * Declares P/Invoke entry points into TconSDK.dll for panel settings. Apart from Uninit, each
 * returns a UInt64 status that TconColorResponder treats as success when it is 0, and each getter
 * writes its value through a ref parameter.
 */
using System;
using System.Runtime.InteropServices;

namespace SmartPanelAddin.ContractHandlers
{
    public class TconAgent : MarshalByRefObject
    {
        private const string NativeDllName = @"TconSDK.dll";

        /// <summary>
        /// Fills ability with a capability bitmask that TconColorResponder decodes bit by bit;
        /// TconColorResponder supplies bIsInWhiteList from ACMAgent.GetWhiteListStatus.
        /// </summary>
        [DllImport(NativeDllName)]
        public static extern UInt64 Init(ref UInt64 ability,bool bIsInWhiteList);

        [DllImport(NativeDllName)]
        public static extern bool Uninit();

        [DllImport(NativeDllName)]
        public static extern UInt64 GetDynamicOD(ref UInt64 lvl);

        [DllImport(NativeDllName)]
        public static extern UInt64 SetDynamicOD(UInt64 lvl);

        /// <summary>
        /// TconColorResponder translates gamut type values into color scene numbers.
        /// </summary>
        [DllImport(NativeDllName)]
        public static extern UInt64 GetGamutType(ref UInt64 type);

        [DllImport(NativeDllName)]
        public static extern UInt64 SetGamutType(UInt64 type);

        [DllImport(NativeDllName)]
        public static extern UInt64 GetShadowBoost(ref UInt64 lvl);

        [DllImport(NativeDllName)]
        public static extern UInt64 SetShadowBoost(UInt64 lvl);

        [DllImport(NativeDllName)]
        public static extern UInt64 GetBeyondVision(ref Boolean state);

        [DllImport(NativeDllName)]
        public static extern UInt64 SetBeyondVision(Boolean state);

        [DllImport(NativeDllName)]
        public static extern UInt64 GetDisplayMode(ref UInt64 type);

        [DllImport(NativeDllName)]
        public static extern UInt64 SetDisplayMode(UInt64 type);
    }
}
