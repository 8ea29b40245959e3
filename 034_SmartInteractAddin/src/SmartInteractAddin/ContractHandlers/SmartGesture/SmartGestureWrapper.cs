using System.Runtime.InteropServices;

namespace SmartInteractAddin.ContractHandlers.SmartGesture
{
    /// <summary>
    /// Static P/Invoke wrapper over GestureInner.dll. The DLL is loaded only from the assembly's
    /// own directory, and every entry point uses the Cdecl convention, which must match the native
    /// exports.
    /// </summary>
    public class SmartGestureWrapper
    {
        #region SG interfaces
        /// <summary>
        /// register metrics send callback
        /// </summary>
        /// <param name="func">metrics send function</param>
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory), DllImport("GestureInner.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int GI_RegistCallBack(metricsSendDelegate func);

        /// <summary>
        /// Start Smart Gesture Service
        /// </summary>
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory), DllImport("GestureInner.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int GI_StartListen();

        /// <summary>
        /// Stop Smart Gesture Service
        /// </summary>
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory), DllImport("GestureInner.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int GI_CloseListen();

        /// <summary>
        /// Update Settings according to user's choice
        /// </summary>
        /// <param name="type">value 1~3, Touchpad = 1, TouchScreen = 2,AirGesture = 3</param>
        /// <param name="val">value 0 or 1, 0 -- Off, 1-- On</param>
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory), DllImport("GestureInner.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int GI_SettingControl(int type, int val);

        /// <summary>
        /// Get touch capability
        /// </summary>
        /// <param name="pad">0 -- not support, 1 -- support</param>
        /// <param name="panel">0 -- not support, 1 -- support</param>
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory), DllImport("GestureInner.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int GI_GetTouchAbility(ref int pad, ref int panel);

        /// <summary>
        /// Get AirGesture capability
        /// </summary>
        /// <param name="tof">0 -- not support, 1 -- support</param>
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory), DllImport("GestureInner.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int GI_GetTofAbility(ref int tof);


        /// <summary>
        /// Uninit Tof Sensor and disable fusion
        /// </summary>
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory), DllImport("GestureInner.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void GI_UninitTof();

        #endregion

        #region PP interface

        /// <summary>
        /// Register Privacy alert notify callback, a function used in Smart Interact Add-in to get notification from GI Dll.
        /// </summary>
        /// <param name="func">Privacy alert notify function</param>
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory), DllImport("GestureInner.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PP_RegistPrivacyAlertCallBack(privacyAlertTriggerDelegate func);

        /// <summary>
        /// Register CV Shutter notify callback, a function used in Smart Interact Add-in to get notification from GI Dll.
        /// </summary>
        /// <param name="func">CV Shutter notify function</param>
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory), DllImport("GestureInner.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PP_RegistCVShutterCallBack(cvShutterTriggerDelegate func);

        /// <summary>
        /// Activate CV Shutter notify from GI Dll
        /// </summary>
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory), DllImport("GestureInner.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PP_ActivateCVShutterCallback();

        /// <summary>
        /// Deactivate CV shutter notify from GI Dll
        /// </summary>
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory), DllImport("GestureInner.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PP_DeactivateCVShutterCallback();

        /// <summary>
        /// Initialize TOF sensor and get Privacy protection capability
        /// </summary>
        /// <param name="tof">0 -- not support, 1 -- support</param>
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory), DllImport("GestureInner.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PP_InitializeAndGetPrivacyProtectionAbility(ref int tof);

        /// <summary>
        /// Get Privacy protection capability
        /// </summary>
        /// <param name="tof">0 -- not support, 1 -- support</param>
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory), DllImport("GestureInner.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PP_GetPrivacyProtectionAbility(ref int tof);

        /// <summary>
        /// Get Privacy feature switch status
        /// </summary>
        /// <param name="privacyAlert">0 -- Privacy Alert off, 1 -- Privacy Alert on</param>
        /// <param name="snooze">0 -- Snooze mode off, 1 -- Snooze mode on</param>
        /// <param name="screenBlur">0 -- Screen blur mode off, 1 -- Screen blur mode on</param>
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory), DllImport("GestureInner.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PP_GetAntiPeepingStatus(ref int privacyAlert, ref int snooze, ref int screenBlur);

        /// <summary>
        /// Set Privacy feature switch status
        /// </summary>
        /// <param name="value">0 -- feature off, 1 -- feature on</param>
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory), DllImport("GestureInner.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PP_SetAntiPeepingFusionActive(int value);

        /// <summary>
        /// Set Privacy Alert feature switch status
        /// </summary>
        /// <param name="status">0 -- feature off, 1 -- feature on</param>
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory), DllImport("GestureInner.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PP_SetPrivacyAlertStatus(int status);

        /// <summary>
        /// Set Snooze feature switch status
        /// </summary>
        /// <param name="value">0 -- feature off, 1 -- feature on</param>
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory), DllImport("GestureInner.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PP_SetPrivacyAlertSnooze(int value);

        /// <summary>
        /// Set Private login switch status
        /// </summary>
        /// <param name="value">0 -- feature off, 1 -- feature on</param>
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory), DllImport("GestureInner.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PP_SetPrivateLoginStatus(int value);

        /// <summary>
        /// Get CV Shutter status
        /// </summary>
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory), DllImport("GestureInner.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PP_GetCVShutterStatus();


        /// <summary>
        /// Uninit Tof Sensor, disable fusion and close CV Shutter
        /// </summary>
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory), DllImport("GestureInner.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PP_UninitPrivacyProtectionFusion();

        #endregion

        #region delegate

        /// <summary>
        /// delegate register
        /// </summary>
        /// <param name="type">SG type : 1,2,3</param>
        public delegate void metricsSendDelegate(int type);

        /// <summary>
        /// Raised by native code when a privacy alert fires. Callers must keep the delegate
        /// instance referenced for as long as it stays registered, otherwise the garbage collector
        /// can free the marshaled thunk and the native callback will crash.
        /// </summary>
        public delegate void privacyAlertTriggerDelegate();

        /// <summary>
        /// Receives the camera shutter status from native code. The same lifetime rule applies:
        /// hold a reference to the registered instance.
        /// </summary>
        public delegate void cvShutterTriggerDelegate(int status);

        #endregion

        #region wrapper for SG

        /// <summary>
        /// Register metrics callback for gesture activation
        /// </summary>
        /// <param name="func">response func</param>
        public static void MetricsSendRegister(metricsSendDelegate func)
        {
            // The native return code is discarded here, so a failed registration goes unnoticed.
            // The caller must keep func alive after this call.
            GI_RegistCallBack(func);
        }

        /// <summary>
        /// get Capability for transform
        /// </summary>
        /// <param name="pad">value range: 0~1</param>
        /// <param name="panel">value range: 0~1</param>
        public static int GetTouchCapability(ref int pad, ref int panel)
        {
            // The -1 initializer is always overwritten. The native result is returned unchanged.
            int ret = -1;

            // pad and panel are written by native code. If the call fails they may keep their
            // incoming values, so callers should preset them.
            ret = GI_GetTouchAbility(ref pad, ref panel);

            return ret;
        }

        /// <summary>
        /// get Capability for air gesture
        /// </summary>
        /// <param name="tof">value range: 0~1</param>
        public static int GetTofCapability(ref int tof)
        {
            int ret = -1;

            // tof is written by native code, 0 for unsupported and 1 for supported. It can stay
            // unchanged on failure.
            ret = GI_GetTofAbility(ref tof);

            return ret;
        }

        /// <summary>
        /// Start Gesture Monitor
        /// </summary>
        public static int StartGestureMonitor()
        {
            // Always returns 0. The result of GI_StartListen is ignored, so this cannot tell a
            // start from a failure.
            int ret = 0;
            GI_StartListen();
            return ret;
        }

        /// <summary>
        /// Stop Gesture Monitor
        /// </summary>
        public static int StopGestureMonitor()
        {
            // Always returns 0, whatever GI_CloseListen reports.
            int ret = 0;
            GI_CloseListen();
            return ret;
        }

        /// <summary>
        /// Update Gesture Settings
        /// </summary>
        /// <param name="type">1:transform touchpad, 2:transform touchscreen, 3:air gesture</param>
        /// <param name="val">0:feature off, 1:feature on</param>
        public static void UpdateGestureSettings(int type, int val)
        {
            // type should be 1 to 3 and val 0 or 1. Nothing is validated here, and the native
            // status code is dropped.
            GI_SettingControl(type, val);
        }

        /// <summary>
        /// Stop and uninit tof sensor
        /// </summary>
        public static void UninitTofFusion()
        {
            // Per the native declaration this releases the TOF sensor and disables fusion. It
            // returns nothing, so failure is not observable.
            GI_UninitTof();
        }

        #endregion

        #region wrapper for privacy protection

        /// <summary>
        /// Register Privacy Alert notify callback
        /// </summary>
        /// <param name="func">Privacy Alert notify callback</param>
        public static int PrivacyAlertNotifyRegister(privacyAlertTriggerDelegate func)
        {
            // Returns the native status. Keep func referenced as long as it is registered.
            return PP_RegistPrivacyAlertCallBack(func);
        }

        /// <summary>
        /// Register CV Shutter notify callback
        /// </summary>
        /// <param name="func">CV Shutter notify callback</param>
        public static int CVShutterNotifyRegister(cvShutterTriggerDelegate func)
        {
            // Returns the native status. Keep func referenced as long as it is registered.
            return PP_RegistCVShutterCallBack(func);
        }

        /// <summary>
        /// Activate CV Shutter notify
        /// </summary>
        public static int ActivateCVShutterNotify()
        {
            int ret = -1;
            // Per the native comments, status notifications start only after this is activated, in
            // addition to registering a callback.
            ret = PP_ActivateCVShutterCallback();
            return ret;
        }

        /// <summary>
        /// Deactivate CV Shutter notify
        /// </summary>
        public static int DeactivateCVShutterNotify()
        {
            int ret = -1;
            ret = PP_DeactivateCVShutterCallback();
            return ret;
        }

        /// <summary>
        /// Initialize TOF sensor and get Privacy protection capability
        /// </summary>
        /// <param name="pp">0 -- not support, 1 -- support</param>
        public static int InitializeAndGetPrivacyProtectionAbility(ref int pp)
        {
            int ret = -1;

            // Unlike GetPrivacyProtectionAbility, this also initializes the TOF sensor. Pair it
            // with UninitPrivacyProtectionFusion.
            ret = PP_InitializeAndGetPrivacyProtectionAbility(ref pp);

            return ret;
        }

        /// <summary>
        /// Get Privacy protection capability
        /// </summary>
        /// <param name="pp">0 -- not support, 1 -- support</param>
        public static int GetPrivacyProtectionAbility(ref int pp)
        {
            int ret = -1;

            // Reads the capability without initializing the sensor.
            ret = PP_GetPrivacyProtectionAbility(ref pp);

            return ret;
        }

        /// <summary>
        /// Get Privacy protection status
        /// </summary>
        /// <param name="privacyAlert">0 -- feature off, 1 -- feature on</param>
        /// <param name="snooze">0 -- feature off, 1 -- feature on</param>
        /// <param name="screenBlur"> 0 -- feature off, 1 -- feature on</param>
        public static int GetAntiPeepingStatus(ref int privacyAlert, ref int snooze, ref int screenBlur)
        {
            int ret = -1;

            // All three outputs use 0 for off and 1 for on. They may stay unchanged if the native
            // call fails.
            ret = PP_GetAntiPeepingStatus(ref privacyAlert, ref snooze, ref screenBlur);

            return ret;
        }


        /// <summary>
        /// Set Privacy feature switch status
        /// </summary>
        /// <param name="value">0 -- feature off, 1 -- feature on</param>
        public static int SetAntiPeepingFusionActive(int value)
        {
            int ret = -1;

            // Turns the combined privacy feature on with 1 and off with 0. The native status is
            // returned unchanged.
            ret = PP_SetAntiPeepingFusionActive(value);

            return ret;
        }


        /// <summary>
        /// Set Privacy Alert feature switch status
        /// </summary>
        /// <param name="status">0 -- feature off, 1 -- feature on</param>
        public static int SetPrivacyAlertStatus(int status)
        {
            int ret = -1;

            ret = PP_SetPrivacyAlertStatus(status);

            return ret;
        }


        /// <summary>
        /// Set Snooze feature switch status
        /// </summary>
        /// <param name="value">0 -- feature off, 1 -- feature on</param>
        public static int SetPrivacyAlertSnooze(int value)
        {
            int ret = -1;

            ret = PP_SetPrivacyAlertSnooze(value);

            return ret;
        }

        /// <summary>
        /// Set Private login switch status
        /// </summary>
        /// <param name="status">0 -- feature off, 1 -- feature on</param>
        public static int SetPrivateLoginStatus(int status)
        {
            int ret = -1;

            ret = PP_SetPrivateLoginStatus(status);

            return ret;
        }

        /// <summary>
        /// Get CV shutter status
        /// </summary>
        public static int GetCVShutterStatus()
        {
            int ret = -1;

            // Returns the raw native value. Its meaning is not defined here.
            ret = PP_GetCVShutterStatus();

            return ret;
        }

        /// <summary>
        /// Uninit Tof Sensor, disable fusion and close CV Shutter
        /// </summary>
        public static void UninitPrivacyProtectionFusion()
        {
            // Per the native declaration this also closes the camera shutter. The native return
            // code is discarded.
            PP_UninitPrivacyProtectionFusion();
        }

        #endregion
    }
}
