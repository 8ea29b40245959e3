/*
 * Contract handlers for adaptive refresh rate requests; each takes a payload and a progress
 * callback and returns a final Response with error code 0. Ability queries return a fixed JSON
 * string on devices whose SMBIOS family contains a listed name. On other devices they ask the
 * native plugin through the SEARRAgent singleton. Get and set requests always go to SEARRAgent,
 * and the set payload is passed on unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.LogUtil;
using Evritra.VantageService.Utilities.DeviceInformation;


namespace SmartDisplayAddin.ContractHandlers
{
    public class SEARRResponder
    {
        /// <summary>
        /// Lower-case substrings, matched against the lower-cased SMBIOS family, so matching
        /// ignores case and accepts any family that contains one.
        /// </summary>
        static HashSet<string> _includeFamily = new HashSet<string> { "legion","loq","g5000" };

        ~SEARRResponder()
        {

        }
        /// <summary>
        /// On listed families the fixed string is returned and SEARRAgent.GetInstance is never
        /// called, so this call does not create the agent or register with the library.
        /// </summary>
        public static Response GetAbility(string payload, Action<Response> reportProgress)
        {
            LogUtil.Logger.Info("GetAbility command ");
            bool ret = SEARRResponder.IsGamingMachine();
            string jsonString = string.Empty;
            if (ret)
            {
                jsonString = @"{""ability"":0,""id"":""F2004"",""items"":{""F2004"":0},""plugin"":""adaptiverereshrate""}";
            }
            else
            {
                jsonString = SEARRAgent.GetInstance().GetAbility();
            }
            Response response = new Response { ErrorCode = 0, ErrorDesc = "Succeed", Payload = jsonString, Type = ResponseType.Final };
            LogUtil.Logger.Info(response.Payload);
            return response;
        }
        // Gets Adaptive Refresh Rate mode
        public static Response get_arr(string payload, Action<Response> reportProgress)
        {
            LogUtil.Logger.Info("GetARRState command ");
            string jsonString = SEARRAgent.GetInstance().GetARRState();
            Response response = new Response { ErrorCode = 0, ErrorDesc = "Succeed", Payload = jsonString, Type = ResponseType.Final };
            LogUtil.Logger.Info(response.Payload);
            return response;
        }
        // Sets Adaptive Refresh Rate mode
        public static Response set_arr(string payload, Action<Response> reportProgress)
        {
            //{"F2004":{"F2004":1}}
            LogUtil.Logger.Info("SetARRState command ");
            // The payload reaches the library unchanged, so it must already be the JSON body the
            // plugin expects, shaped like the one in the comment above.
            string jsonString = SEARRAgent.GetInstance().SetARRState(payload);
            Response response = new Response { ErrorCode = 0, ErrorDesc = "Succeed", Payload = jsonString, Type = ResponseType.Final };
            LogUtil.Logger.Info(response.Payload);
            return response;
        }

        /// <summary>
        /// Returns true at the first set entry found anywhere in the lower-cased family text and
        /// logs the family in both outcomes; an empty family matches nothing and returns false.
        /// </summary>
        public static bool IsGamingMachine()
        {
            string lowerCaseSystemFamily = Device.Smbios.Family.ToString().ToLower();
            foreach (String familyPartNumber in _includeFamily)
            {
                if (lowerCaseSystemFamily.Contains(familyPartNumber))
                {
                    LogUtil.Logger.Info(String.Format("Device family: {0}, In the whitelist", lowerCaseSystemFamily));
                    return true;
                }
            }
            LogUtil.Logger.Info(String.Format("Device Family : {0}, Not on the whitelist.", lowerCaseSystemFamily));
            return false;
        }


    }

}
