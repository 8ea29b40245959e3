/*
 * Lists the contract-name string and the command strings for keyboard lighting: ability, keyboard
 * info, profile, brightness, key-colour callbacks, logo status, lighting sync and power.
 */
namespace SmartDisplayAddin
{
    public class SmartLuminousNBContract
    {
        public const string ContractNameLNB = "Vantage.SmartLuminousNB";

        /// <summary>
        /// The value repeats Get even though the member is named GetAbility; use the string exactly
        /// as written.
        /// </summary>
        public const string GetAbility = "Get-GetAbility";

        // get keyboard info.
        public const string GetKbdBasicInfo = "Get-KbdBasicInfo";

        public const string GetProfileInfo = "Get-ProfileInfo";

        /// <summary>
        /// The member name and its value differ, so searching for the value text will not find this
        /// member by its name.
        /// </summary>
        public const string SetProfileInfo = "Set-LightingProfileDetails";

        public const string GetProfileIndex = "Get-LightingProfileIndex";

        public const string SetProfileIndex = "Set-LightingProfileIndex";

        public const string ResetProfile = "Set-ResetLightingProfile";

        public const string GetBrightnessLevel = "Get-BrightnessLevel";

        public const string SetBrightnessLevel = "Set-BrightnessLevel";

        public const string StartKeyColorsCallBack = "Set-StartCurKeysColorCallback";

        public const string StopKeyColorsCallBack = "Set-StopCurKeysColorCallback";

        public const string GetYLogoStatus = "Get-YLogoStatus";

        /// <summary>
        /// From here on the values drop the hyphenated form used above.
        /// </summary>
        public const string GetLightingSync = "GetLightingSync";

        public const string GetLightingSyncAbility = "GetLightingSyncAbility";

        public const string SetLightingSync = "SetLightingSync";

        public const string GetPower = "GetPower";
    }
}
