/*
 * Queries a color-manager service over RPC and adds at most one entry, the display color mode, to
 * a heartbeat feature map. GetFeatureMap times the work and passes a new dictionary to
 * GetFeatureState_Xrite. That method makes up to three requests in a fixed order: an ability
 * check, a details check, and then a state query. Each request runs only if the previous one
 * returned error code 0, a non-empty payload and the expected value. Any other answer ends the
 * chain early and leaves the map unchanged.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Newtonsoft.Json.Linq;
using GarneVel;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.LogUtil;


namespace SEHeartBeatAddin
{
    public class ColorAgent
    {
        /// <summary>
        /// Holds the single instance that GetInstance hands out; it stays null until the first call
        /// creates it.
        /// </summary>
        public static ColorAgent _instance = null;
        /// <summary>
        /// Lock object for GetInstance, so two threads calling it at the same moment still get the
        /// same instance.
        /// </summary>
        private static readonly Object _obj = new Object();

        public static ColorAgent GetInstance()
        {
            lock (_obj)
            {
                if (_instance == null)
                {
                    _instance = new ColorAgent();
                }
                return _instance;
            }
        }
        /// <summary>
        /// Builds a new dictionary on every call, so no entry from an earlier heartbeat carries
        /// over.
        /// </summary>
        public Dictionary<string, string> GetFeatureMap()
        {
            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();

            Dictionary<string, string> map = new Dictionary<string, string>();

            GetFeatureState_Xrite(ref map);

            stopWatch.Stop();
            // ElapsedMilliseconds is integer-divided by 1000, so the log shows whole seconds
            // rounded down: 1999 ms logs 0 and 2500 ms logs 2.
            Logger.Info(string.Format("---> Color Cost Time: {0}", (stopWatch.ElapsedMilliseconds / 1000)));
            return map;
        }
        /// <summary>
        /// Writes only the color-management key, and only when all three requests succeed. A new
        /// RpcClient is created on every call. The client and the first request are built before
        /// the try block, so an exception from them is not caught in this method.
        /// </summary>
        public void GetFeatureState_Xrite(ref Dictionary<string, string> map)
        {
            Logger.Info("=====> Start Xrite");
            RpcClient _client = new RpcClient("8EEFA2E8-D033-4A08-A484-139C0B09371D");
            //get ability
            Request request = new Request { Contract = "Vantage.SmartEngineColorManager", Command = "GetAbility" };
            try
            {
                String responseString = _client.MakeRequest(request.ToJson());
                Logger.Info("Xrite: Response: " + responseString);
                JObject stateJs = JObject.Parse(responseString);
                // A response without "errorcode" makes this throw; the catch below logs it and
                // returns with the map untouched.
                int errorCode = stateJs["errorcode"].ToObject<int>();

                // A nonzero error code stops the chain before any further request is sent.
                if (errorCode != 0)
                {
                    Logger.Info("Xrite GetAbility ErrorCode is " + errorCode + ", return"); 
                    return;
                }

                String payload = stateJs["payload"].ToString();
                // A missing payload key makes ToString throw, and the catch below logs it; an
                // empty payload returns with nothing added.
                if (String.IsNullOrEmpty(payload))
                {
                    Logger.Info("Xrite GetAbility payload is NULL");
                    return;
                }
				
                JObject payloadJs = JObject.Parse(payload);
                // Only an ability of exactly 1 goes on to the details request; 0 or any other
                // value returns with nothing added.
                int ability = payloadJs["ability"].ToObject<int>();
                if (ability != 1)
                {
                    Logger.Info("No Xrite Ability");
                    return;
                }

                request = new Request { Contract = "Vantage.SmartEngineColorManager", Command = "GetColorManagerDetails" };
                responseString = _client.MakeRequest(request.ToJson());
                stateJs = JObject.Parse(responseString);
                errorCode = stateJs["errorcode"].ToObject<int>();

                if (errorCode != 0)
                {
                    Logger.Info("GetColorManagerDetails ErrorCode is " + errorCode + ", return");
                    return;
                }

                payload = stateJs["payload"].ToString();
                if (String.IsNullOrEmpty(payload))
                {
                    Logger.Info("Xrite GetColorManagerDetails payload is NULL");
                    return;
                }
				
                payloadJs = JObject.Parse(payload);
                // ColorTypeDetail is read as a string of '0'/'1' characters; the code needs at
                // least three characters, or indexing throws IndexOutOfRangeException, which the
                // catch below logs.
                String multiscreen_ability_str = payloadJs["ColorTypeDetail"].ToObject<String>();
                //string -> binary -> int: "101" is binary of 5
                if (multiscreen_ability_str[2] == '1')
                {//MultiScreen
                    map["Features.HardwareSettings.Display.Colormanagement.Xrite"] = "Multiscreen";
                    Logger.Info("Xrite state: Multiscreen");
                    return;
                }
                

                request = new Request { Contract = "Vantage.SmartEngineColorManager", Command = "GetColorManagerState" };
                responseString = _client.MakeRequest(request.ToJson());
                stateJs = JObject.Parse(responseString);
                errorCode = stateJs["errorcode"].ToObject<int>();

                if (errorCode != 0)
                {
                    Logger.Info("GetColorManagerState ErrorCode is " + errorCode + ", return");
                    return;
                }

                payload = stateJs["payload"].ToString();
                if (String.IsNullOrEmpty(payload))
                {
                    Logger.Info("Xrite GetColorManagerState is NULL");
                    return;
                }
                
                // The state is read directly from the response's payload token as an int, not
                // parsed as a nested object like the earlier payloads. A non-numeric payload
                // throws, and the catch below logs it.
                int state_xrite = stateJs["payload"].ToObject<int>();
                // Codes 1 to 5 and 7 to 11 each set the key to a fixed label. Any other code, such
                // as 0 or 6, is only logged and leaves the map unchanged.
                if (state_xrite == 1)
                {//sRGB
                    map["Features.HardwareSettings.Display.Colormanagement.Xrite"] = "sRGB";
                    Logger.Info("Xrite state: sRGB");
                }
                else if (state_xrite == 2)
                {//AdobeRGB
                    map["Features.HardwareSettings.Display.Colormanagement.Xrite"] = "AdobeRGB";
                    Logger.Info("Xrite state: AdobeRGB");
                }
                else if (state_xrite == 3)
                {//P3
                    map["Features.HardwareSettings.Display.Colormanagement.Xrite"] = "P3";
                    Logger.Info("Xrite state: P3");
                }
                else if (state_xrite == 4)
                {//Default
                    map["Features.HardwareSettings.Display.Colormanagement.Xrite"] = "Default";
                    Logger.Info("Xrite state: Default");
                }
                else if (state_xrite == 5)
                {//Auto
                    map["Features.HardwareSettings.Display.Colormanagement.Xrite"] = "Auto";
                    Logger.Info("Xrite state: Auto");
                }
                else if (state_xrite == 7)
                {//Native
                    map["Features.HardwareSettings.Display.Colormanagement.Xrite"] = "Native";
                    Logger.Info("Xrite state: Native");
                }
                else if (state_xrite == 8)
                {//REC709
                    map["Features.HardwareSettings.Display.Colormanagement.Xrite"] = "REC709";
                    Logger.Info("Xrite state: REC709");
                }
                else if (state_xrite == 9)
                {//P3-DCI
                    map["Features.HardwareSettings.Display.Colormanagement.Xrite"] = "P3-DCI";
                    Logger.Info("Xrite state: P3-DCI");
                }
                else if (state_xrite == 10)
                {//Dicomdim
                    map["Features.HardwareSettings.Display.Colormanagement.Xrite"] = "Dicomdim";
                    Logger.Info("Xrite state: Dicomdim");
                }
                else if (state_xrite == 11)
                {//Dicomoffice
                    map["Features.HardwareSettings.Display.Colormanagement.Xrite"] = "Dicomoffice";
                    Logger.Info("Xrite state: Dicomoffice");
                }
                else
                {
                    Logger.Info("Xrite state Error! Not in range");
                }
            }
            catch (Exception e)
            {
                Logger.Info("Warning!!! Message: " + e.Message);
                return;
            }





        }
    }
}
