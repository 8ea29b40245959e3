/*
 * Holds the fixed values that the addin's native battery, energy-driver and registry code shares.
 * It covers Windows battery control codes and status flags, device access and transfer-method
 * bits, energy-driver control codes and event bits, registry access masks and predefined root
 * handles, and the registry key paths and value names the addin reads and writes. NativeAgent
 * compares device handles against InvalidHandleValue. ITSRegistryHelper opens the MMC and
 * power-slider keys defined here and reads their value names. Every member is a const, a static
 * readonly field or a get-only property, so nothing here changes at run time.
 */
using System;

namespace IdeaNotebookAddin
{
    /// <summary>
    /// A class includes all enum value should be used in product,
    /// Such as KeyboardCommon, IdeaPowerCommon, IdeaBatteryCommon and registry key
    /// </summary>
    public static class Const
    {
        #region battery related windows native function
        public const uint FileDeviceEnergydrv = 0x00008300;
        ///https://docs.microsoft.com/en-us/windows/win32/api/batclass/ns-batclass-_battery_write_status
        public const uint IoctlBase = 0x830;
        public const uint BatteryTagInvalid = 0;
        /// <summary>
        /// The literal 0x80000000 is a uint above Int32.MaxValue, so the cast needs unchecked to
        /// compile; the result is Int32.MinValue (-2147483648), a signed rate no real reading is
        /// expected to reach.
        /// </summary>
        public const Int32 BatteryUnknownRate = unchecked((Int32)0x80000000);
        /// <summary>
        /// Capacity, voltage, time and current use the all-ones uint (UInt32.MaxValue) as their
        /// "unknown" marker, so a raw reading must be compared with these before it is treated as a
        /// measurement.
        /// </summary>
        public const uint BatteryUnknownCapacity = 0xFFFFFFFF;
        public const uint BatteryUnknownVoltage = 0xFFFFFFFF;
        /// <summary>
        /// These two flags are separate high bits, so they can be OR'd into one capabilities word
        /// and tested independently with a bitwise AND.
        /// </summary>
        public const uint BatterySystemBattery = (0x80000000);
        public const uint BatteryCapacityRelative = (0x40000000);
        public const uint BatteryUnknownTime = (0xFFFFFFFF);
        public const uint BatteryUnknownCurrent = (0xFFFFFFFF);
        /// <summary>
        /// 0xFF is 255, outside the 0 to 100 range of a percentage, so it cannot be mistaken for a
        /// real charge level.
        /// </summary>
        public const uint BatteryUnknownPercent = (0xFF);
        /// <summary>
        /// Each power-state flag is a single bit (1, 2, 4, 8), so states combine: on line and
        /// charging gives 0x5, and (state &amp; BatteryCharging) != 0 tests one of them.
        /// </summary>
        public const uint BatteryPowerOnLine = (0x00000001);
        public const uint BatteryDischarging = (0x00000002);
        public const uint BatteryCharging = (0x00000004);
        public const uint BatteryCritical = (0x00000008);
        public const uint FileDeviceBattery = 0x00000029;

        /*https://docs.microsoft.com/en-us/windows/win32/fileio/file-access-rights-constants*/
        public const uint FileAnyAccess = 0x0000;
        /// <summary>
        /// Special access is defined as any access, so both leave the two access bits of a control
        /// code at 0.
        /// </summary>
        public const uint FileSpecialAccess = (FileAnyAccess);
        public const uint FileReadAccess = (0x0001);
        public const uint FileWriteAccess = (0x0002);

        /// <summary>
        /// https://docs.microsoft.com/en-us/windows/win32/devio/buffered-i-o
        /// </summary>
        public const uint MethodBuffered = 0;
        /// <summary>
        /// The four transfer methods 0 to 3 fill the low two bits of a control code exactly.
        /// </summary>
        public const uint MethodInDirect = 1;
        public const uint MethodOutDirect = 2;
        public const uint MethodNeither = 3;

        /// <summary>
        /// https://docs.microsoft.com/en-us/windows/win32/api/winioctl/ni-winioctl-ioctl_batt_query_tag
        /// </summary>
        public const uint IoctlBatteryQueryTag = 0x294040;
        /// <summary>
        /// The battery codes follow the standard CTL_CODE layout, built from the constants above:
        /// 0x294044 = (FileDeviceBattery 0x29 &lt;&lt; 16) | (FileReadAccess 1 &lt;&lt; 14) |
        /// (function 0x11 &lt;&lt; 2) | MethodBuffered 0. The query-tag code uses function 0x10 and
        /// the status code uses 0x13, so the three codes differ only in the function field.
        /// </summary>
        public const uint IoctlBatteryQueryInformation = 0x294044;
        public const uint IoctlBatteryQueryStatus = 0x29404c;

        /*BIOS energy driver common interface control codes*/
        public const uint IoctlEnergydrvControl = 0x831020C0;
        /// <summary>
        /// The energy-driver codes are complete literals, sent as they stand; none of them is
        /// computed from IoctlBase or from the method and access constants above.
        /// </summary>
        public const uint IoctlEnergydrvInfo = 0x831020C4;
        public const uint IoctlEnergydrvGetevent1 = 0x831020C8;
        public const uint IoctlRegisterEvent1 = 0x831020D4;
        public const uint IoctlEnergydrvDevinfo = 0x831020DC;
        public const uint IoctlPmdrvBatcontrol = 0x831020F8;
        public const uint IoctlEnergydrvAlscontrol = 0x831020E8;
        public const uint IoctlPmdrvBatteryversion = 0x83102120;
        public const uint IoctlEnergydrvGetevent3 = 0x83102124;
        public const uint IoctlRegisterEvent3 = 0x83102128;
        public const uint IoctlPmdrvSmartbattery = 0x8310212C;
        public const uint IoctlPmdrvIpmquerycapa = 0x83102130;
        public const uint IoctlPmdrvIpmgetinfo = 0x83102134;
        public const uint IoctlPmdrvBatteryinfogsbi = 0x83102138;//batt+pm
        public const uint IoctlEnergydrvKblccontrol = 0x83102144;
        public const uint IoctlEnergydrvKblrcontrol = 0x83102154;
        public const uint IoctlEnergydrvKblacontrol = 0x83102158;
        public const uint IoctlEnergydrvRegArmKblEvent = 0x83102160;
        public const uint IoctlEnergydrvUnRegArmKblEvent = 0x83102164;

        /// <summary>
        /// Some event bits share a value: General and KeybdledOld are both 0x0002, and
        /// BatteryOverTemp and Spdif are both 0x0020. A mask test on one of these bits alone
        /// matches both names.
        /// </summary>
        public const uint EnergyEventGeneral = 0x0002;
        public const uint EnergyEventKeybdled = 0x1000;
        public const uint EnergyEventKeybdledOld = 0x0002;
        public const uint EnergyEventBatteryOverTemp = 0x0020;
        public const uint EnergyEventBatteryReset = 0x0004;
        public const uint EnergyEventAdapter = 0x0008;
        public const uint EnergyEventSpdif = 0x0020;
        public const uint EnergyEventMic = 0x0100;

        /// <summary>
        /// Each on/off pair is 1 for on and 0 for off.
        /// </summary>
        public const uint BacklightOn = 0x00000001;
        public const uint BacklightOff = 0x00000000;
        public const uint FnlockOn = 0x00000001;
        public const uint FnlockOff = 0x00000000;
        public const uint TouchpadOn = 0x00000001;
        public const uint TouchpadOff = 0x00000000;
        ///<summary>
        ///https://docs.microsoft.com/en-us/windows/win32/fileio/file-security-and-access-rights
        /// Right to use the object for synchronization. 
        /// This enables a thread to wait until the object is in the signaled state. The handle must have been obtained with SYNCHRONIZE access.
        /// </summary>
        public const long Synchronize = (0x00100000L);
        /// <summary>
        /// Standard read, write and execute rights all equal ReadControl (0x20000). They are long,
        /// so they combine with Synchronize and the int key rights without casts.
        /// </summary>
        public const long ReadControl = (0x00020000L);//ReadControl
        public const long StandardRightsRead = ReadControl;
        public const long StandardRightsWrite = ReadControl;
        public const long StandardRightsExecute = ReadControl;
        /// <summary>
        /// StandardRightsAll (0x1F0000) includes the Synchronize bit 0x100000, which KeyAllAccess
        /// then clears.
        /// </summary>
        public const long StandardRightsAll = (0x001F0000L);
        public const long SpecificRightsAll = (0x0000FFFFL);

        ///https://docs.microsoft.com/en-us/windows/win32/sysinfo/registry-key-security-and-access-rights
        public const int KeyQueryValue = 0x0001;
        public const int KeySetValue = 0x0002;
        public const int KeyCreateSubKey = 0x0004;
        public const int KeyEnumerateSubKeys = 0x0008;
        public const int KeyNotify = 0x0010;
        public const int KeyCreateLink = 0x0020;
        /// <summary>
        /// Worked value: 0x20000 | 0x1 | 0x8 | 0x10 = 0x20019. Synchronize was never set, so the
        /// mask leaves 0x20019 unchanged.
        /// </summary>
        public const long KeyRead = ((StandardRightsRead |
                                      KeyQueryValue |
                                      KeyEnumerateSubKeys |
                                      KeyNotify)
                                      & (~Synchronize));
        /// <summary>
        /// Worked value: 0x20000 | 0x2 | 0x4 = 0x20006.
        /// </summary>
        public const long KeyWrite = ((StandardRightsWrite |
                                       KeySetValue |
                                       KeyCreateSubKey)
                                       & (~Synchronize));
        /// <summary>
        /// Worked value: 0x1F0000 | 0x3F = 0x1F003F, and clearing 0x100000 gives 0xF003F; here the
        /// mask does change the result.
        /// </summary>
        public const long KeyAllAccess = ((StandardRightsAll |
                                           KeyQueryValue |
                                           KeySetValue |
                                           KeyCreateSubKey |
                                           KeyEnumerateSubKeys |
                                           KeyNotify |
                                           KeyCreateLink)
                                          & (~Synchronize));

        /// <summary>
        /// These view flags are OR'd into a registry access mask to pick the 64-bit or 32-bit
        /// registry view; 0x100 and 0x200 do not overlap any of the key rights above.
        /// </summary>
        public const int KeyWow6464Key = 0x0100;
        public const int KeyWow6432Key = 0x0200;
        public const int RegOptionNonVolatile = 0x0;

        /// <summary>
        /// Win32 registry calls return 0 on success; RegQueryDwordValue tests its status against
        /// the literal 0.
        /// </summary>
        public const int ErrorSuccess = 0;
        public const int ErrorKeyDeleted = 1018;
        /// <summary>
        /// These are root names as text, separate from the HKEY handle values below.
        /// </summary>
        public const string ValueHkeyLocalMachine = "HKEY_LOCAL_MACHINE";
        public const string ValueHkeyCurrentUser = "HKEY_CURRENT_USER";

        /// <summary>
        /// The HKEY_CURRENT_USER registry key.
        /// </summary>
        public static readonly IntPtr HkeyCurrentUser = new IntPtr(unchecked((int)0x80000001));
        /// <summary>
        /// The uint value is cast to int first, so the IntPtr is sign-extended on 64-bit processes,
        /// matching how Windows defines its predefined root keys as a LONG widened to a handle.
        /// </summary>
        public static readonly IntPtr HkeyLocalMachine = new IntPtr(unchecked((int)0x80000002));

        /// <summary>
        /// Gets the invalid handle value. This is recognized by kernel32.
        /// </summary>
        public static IntPtr InvalidHandleValue { get; } = new IntPtr(-1);
        /// <summary>
        /// itsregistry.json related IC, for the value name registry under HKLM
        /// </summary>
        public const string KeyIntelligentCooling = @"SYSTEM\CurrentControlSet\Services\LITSSVC\LNBITS\IC";
        /// <summary>
        /// RegOpenItsKey opens this key read-only, and ValueCurrentSetting is read from it.
        /// </summary>
        public const string KeyIntelligentCoolingMmc = @"SYSTEM\CurrentControlSet\Services\LITSSVC\LNBITS\IC\MMC";
        /// <summary>
        /// RegOpenDispatcherKey opens this key read-only; the ITS_CurrentSetting,
        /// ITS_CurrentSettingV and ITS_SE_VantageSetting values are read from it.
        /// </summary>
        public const string KeyDispatcherPowerSlider = @"SYSTEM\CurrentControlSet\Services\EvritraProcessManagement\Performance\PowerSlider";
        public const string KeyIntelligentCoolingAutoDetect = @"SYSTEM\CurrentControlSet\Services\LITSSVC\LNBITS\IC\AUTODETECT";
        /// <summary>
        /// This string is KeyIntelligentCoolingMmc followed by \CurrentSetting, the same name as
        /// ValueCurrentSetting, so it joins a key path and a value name in one.
        /// </summary>
        public const string ValueIntelligentCoolingMmcCurrent =
                @"SYSTEM\CurrentControlSet\Services\LITSSVC\LNBITS\IC\MMC\CurrentSetting";
        //HPD
        public const string KeyHPD = @"SYSTEM\CurrentControlSet\Services\SmartSense\Parameters\HPD";

        public const string ValueSensorType = "SensorType";

        /// <summary>
        /// CurrentSetting is read under the MMC key, while the ITS_ names below are read under the
        /// power-slider key.
        /// </summary>
        public const string ValueCurrentSetting = "CurrentSetting";
        public const string ValueITSCurrentSetting = "ITS_CurrentSetting";
        public const string ValueITSCurrentSettingV = "ITS_CurrentSettingV";
        public const string ValueITSSEVantageSetting = "ITS_SE_VantageSetting";
        public const string ValueCurrentstate = "CurrentState";
        public const string ValueSessionLogonExecuted = "SessionLogonExecuted";

        /// <summary>
        /// IdeaNotebookPlugin data folder (for migrated registry)
        /// </summary>
        public const string KeyIdeaNotebookPlugin = @"SOFTWARE\Evritra\ImController\PluginData\IdeaNotebookPlugin";

        /// <summary>
        /// IdeaNotebookAddin registry data folder
        /// </summary>
        public const string KeyIdeaNotebookAddin = @"SOFTWARE\Evritra\VantageService\AddinData\IdeaNotebookAddin";

        /// <summary>
        /// These two paths are KeyIdeaNotebookPlugin and KeyIdeaNotebookAddin with
        /// BatWarranty\Toast appended.
        /// </summary>
        public const string KeyPluginBatWarrantyToast = @"SOFTWARE\Evritra\ImController\PluginData\IdeaNotebookPlugin\BatWarranty\Toast";
        public const string KeyAddinBatWarrantyToast = @"SOFTWARE\Evritra\VantageService\AddinData\IdeaNotebookAddin\BatWarranty\Toast";
        /// <summary>
        /// Both auto-transition values sit directly under KeyIdeaNotebookAddin in
        /// HKEY_CURRENT_USER, where RegRemoveItsAutoTransitionToastValues deletes them.
        /// </summary>
        public const string ValueItsAutoTransitionToastTimes = "ITSAutoTransitionToastTimes";
        public const string ValueItsAutoTransLastDisplayTime = "ITSATLastDisplayTime";
        public const string ValueBatWarrantyToastId = "Id";
        /// <summary>
        /// This value has the same name as ValueNightChargeToastLastDisplayTime; the two stay apart
        /// only because they are stored under different keys.
        /// </summary>
        public const string ValueBatWarrantyToastLastDisplayTime = "LastDisplayTime";
        public const string ValueRegistryMigrated = "RegistryMigrated";

        /// <summary>
        /// Battery system tray related
        /// </summary>
        public const string ValueBatteryChargeMode = "BatteryChargeMode";
        public const string ValueChargeModeSetByUser = "ChargeModeSetByUser";
        /// <summary>
        /// "OnReceivingEvents"
        /// </summary>
        public const string ValueReceiveEvents = "ImController.Privilege.ReceiveEvents";

        /// <summary>
        /// IdeaNotebook daily event name
        /// </summary>
        public const string InaDailyEventName = "IdeaNotebookAddinDailyEvent";

        /// <summary>
        /// Event name for night charge toast
        /// </summary>
        public const string NightChargeToastEventName = "NightChargeToastEvent";

        /// <summary>
        /// Serial number registry key
        /// </summary>
        public const string ValueSerialNumber = "SN";

        /// <summary>
        /// MTM registry key
        /// </summary>
        public const string ValueMtm = "MTM";

        /// <summary>
        /// SOH reg key
        /// </summary>
        public const string ValueSoh = "SOH";

        /// <summary>
        /// "DisableRandom"
        /// </summary>
        public const string ValueDisableRandom = "DisableRandom";

        /// <summary>
        /// "NeverCallApi"
        /// </summary>
        public const string ValueNeverCallApi = "NeverCallApi";

        /// <summary>
        /// This is a NightChargeToast subkey of KeyIdeaNotebookAddin.
        /// </summary>
        public const string KeyAddinNightCharge = @"SOFTWARE\Evritra\VantageService\AddinData\IdeaNotebookAddin\NightChargeToast";
        public const string ValueNeverPopNightChargeToast = "NeverPopNightChargeToast";
        public const string ValueNightChargeToastLastDisplayTime = "LastDisplayTime";
        public const string ValueNightChargeToastCounter = "ToastCounter";

        #endregion
    }
}
