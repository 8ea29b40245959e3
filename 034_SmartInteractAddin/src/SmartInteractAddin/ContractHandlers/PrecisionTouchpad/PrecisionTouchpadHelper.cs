/*
 * Low-level touchpad access. It wraps the Win32 SendInput and RegNotifyChangeKeyValue calls, reads
 * the "Enabled" value under the current user's precision touchpad status key, and can open that
 * key for change watching. To watch the key, a caller first opens it with RegOpenTouchPadKey and
 * then registers a notification with RegNotifyTouchPadChangeKeyValue. That call pulls the raw key
 * handle out of the RegistryKey by reflection, because the managed class does not expose it.
 */
using Evritra.VantageService.Utilities.Addin;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.DeviceInformation;
using Evritra.VantageService.Utilities.LogUtil;
using Microsoft.Win32;
using System;
using System.Management;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;

namespace SmartInteractAddin.ContractHandlers.PrecisionTouchpad
{
    class PrecisionTouchpadHelper
    {
        /// <summary>
        /// Relative to HKEY_CURRENT_USER; both TouchPadStatus and RegOpenTouchPadKey open it
        /// read-only.
        /// </summary>
        private const string keyPrecisionTouchPad = @"SOFTWARE\Microsoft\Windows\CurrentVersion\PrecisionTouchPad\Status";

        [DllImport("user32.dll", SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern UInt32 SendInput(UInt32 cInputs, INPUT[] pInputs, Int32 cbSize);

        [DllImport("advapi32.dll", SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern Int32 RegNotifyChangeKeyValue(IntPtr hKey, Boolean watchSubtree, RegNotifyChange notifyFilter, IntPtr hEvent, Boolean asynchronous);

        /// <summary>
        /// Builds six keyboard events: Ctrl, left Win and F24 down, then the same keys up in
        /// reverse order, sent in one SendInput call.
        /// </summary>
        public static void SendCtrlWinF24()
        {
            // SendInput needs the size of one INPUT structure as its last argument.
            int size = Marshal.SizeOf(new INPUT());
            INPUT[] inputArray = new INPUT[6];

            // Array elements start zeroed, so the three key-down entries leave dwFlags at 0, which
            // means a key press.
            inputArray[0].type = (uint)SendInputKeyboardType.INPUT_KEYBOARD;
            inputArray[0].ui.ki.wVk = ((UInt16)VKey.VK_CONTROL);

            inputArray[1].type = (uint)SendInputKeyboardType.INPUT_KEYBOARD;
            inputArray[1].ui.ki.wVk = ((UInt16)VKey.VK_LWIN);

            inputArray[2].type = (uint)SendInputKeyboardType.INPUT_KEYBOARD;
            inputArray[2].ui.ki.wVk = ((UInt16)VKey.VK_F24);

            inputArray[3].type = (uint)SendInputKeyboardType.INPUT_KEYBOARD;
            inputArray[3].ui.ki.wVk = ((UInt16)VKey.VK_F24);
            inputArray[3].ui.ki.dwFlags = (UInt32)KEYEVENTF.KEYEVENTF_KEYUP;

            inputArray[4].type = (uint)SendInputKeyboardType.INPUT_KEYBOARD;
            inputArray[4].ui.ki.wVk = ((UInt16)VKey.VK_LWIN);
            inputArray[4].ui.ki.dwFlags = (UInt32)KEYEVENTF.KEYEVENTF_KEYUP;

            inputArray[5].type = (uint)SendInputKeyboardType.INPUT_KEYBOARD;
            inputArray[5].ui.ki.wVk = ((UInt16)VKey.VK_CONTROL);
            inputArray[5].ui.ki.dwFlags = (UInt32)KEYEVENTF.KEYEVENTF_KEYUP;

            // The count of events sent is returned by SendInput but ignored here.
            SendInput(6, inputArray, size);
        }

        /// <summary>
        /// Returns the stored "Enabled" value as an int, or STATUS_FAILED when the key or the value
        /// is missing. Convert.ToInt32 throws if the stored value cannot be converted.
        /// </summary>
        public static int TouchPadStatus()
        {
            RegistryKey regKey = Registry.CurrentUser;
            RegistryKey regKeyTouchPad = regKey.OpenSubKey(keyPrecisionTouchPad, false);
            if (regKeyTouchPad == null)
            {
                regKey.Close();
                return ((int)PrecisionTouchPadStatus.STATUS_FAILED);
            }

            string AllowItems = "Enabled";
            object value = regKeyTouchPad.GetValue(AllowItems);
            if (value == null)
            {
                regKeyTouchPad.Close();
                regKey.Close();
                return ((int)PrecisionTouchPadStatus.STATUS_FAILED);
            }

            regKeyTouchPad.Close();
            regKey.Close();

            int status = Convert.ToInt32(value);
            return status;
        }

        /// <summary>
        /// Reads the non-public "hkey" SafeHandle field of RegistryKey by reflection. Any failure,
        /// including a null key, comes back as IntPtr.Zero instead of an exception.
        /// </summary>
        public static IntPtr GetRegistryKeyHandle(RegistryKey pRegistryKey)
        {
            try
            {
                Type type = Type.GetType(@"Microsoft.Win32.RegistryKey");
                FieldInfo fieldInfo = type?.GetField("hkey", BindingFlags.Instance | BindingFlags.NonPublic);
                SafeHandle theValue = (SafeHandle)fieldInfo?.GetValue(pRegistryKey);
                if (theValue != null)
                {
                    return theValue.DangerousGetHandle();
                }
                return IntPtr.Zero;
            }
            catch (Exception)
            {
                return IntPtr.Zero;
            }
        }

        /// <summary>
        /// Returns the subkey opened read-only, or null if it does not exist. The caller owns the
        /// returned key and must close it.
        /// </summary>
        public static RegistryKey RegOpenTouchPadKey()
        {
            RegistryKey regKey = Registry.CurrentUser;
            RegistryKey regKeyTouchPad = regKey.OpenSubKey(keyPrecisionTouchPad, false);
            regKey.Close();
            return regKeyTouchPad;
        }

        /// <summary>
        /// Passes the key handle and the event's raw handle straight to Win32.
        /// </summary>
        public static int RegNotifyTouchPadChangeKeyValue(RegistryKey regKeyTouchPad, EventWaitHandle ewh)
        {
            var intPtrRegistryKey = GetRegistryKeyHandle(regKeyTouchPad);
            // The subtree is watched for name, attribute, value and security changes. The final
            // true makes the call return immediately and signal the event later; the Win32 result
            // code is returned to the caller.
            return RegNotifyChangeKeyValue(intPtrRegistryKey, true,
                RegNotifyChange.Name |
                    RegNotifyChange.Attributes |
                    RegNotifyChange.LastSet |
                    RegNotifyChange.Security,
                ewh.SafeWaitHandle.DangerousGetHandle(), true);
        }
    }
}
