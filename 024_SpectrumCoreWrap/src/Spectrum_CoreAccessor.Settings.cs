using System;
using System.Collections.Generic;

namespace Spectrum_CoreWrap
{
    using dotnetClassLibraryExport;

    /// <summary>
    /// The rest of the accessor: the settings, on-state and panel calls, mapping the contract's
    /// names to the engine's feature and trigger ids.
    /// </summary>
    public partial class Spectrum_CoreAccessor
    {
        public static bool IsTurnedOn(ref int taskbarId, ref int backgroundId, ref int displayId)
        {
            // A dimmer is on while it is enabled with a trigger; its id is that trigger's id.
            taskbarId = GetDimmerId(SpectrumFeatureID.eSF_TaskbarDim);
            backgroundId = GetDimmerId(SpectrumFeatureID.eSF_BackGroundDim);
            displayId = GetDimmerId(SpectrumFeatureID.eSF_DisplayDim);
            return taskbarId != 0 || backgroundId != 0 || displayId != 0;
        }

        public static Spectrum.Contract.DisplaySettingsResponse GetDisplaySettings()
        {
            Spectrum.Contract.DisplaySettingsResponse response = new Spectrum.Contract.DisplaySettingsResponse();
            response.List = new Spectrum.Contract.SettingList();
            foreach (SpectrumFeatureID featureID in Enum.GetValues(typeof(SpectrumFeatureID)))
            {
                int error = Module1.GetFeature(featureID, out bool enabled, out string value, out int timer, out TriggerID triggerID);
                response.List.Items.Add(new Spectrum.Contract.Setting
                {
                    key = getFeatureNameFromID(featureID),
                    value = value,
                    enabled = enabled.ToString(),
                    timer = timer.ToString(),
                    trigger = getTriggerNameFromID(triggerID),
                    errorCode = error.ToString()
                });
            }
            return response;
        }

        public static Spectrum.Contract.CommonResponse SetDisplaySettings(Spectrum.Contract.DisplaySettingsRequest _paramRequest)
        {
            int firstError = 0;
            foreach (SpectrumFeatureID featureID in Enum.GetValues(typeof(SpectrumFeatureID)))
            {
                Spectrum.Contract.Setting setting = GetUserAppliedSetting(_paramRequest, getFeatureNameFromID(featureID));
                if (null == setting)
                {
                    continue;
                }
                bool.TryParse(setting.enabled, out bool enabled);
                int.TryParse(setting.timer, out int timer);
                int error = Module1.SetFeature(featureID, enabled, setting.value, timer, getTriggerIDFromName(setting.trigger));
                if (firstError == 0)
                {
                    firstError = error;
                }
            }
            return new Spectrum.Contract.CommonResponse { ErrorCode = firstError.ToString() };
        }

        public static void GetPanelInfoAndBiosHeader(List<string> panelInfos, ref string biosHeader)
        {
            panelInfos.AddRange(Module1.GetPanelIds());
            biosHeader = Module1.GetBiosHeader() ?? string.Empty;
        }

        public static void SetPanelInfos(List<string> panelInfos)
        {
            Module1.SetPanelIds(panelInfos);
        }

        static private int GetDimmerId(SpectrumFeatureID featureID)
        {
            Module1.GetFeature(featureID, out bool enabled, out string value, out int timer, out TriggerID triggerID);
            return enabled ? (int)triggerID : 0;
        }
    }
}
