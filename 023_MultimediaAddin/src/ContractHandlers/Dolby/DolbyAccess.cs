using Evritra.VantageService.Utilities.LogUtil;
using System.Collections.Generic;

namespace MultimediaAddin.ContractHandlers.Dolby
{
    /// <summary>
    /// Dolby audio profile: the driver tool's "db" (Dolby add-on present) and "pwr" (profile on)
    /// features, and the companion app's per-user values under the Dolby key.
    /// </summary>
    public class DolbyAccess
    {
        public const string RegPath = @"Software\Evritra\VantageService\AddinData\MultimediaAddin\Dolby";

        private static readonly DolbyAccess _instance = new DolbyAccess();

        public static DolbyAccess GetInstance()
        {
            return _instance;
        }

        public bool IsDolbyAudioProfile()
        {
            return MainEntry.Entry("audio", "db get") > 0;
        }

        public Dictionary<string, string> GetState()
        {
            return new Dictionary<string, string>
            {
                { "IsAudioProfileEnabled", (MainEntry.Entry("audio", "pwr get") > 0).ToString() },
                { "ECourseStatus", CommonRequest.ReadRegDword(RegPath, "ECourseStatus").ToString() },
                { "VoIPStatus", CommonRequest.ReadRegDword(RegPath, "VoIPEnabled").ToString() },
            };
        }

        public void SetState(string key, string value)
        {
            if (key == "IsAudioProfileEnabled")
            {
                MainEntry.Entry("audio", "pwr set " + (value.ToLower() == "true" ? "1" : "0"));
            }
            else
            {
                CommonRequest.WriteRegDword(RegPath, key == "VoIPStatus" ? "VoIPEnabled" : key, int.Parse(value));
            }
        }

        public bool GetDolbyConnectionFlag()
        {
            return CommonRequest.ReadRegBool(RegPath, "DolbyConnection");
        }

        public void SetDolbyConnectionFlag(bool value)
        {
            CommonRequest.WriteRegBool(RegPath, "DolbyConnection", value);
        }

        public void AppUninstall()
        {
            LogUtil.Logger.Info("Dolby AppUninstall");
            CommonRequest.RemoveFeatureRegKey();
            SetDolbyConnectionFlag(false);
        }
    }
}
