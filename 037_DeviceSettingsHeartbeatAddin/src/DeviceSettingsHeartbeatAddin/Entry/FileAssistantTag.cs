using System;
using GarneVel;
using Microsoft.Win32;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Contract;
using DeviceSettingsHeartbeatAddin.Model;

namespace DeviceSettingsHeartbeatAddin.Entry
{
    /// <summary>
    /// The FileAssistant tag: a value "FileAssistantTag" = "1" under the add-in's own registry key
    /// (HKCU), which the apps read to show the File Assistant entry. The contract sets and deletes
    /// it; the scheduler and session events set or delete it from the device filter's hypothesis.
    /// </summary>
    public static class FileAssistantTag
    {
        public const string REGVAL_FILE_ASSISTANT_TAG = "FileAssistantTag";
        public const string HypothesisName = "HypothesisGroups.FileAssistant";

        public static Response EnableFileAssitantTagHandler(string payload, Action<Response> progressCallback = null)
        {
            using (var regkey = Registry.CurrentUser.CreateSubKey(Helper.REGKEY_HEARTBEAT_ADDIN))
            {
                regkey.SetValue(REGVAL_FILE_ASSISTANT_TAG, "1", RegistryValueKind.String);
            }
            LogUtil.Logger.Info("FileAssistantTag enabled");
            return new Response { ErrorCode = 0, Payload = "{\"FileAssistantTag\":true}", Type = ResponseType.Result };
        }

        public static Response DeleteFileAssitantTagHandler(string payload, Action<Response> progressCallback = null)
        {
            using (var regkey = Registry.CurrentUser.OpenSubKey(Helper.REGKEY_HEARTBEAT_ADDIN, true))
            {
                regkey?.DeleteValue(REGVAL_FILE_ASSISTANT_TAG, false);
            }
            LogUtil.Logger.Info("FileAssistantTag deleted");
            return new Response { ErrorCode = 0, Payload = "{\"FileAssistantTag\":false}", Type = ResponseType.Result };
        }

        /// <summary>
        /// Asks the device filter whether the FileAssistant hypothesis holds; true sets the tag,
        /// false deletes it, and no answer leaves it as it is.
        /// </summary>
        public static void UpdateFileAssistantTagByHypothesis()
        {
            try
            {
                var request = new Request { Contract = "Utilities.DeviceFilter", Command = "calc", Payload = "{\"var\": \"" + HypothesisName + "\"}" };
                string result = new RpcClient("8EEFA2E8-D033-4A08-A484-139C0B09371D").MakeRequest(request.ToJson());
                var filter = DevFilterResponse.FromJson(Response.FromJson(result).Payload);
                if (filter?.Result != null && bool.TryParse(filter.Result.ToString(), out bool enabled))
                {
                    if (enabled)
                    {
                        EnableFileAssitantTagHandler(null);
                    }
                    else
                    {
                        DeleteFileAssitantTagHandler(null);
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Info("UpdateFileAssistantTagByHypothesis: " + ex.Message);
            }
        }
    }
}
