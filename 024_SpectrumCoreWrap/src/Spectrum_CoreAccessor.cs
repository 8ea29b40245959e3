/*
 * Helpers wrap calls into Module1 from dotnetClassLibraryExport and map feature and trigger enum
 * values to and from the string keys used in settings. ResetDisplaySettings deletes two
 * ModeConfig.ini files, one under the user profile's OneDrive folder and one under local app data.
 * It then calls Module1.ahv and Module1.ahw and returns GetDisplaySettings().
 * GetUserAppliedSetting picks a request entry by key, and the name helpers supply the strings that
 * such keys hold.
 */
using System;
using System.IO;

namespace Spectrum_CoreWrap
{
    using dotnetClassLibraryExport;

    public partial class Spectrum_CoreAccessor
    {
        public Spectrum_CoreAccessor(): base()
        {
            try
            {
            }
            catch (Exception)
            {
            }
        }
        public static bool IsCapable()
        {
            // Any nonzero result from Module1.aie counts as capable; only zero gives false.
            return Module1.aie() != 0;
        }
        public static bool Upgrade()
        {
            return Module1.aia();
        }
        public static Spectrum.Contract.DisplaySettingsResponse ResetDisplaySettings()
        {
            String strEnergyConfig = "Evritra\\ImController\\PluginData\\EvritraSpectrumPlugin\\ModeConfig.ini";
            String strLocalAppDataConfigPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), strEnergyConfig);

            String strOnedriveConfig = "OneDrive\\Spectrum\\ModeConfig.ini";
            String strupgradeModeConfigPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), strOnedriveConfig);
            
            // Each file is deleted only if present, so a reset with neither file still reaches the
            // Module1 calls; File.Delete can still throw, for example on a locked file, and that
            // would skip them.
            if (File.Exists(strupgradeModeConfigPath))
            {
                File.Delete(strupgradeModeConfigPath);
            }
            if (File.Exists(strLocalAppDataConfigPath))
            {
                File.Delete(strLocalAppDataConfigPath);
            }

            // Both Module1 calls finish before GetDisplaySettings is called, so the settings are
            // read only after they run.
            Module1.ahv();
            Module1.ahw();
            return GetDisplaySettings();
        }

        /// <summary>
        /// Makes the same Module1.ahw call that ResetDisplaySettings makes as its last step before
        /// reading settings.
        /// </summary>
        public static void StartMoniotr()
        {
            Module1.ahw();
        }
        /// <summary>
        /// Returns the first item whose key equals strfeatureID by exact, case-sensitive string
        /// comparison. It returns null if the request, its List or its Items is null, or if no key
        /// matches. With duplicate keys, later items are never reached because of the break.
        /// </summary>
        static private Spectrum.Contract.Setting GetUserAppliedSetting(Spectrum.Contract.DisplaySettingsRequest _paramRequest, String strfeatureID)
        {
            Spectrum.Contract.Setting retSetting = null;
            if(null != _paramRequest 
                && null != _paramRequest.List 
                && null != _paramRequest.List.Items)
            {
                
                foreach(Spectrum.Contract.Setting oneSetting in _paramRequest.List.Items)
                {
                    if(oneSetting.key == strfeatureID)
                    {
                        retSetting = oneSetting;
                        break;
                    }
                }
            }

            return retSetting;
        }

        /// <summary>
        /// Enum values not listed fall through to the empty string.
        /// </summary>
        static private String getFeatureNameFromID(SpectrumFeatureID nFeatureID)
        {
            switch(nFeatureID)
            {
                case SpectrumFeatureID.eSF_TaskbarHide:
                    return "TaskbarHide";
                case SpectrumFeatureID.eSF_TaskbarDim:
                    return "TaskbarDimmer";
                case SpectrumFeatureID.eSF_BackGroundDim:
                    return "BackgroundDimmer";
                case SpectrumFeatureID.eSF_DisplayDim:
                    return "DisplayDimmer";
                case SpectrumFeatureID.eSF_ScreenOff:
                    return "DisplayOff";
                case SpectrumFeatureID.eSF_Gamut:
                    return "Gamut";
            }

            return "";
        }


        /// <summary>
        /// Values not listed give the empty string, which getTriggerIDFromName maps to eT_None.
        /// </summary>
        static private String getTriggerNameFromID(TriggerID nTriggerID)
        {
            switch (nTriggerID)
            {
                case TriggerID.eT_None:
                    return "None";
                case TriggerID.eT_Running:
                    return "Running";
                case TriggerID.eT_KMIdle:
                    return "KeyMouseIdle";
                case TriggerID.eT_KMIdleHalf:
                    return "KeyMouseIdleHalf";
                case TriggerID.eT_FullScreen:
                    return "CPUIdle";
            }

            return "";
        }
        /// <summary>
        /// Comparison is case-sensitive, and any unknown string, including null or "none", yields
        /// eT_None, the same as "None". For example "CPUIdle" gives eT_FullScreen, which
        /// getTriggerNameFromID turns back into "CPUIdle", so names round-trip.
        /// </summary>
        static private TriggerID getTriggerIDFromName(String strTriggerID)
        {
            if("None" == strTriggerID)
            {
                return TriggerID.eT_None;
            }
            else if ("Running" == strTriggerID)
            {
                return TriggerID.eT_Running;
            }
            else if ("KeyMouseIdle" == strTriggerID)
            {
                return TriggerID.eT_KMIdle;
            }
            else if ("KeyMouseIdleHalf" == strTriggerID)
            {
                return TriggerID.eT_KMIdleHalf;
            }
            else if ("CPUIdle" == strTriggerID)
            {
                return TriggerID.eT_FullScreen;
            }
            
            return TriggerID.eT_None;
        }
    }
}
