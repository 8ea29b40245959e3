/*
 * Works with the intelligent-cooling registry data through both managed and native calls. It
 * removes the auto-transition toast values from the addin's current-user key and cancels the
 * "ITSCurrentState" registry-change subscription. It also opens the MMC and power-slider keys in
 * HKEY_LOCAL_MACHINE read-only and hands out their raw handles. Callers then use those handles to
 * request a change notification on a wait handle, to read DWORD values through a two-call
 * RegQueryValueEx pattern, and to close the key. The opened RegistryKey objects are kept in static
 * properties, which keeps their handles reachable while the raw values are in use.
 */
using System;
using System.Threading;
using Evritra.VantageService.Utilities.EventHub;
using Evritra.VantageService.Utilities.EventHub.Subscription.SubArgs;
using Evritra.VantageService.Utilities.LogUtil;
using Microsoft.Win32;
using SmartInteractAddin.ContractHandlers.PrecisionTouchpad;

namespace IdeaNotebookAddin.ToastUtils
{
    /// <summary>
    /// A helper class for all IdeaNotebookAddin ITS registry related function
    /// </summary>
    public static class ITSRegistryHelper
    {
        /// <summary>
        /// MMC registry key object
        /// </summary>
        public static RegistryKey RegistryKeyMmc { get; set; }

        /// <summary>
        /// Power Slider registry key object
        /// </summary>
        public static RegistryKey RegistryKeyPowerSlider { get; set; }
        /// <summary>
        /// A missing key simply returns, and any exception is swallowed, so this method never
        /// throws.
        /// </summary>
        public static void RegRemoveItsAutoTransitionToastValues()
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(Const.KeyIdeaNotebookAddin, true))
                {
                    if (key == null)
                    {
                        return;
                    }

                    // Checking GetValue first matters because DeleteValue(name) throws
                    // ArgumentException for a value that does not exist.
                    if (key.GetValue(Const.ValueItsAutoTransitionToastTimes) != null)
                    {
                        key.DeleteValue(Const.ValueItsAutoTransitionToastTimes);
                    }

                    if (key.GetValue(Const.ValueItsAutoTransLastDisplayTime) != null)
                    {
                        key.DeleteValue(Const.ValueItsAutoTransLastDisplayTime);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// The subscription is identified only by its friendly name, and EventHelper's result is
        /// returned unchanged.
        /// </summary>
        public static int UnregisterITSRegistryChangeEvent()
        {
            RegistryChangeEventSubArgs subArgs = new RegistryChangeEventSubArgs();

            RegistryChangeSubscription subscription = new RegistryChangeSubscription
            {
                FriendlyName = "ITSCurrentState"
            };

            subArgs.Keys = new[] { subscription };
            LogUtil.Logger.Info("Opted out for ITS registry change event");
            return EventHelper.UnRegisterEvent(subArgs);
        }

        /// <summary>
        /// Returns the RegistryKey's internal handle, or IntPtr.Zero if the key does not exist or
        /// its handle cannot be read. The handle still belongs to RegistryKeyMmc.
        /// </summary>
        public static IntPtr RegOpenItsKey()
        {
            RegistryKeyMmc = Registry.LocalMachine.OpenSubKey(Const.KeyIntelligentCoolingMmc, false);
            if (RegistryKeyMmc != null)
            {
                return NativeHelper.GetRegistryKeyHandle(RegistryKeyMmc);
            }
            Registry.LocalMachine.Close();
            return IntPtr.Zero;
        }

        public static IntPtr RegOpenDispatcherKey()
        {
            RegistryKeyPowerSlider = Registry.LocalMachine.OpenSubKey(Const.KeyDispatcherPowerSlider, false);
            if (RegistryKeyPowerSlider != null)
            {
                return NativeHelper.GetRegistryKeyHandle(RegistryKeyPowerSlider);
            }
            Registry.LocalMachine.Close();
            return IntPtr.Zero;
        }

        /// <summary>
        /// The filter watches name, attribute, last-set and security changes, and watchSubtree
        /// covers subkeys. In asynchronous mode the call returns at once and signals ewh on the
        /// next change; each call arms a single notification, so a caller must call again after
        /// every signal to keep watching. The result is a Win32 status, 0 on success.
        /// </summary>
        public static int RegNotifyChangeKeyValue(IntPtr registryKey, EventWaitHandle ewh)
        {
            RegNotifyChange notifyFilter = RegNotifyChange.Name | RegNotifyChange.Attributes |
                                            RegNotifyChange.LastSet | RegNotifyChange.Security;
            return NativeHelper.RegNotifyChangeKeyValue(
                                                        registryKey,
                                                        true,
                                                        notifyFilter,
                                                        ewh.SafeWaitHandle.DangerousGetHandle(),
                                                        true
                                                        );
        }

        /// <summary>
        /// These four wrappers differ only in the value name they read.
        /// </summary>
        public static int? RegQueryItsCurrentSettingValueEx(IntPtr hKey)
        {
            return RegQueryDwordValue(hKey, Const.ValueCurrentSetting);
        }

        public static int? RegQueryDispatcherCurrentSettingValueEx(IntPtr hKey)
        {
            return RegQueryDwordValue(hKey, Const.ValueITSCurrentSetting);
        }

        public static int? RegQueryDispatcherCurrentSettingVValueEx(IntPtr hKey)
        {
            return RegQueryDwordValue(hKey, Const.ValueITSCurrentSettingV);
        }

        public static int? RegQueryDispatcherVantageSetting(IntPtr hKey)
        {
            return RegQueryDwordValue(hKey, Const.ValueITSSEVantageSetting);
        }

        public static int? RegQueryDwordValue(IntPtr hKey, string valueName)
        {
            IntPtr value = IntPtr.Zero;
            try
            {
                // The first call passes no buffer and a zero size, asking only for the data size;
                // for a DWORD, cbData becomes 4.
                int cbData = 0;
                RegistryValueKind lpType = RegistryValueKind.Unknown;
                NativeHelper.RegQueryValueEx(
                                            hKey,
                                            valueName,
                                            0,
                                            ref lpType,
                                            IntPtr.Zero,
                                            ref cbData);

                // If no size is reported, for example because the value does not exist, null is
                // returned before anything is allocated.
                if (cbData == 0)
                    return null;
                value = System.Runtime.InteropServices.Marshal.AllocHGlobal(cbData);

                uint rc = NativeHelper.RegQueryValueEx(
                                                    hKey,
                                                    valueName,
                                                    0,
                                                    ref lpType,
                                                    value,
                                                    ref cbData);

                // Any nonzero status gives null, including the case where the value grew between
                // the two calls.
                if (rc != 0)
                {
                    return null;
                }

                // Only REG_DWORD is accepted. A stored DWORD 2 returns 2, while a string or QWORD
                // with the same name returns null.
                switch (lpType)
                {
                    case RegistryValueKind.DWord:
                        // value is pointer to a Win32 DWORD. Marshal to a .NET Int32
                        return System.Runtime.InteropServices.Marshal.ReadInt32(value);
                }
                return null;
            }
            finally
            {
                // The finally block frees the buffer on every path after it was allocated,
                // including the early null returns.
                if (value != IntPtr.Zero)
                    System.Runtime.InteropServices.Marshal.FreeHGlobal(value);
            }
        }

        /// <summary>
        /// Returns the Win32 status of closing the key, 0 on success.
        /// </summary>
        public static int RegCloseKey(IntPtr hKey)
        {
            return NativeHelper.RegCloseKey(hKey);
        }

    }
}
