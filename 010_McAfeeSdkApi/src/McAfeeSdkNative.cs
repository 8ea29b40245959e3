/*
 * Exposes the native SDK as static calls, each forwarding to one implementation object chosen
 * once, when the type is first used. The static constructor picks the ARM64 binding for ARM64
 * processes and the x64 binding for every other architecture, so callers never handle the
 * architecture themselves. Register and unregister both receive the same AppId.
 */
using System;
using GarneVel.RpcCommon;
using Evritra.VantageService.Utilities;

namespace McAfeeSdkApi
{
    public class McAfeeSdkNative
    {
        private const string AppId = "YOUR_APP_ID";

        static AbstractMcAfeeSdkNative sdkNativeInstance;

        public static HRESULT RegisterMcAfeeService()
        {
            return sdkNativeInstance.RegisterMcAfeeService(AppId);
        }

        public static HRESULT InitializeService()
        {
            return sdkNativeInstance.InitializeService();
        }

        public static HRESULT UnInitializeService()
        {
            return sdkNativeInstance.UnInitializeService();
        }

        public static HRESULT UnRegisterMcAfeeService()
        {
            return sdkNativeInstance.UnRegisterMcAfeeService(AppId);
        }

        public static HRESULT GetMcAfeeProtectionStatusPhase2(ref string strResult)
        {
            return sdkNativeInstance.GetMcAfeeProtectionStatusPhase2(ref strResult);
        }

        public static HRESULT GetMcAfeeProtectionStatusPhase1(ref string strResult)
        {
            return sdkNativeInstance.GetMcAfeeProtectionStatusPhase1(ref strResult);
        }

        public static HRESULT OpenWSSInContextCall(string contextParam)
        {
            return sdkNativeInstance.OpenWSSInContextCall(contextParam);
        }

        public static HRESULT LaunchMcAfeeBuyCall()
        {
            return sdkNativeInstance.LaunchMcAfeeBuyCall();
        }

        public static HRESULT CapabilityCheckCall(ref string strResult)
        {
            return sdkNativeInstance.CapabilityCheckCall(ref strResult);
        }
        public static bool CheckIfSdkHashCorrect()
        {
            return sdkNativeInstance.CheckIfSdkHashCorrect();
        }

        static McAfeeSdkNative()
        {
            // A 32-bit process only gets a warning, not a rejection; because it isn't ARM64, it
            // still receives the x64 binding.
            if(!Environment.Is64BitProcess)
            {
                LogUtil.Logger.Warn("McAfee SDK has not supported x86 platform!!!");
            }
            LogUtil.Logger.Debug($"Loading McAfeeSdk on {ProcessInfo.ProcessArchitecture} process ...");
            try
            {
                // Constructing either binding loads no native code; P/Invoke resolves the DLL on
                // the first forwarded call, so a missing or mismatched DLL surfaces there, after
                // the success message.
                if(ProcessInfo.ProcessArchitecture != Arch.ARM64)
                {
                    sdkNativeInstance = new McAfeeSdkNativeX64();
                }
                else
                {
                    sdkNativeInstance = new McAfeeSdkNativeArm64();
                }
            }
            catch(Exception ex)
            {
                LogUtil.Logger.Error($"Load McAfeeSdk failed. Exception:{ex.Message}");
                // Rethrowing from a static constructor makes the runtime wrap the error in
                // TypeInitializationException, and every later use of McAfeeSdkNative throws it
                // again.
                throw ex;
            }
            
            LogUtil.Logger.Debug("Load McAfeeSdk success!");
        }
    }
}
