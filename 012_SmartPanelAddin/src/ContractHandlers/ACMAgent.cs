/*
 * Binds exported functions of the native ACM.dll to static managed methods through P/Invoke. Most
 * entries return a status flag or set one directly. Event registration instead wraps the caller's
 * Action<bool> in a private delegate type, keeps it in a static field and passes it to the native
 * registration function.
 */
using System;
using System.Runtime.InteropServices;

using Evritra.VantageService.Utilities.LogUtil;

namespace SmartPanelAddin.ContractHandlers
{
    public class ACMAgent : MarshalByRefObject
    {
        private const string NativeDllName = "ACM.dll";

        [DllImport(NativeDllName, EntryPoint = "GetAbility")]
        public static extern bool GetAbility();

        [DllImport(NativeDllName, EntryPoint = "GetWhiteListStatus")]
        public static extern bool GetWhiteListStatus();

        /// <summary>
        /// The delegate registered last is kept referenced here, so the garbage collector can't
        /// collect it while native code still calls it.
        /// </summary>
        public static bool RegisterACMEventCallback(Action<bool> cb)
        {
            // Generic delegates such as Action<bool> can't be marshaled as native function
            // pointers, so the Action is wrapped in the non-generic ACMEventCallback. A null cb
            // passes null straight through to native code.
            ACMEventCallback callback = cb == null ? null : new ACMEventCallback(cb.Invoke);
            registeredCallback = callback;
            return RegisterACMEventCallbackNative(callback);
        }

        private delegate void ACMEventCallback(bool state);

        private static ACMEventCallback registeredCallback;

        [DllImport(NativeDllName, EntryPoint = "RegisterACMEventCallback")]
        private static extern bool RegisterACMEventCallbackNative(ACMEventCallback cb);

        [DllImport(NativeDllName, EntryPoint = "GetACMStatus")]
        public static extern bool GetACMStatus();

        [DllImport(NativeDllName, EntryPoint = "SetACMStatus")]
        public static extern void SetACMStatus(bool state);

        [DllImport(NativeDllName, EntryPoint = "GetIs24H2OrLater")]
        public static extern UInt64 GetIs24H2OrLater();
    }
}
