using Evritra.VantageService.Utilities.EventHub.EventArgs;
using Microsoft.Win32;
using System;
using System.Runtime.InteropServices;

namespace SmartColorAddin.ContractHandlers
{
    /// <summary>
    /// Keeps the colour mode of the panel (sRGB 1, AdobeRGB 2, P3 3, Default 4, Auto 5) in the add-in's
    /// registry data and applies it through the panel's ACM.dll; monitor, power and session events are
    /// merged (EventMerge) into one re-apply of the saved mode.
    /// </summary>
    class SmartColorManagerAgent
    {
        private const string NativeDllName = "ACM.dll";
        [DllImport(NativeDllName, EntryPoint = "GetAbility")]
        private static extern bool AcmGetAbility();
        [DllImport(NativeDllName, EntryPoint = "GetACMStatus")]
        private static extern bool AcmGetStatus();
        [DllImport(NativeDllName, EntryPoint = "SetACMStatus")]
        private static extern void AcmSetStatus(bool state);
        [DllImport(NativeDllName, EntryPoint = "GetIs24H2OrLater")]
        private static extern UInt64 AcmGetIs24H2OrLater();

        public const int AutoColor = 5;
        public const int DefaultColor = 4;
        const string ConfigPath = @"SOFTWARE\Evritra\VantageService\AddinData\SmartColorAddin\ColorManager";
        const string StateProperty = "ColorManagerState";
        const string SceneProperty = "ColorManagerScene";

        private static readonly Lazy<SmartColorManagerAgent> _instance =
            new Lazy<SmartColorManagerAgent>(() => new SmartColorManagerAgent());

        public static SmartColorManagerAgent GetInstance()
        {
            return _instance.Value;
        }

        private bool _externalMonitor = false;
        private readonly Action<int> _syncCallback;

        private SmartColorManagerAgent()
        {
            _syncCallback = SyncColor;
            EventMerge.GetInstance().RegisteryCallback(_syncCallback);
        }

        public int GetAbility()
        {
            try
            {
                return AcmGetAbility() ? 1 : 0;
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("ACM GetAbility failed:" + ex.Message);
                return 0;
            }
        }

        public bool GetIs24H2OrLater()
        {
            try
            {
                return AcmGetIs24H2OrLater() == 1;
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("ACM GetIs24H2OrLater failed:" + ex.Message);
                return false;
            }
        }

        public int GetState()
        {
            try
            {
                if (GetAbility() == 1 && AcmGetStatus())
                    return AutoColor;
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("ACM GetACMStatus failed:" + ex.Message);
            }
            return ReadValue(StateProperty, DefaultColor);
        }

        public bool SetState(int state)
        {
            if (state < 1 || state > AutoColor || (state == AutoColor && GetAbility() != 1))
                return false;
            ApplyAcm(state == AutoColor);
            return WriteValue(StateProperty, state);
        }

        public bool SetStateByScene(int scene)
        {
            return WriteValue(SceneProperty, scene) && SetState(scene);
        }

        public int GetColorType()
        {
            return ReadValue(SceneProperty, ReadValue(StateProperty, DefaultColor));
        }

        /// <summary>"ColorTypeDetail": three '0'/'1' flags: internal panel, external monitor, multiscreen.</summary>
        public string GetDetails()
        {
            string multi = _externalMonitor ? "1" : "0";
            return $@"{{""ColorTypeDetail"":""{GetAbility()}{multi}{multi}""}}";
        }

        public void ACDCChange(Event e)
        {
            LogUtil.Logger.Info("ACDCChange: " + e.EventArgs);
            SyncColor((int)AddinArrivalDetectionEventEnum.PowerEvent);
        }

        public void InternalMonitorColorProfileChange()
        {
            int state = GetState();
            LogUtil.Logger.Info("Internal colour profile changed, state " + state);
            WriteValue(StateProperty, state);
        }

        public void OnMultipleMonitorColorSync(int eventType, bool highLevelEvent)
        {
            if (eventType == (int)AddinArrivalDetectionEventEnum.Arrival)
                _externalMonitor = true;
            if (eventType == (int)AddinArrivalDetectionEventEnum.Leave)
                _externalMonitor = false;
            EventMerge.GetInstance().AddEvent(eventType, highLevelEvent);
        }

        public void Reset()
        {
            ApplyAcm(false);
            WriteValue(StateProperty, DefaultColor);
            WriteValue(SceneProperty, DefaultColor);
        }

        private void SyncColor(int eventType)
        {
            int state = ReadValue(StateProperty, DefaultColor);
            LogUtil.Logger.Info($"SyncColor event:{eventType} state:{state}");
            ApplyAcm(state == AutoColor);
        }

        private void ApplyAcm(bool on)
        {
            try
            {
                AcmSetStatus(on);
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("ACM SetACMStatus failed:" + ex.Message);
            }
        }

        private static int ReadValue(string name, int def)
        {
            try
            {
                using (RegistryKey configKey = Registry.CurrentUser.OpenSubKey(ConfigPath))
                {
                    if (configKey != null)
                        return (int)configKey.GetValue(name, def);
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("get reg value failed:" + ex.Message);
            }
            return def;
        }

        private static bool WriteValue(string name, int value)
        {
            try
            {
                using (RegistryKey configKey = Registry.CurrentUser.CreateSubKey(ConfigPath))
                {
                    configKey.SetValue(name, value);
                }
                return true;
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("set reg value failed:" + ex.Message);
                return false;
            }
        }
    }
}
