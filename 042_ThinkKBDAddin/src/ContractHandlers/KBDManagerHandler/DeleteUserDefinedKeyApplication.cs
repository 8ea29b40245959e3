using System;
using System.Linq;
using Evritra.VantageService.Utilities.Contract;
using Newtonsoft.Json;
using ThinkKBDAddin.PayloadTypes;
using ThinkKBDAddin.Entry.Agents;

namespace ThinkKBDAddin.ContractHandlers.KBDManagerHandler
{
    class DeleteUserDefinedKeyApplication
    {
        /// <summary>
        /// Removes the launch files listed (by file ID) in each key type's file list. The payload
        /// ErrorCode is "1" when one of them was not there.
        /// </summary>
        public static Response Handle(string payload, Action<Response> progressCallback = null)
        {
            int errCode = 0;
            KBDManagerSettingsRequest req = JsonConvert.DeserializeObject<KBDManagerSettingsRequest>(payload);

            foreach (UDKType udkType in req.UDKTypeList[0].Items)
            {
                string type = udkType.UDKSettingsList.FirstOrDefault()?.Items.Find(x => x.key == KBDManagerContractConstants.Get.UserDefinedKeyType)?.value;
                foreach (FileSetting file in udkType.UDKFileList.SelectMany(x => x.Items))
                {
                    if (!UserDefinedKeyAgent.Instance.DeleteLaunchFile(type, file.key))
                    {
                        errCode = 1;
                    }
                }
            }

            CommonResponse responseData = new CommonResponse();
            responseData.ErrorCode = errCode.ToString();
            responseData.RebootRequired = false;
            responseData.Result = string.Empty;

            return new Response() { Type = ResponseType.RESPONSE, Payload = responseData.ToJson(), ErrorCode = 0, ErrorDesc = "Success" };
        }
    }
}
