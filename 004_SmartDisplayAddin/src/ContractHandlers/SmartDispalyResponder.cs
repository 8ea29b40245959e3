/*
 * Answers the add-in's display contract commands. Each public static method reads its request
 * payload, queries or drives the super-resolution, overclock, lighting and other feature agents,
 * and builds a completed response with ErrorCode Success. That response's payload is plain text or
 * a JSON string made by interpolation. The first command that calls GetInstance on SmartOCAgent or
 * SmartSuperResolutionAgent creates that agent, which loads and initializes its native plug-in.
 * SRStatus and OCStatus hold the last feature states these commands saw, and several commands also
 * report ON for state 2 or OFF for state 1 to AddinStatusMgr.
 */
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SmartDisplayAddin.AddinStatusMgrHandlers;
using System;
using System.Runtime.InteropServices;
using static System.Net.Mime.MediaTypeNames;

namespace SmartDisplayAddin.ContractHandlers
{
    public class SmartDispalyResponder
    {
        /// <summary>
        /// Last known super-resolution state shared by all commands. GetAbility sets it to 1 when
        /// the ability is present and to 2 when the plug-in state is 2. SetSRState writes 1, 2 or
        /// 100, and GetSRState copies a plug-in state of 1 or 2.
        /// </summary>
        public static int SRStatus;
        /// <summary>
        /// Last known overclock state. GetAbility only ever raises it to 2 and SetOCState writes 2
        /// or 1. GetOCState overwrites it with the plug-in state, or with 0 when the ability is not
        /// 1.
        /// </summary>
        public static int OCStatus;


        /// <summary>
        /// Builds the capability summary and ignores the payload. Ability checks become 0/1 fields,
        /// while the SR and OC fields carry the plug-in's current state instead. A state of 2 is
        /// also pushed to SRStatus/OCStatus and reported ON to AddinStatusMgr.
        /// </summary>
        public static Response GetAbility(string payload, Action<Response> progressCallback)
        {
            LogUtil.Logger.Info($"GetAbility command ");
           
            var response = new Response()
            {
                ErrorCode = (int)ErrorCode.Success,
                ErrorDesc = "Succeed",
                Payload = string.Empty,
                Type = ResponseType.Completed
            };

            int adaptiveDisplayAbility = 0;
            int autoBrightnessAbility = 0;
            int colorTempAbility = 0;
            int superResolutionAbility = 0;
            int ocAbility = 0;
            bool luminousAbility = false;
            // Only an X64 process queries the feature agents. On any other architecture every
            // ability stays 0 or false, so only isPower, from the try block below, can differ from
            // 0.
            if (RuntimeInformation.ProcessArchitecture.ToString() == "X64")
            {
                adaptiveDisplayAbility = SmartAutoBrightnessAgent.GetInstance().GetAbility();
                autoBrightnessAbility = SmartAutoBrightnessAgent.GetInstance().GetAutoBrightnessAbility();
                colorTempAbility = SmartAutoBrightnessAgent.GetInstance().GetColorTempAbility();
                superResolutionAbility = SmartSuperResolutionAgent.GetInstance().GetAbility();
                ocAbility = SmartOCAgent.GetInstance().GetAbility();
                luminousAbility = SELuminousAgent.GetInstance().GetAbility();
            }

            // Kept as a string and interpolated unquoted, so the JSON receives the number 0 or 1.
            string Lighting = "0";
            if (luminousAbility)
            {
                Lighting = "1";
            }

            // Each of these flag fields becomes 1 only when its ability value is exactly 1; any
            // other value the agent returns maps to 0.
            int F2005status = 0;
            if (adaptiveDisplayAbility == 1)
            {
                F2005status = 1;
            }

            int F2007status = 0;

            if (autoBrightnessAbility == 1)
            {
                F2007status = 1;
            }
            int F2008status = 0;

            if (colorTempAbility == 1)
            {
                F2008status = 1;
            }
            int F2001status = 0;
            // Unlike the flag fields, F2001 carries the plug-in's SR state, which can be 2.
            // SRStatus is set to 1 here and raised to 2 further down when that state is 2.
            if (superResolutionAbility == 1)
            {
                F2001status = SmartSuperResolutionAgent.GetInstance().GetSRState();
                SRStatus = 1;
            }
            int F1003status = 0;
            if (ocAbility == 1)
            {
                F1003status = SmartOCAgent.GetInstance().GetOCState();
            }
            int ability = 0;
            // The summary ability counts only adaptive display, super resolution and overclock;
            // auto brightness, color temperature and lighting never set it.
            if (adaptiveDisplayAbility == 1 || superResolutionAbility == 1 || ocAbility == 1)
            {
                ability = 1;
            }
            int isPower = 0;
            // A non-X64 process loads the arm64 plug-in; a plug-in that did not load leaves
            // isPower 0 instead of failing the whole query.
            try
            {
                if(SmartOCAgent.GetInstance().IsXPowerMachine())
                {
                    isPower = 1;
                }
            }
            catch (System.Exception ex)
            {
                LogUtil.Logger.Info("IsXPowerMachine Exception " + ex.Message);
            }
            if (F2001status == 2)
            {
                SRStatus = 2;
            }
            if (F1003status == 2)
            {
                OCStatus = 2;
            }
            LogUtil.Logger.Info($"adaptiveDisplayAbility: {adaptiveDisplayAbility}, ocAbility: {ocAbility}");
            LogUtil.Logger.Info($"superResolutionStatus: {F2001status}, ocAbilityStatus: {F1003status}, lightingFeature: {luminousAbility}");
            // Keep-alive is requested only when the lighting feature is present; its result is
            // logged and does not change the response.
            if (luminousAbility)
            {

                Evritra.VantageService.Utilities.Addin.AddinEnvironment.Setup("SmartDisplayAddin");
                bool bsuccess = Evritra.VantageService.Utilities.Addin.AddinEnvironment.RequestKeepAlive();
                LogUtil.Logger.Info("RequestKeepAlive "+ bsuccess); 
            }
            // Example: superResolutionAbility 1 with GetSRState returning 2 gives F2001 2,
            // SRStatus 2 and an ON report here. With state 1 nothing is reported to
            // AddinStatusMgr.
            if (F2001status == 2)
            {
                AddinStatusMgr.Instance.StatusChangeEffectOnAddin(FeatureCode.SuperResolution, AddinRequest.ON);
            }
            if (F1003status == 2)
            {
                AddinStatusMgr.Instance.StatusChangeEffectOnAddin(FeatureCode.OverClock, AddinRequest.ON); 
            }
            // Doubled braces emit literal braces. With only super resolution present in state 2
            // and IsXPowerMachine false, this gives
            // {"ability":1,"F2005":0,"F2007":0,"F2008":0,"F2001":2,"F1003":0,"Lighting":0,"isPower":0}.
            response.Payload = $"{{\"ability\":{ability},\"F2005\":{F2005status},\"F2007\":{F2007status},\"F2008\":{F2008status},\"F2001\":{F2001status},\"F1003\":{F1003status},\"Lighting\":{Lighting},\"isPower\":{isPower}}}";

            LogUtil.Logger.Info($"{response.Payload}");

            return response;
        }

        /// <summary>
        /// Accepts only the exact strings "1", "2" or "100", and sets SRStatus before the plug-in
        /// call. A 2 reports ON and a 1 reports OFF to AddinStatusMgr, while 100 reaches the
        /// plug-in with no report. Any other payload, null included, changes nothing, yet the
        /// response is still Success with payload "true".
        /// </summary>
        public static Response SetSRState(string payload, Action<Response> progressCallback)
        {
            LogUtil.Logger.Info($"SetSRState command ");

            if (payload == "1")
            {
                SRStatus = 1;
                SmartSuperResolutionAgent.GetInstance().SetSRState(1);
                AddinStatusMgr.Instance.StatusChangeEffectOnAddin(FeatureCode.SuperResolution, AddinRequest.OFF);
            }
            else if (payload == "2")
            {
                SRStatus = 2;
                SmartSuperResolutionAgent.GetInstance().SetSRState(2);
                AddinStatusMgr.Instance.StatusChangeEffectOnAddin(FeatureCode.SuperResolution, AddinRequest.ON);
            }
            else if (payload == "100")
            {
                SRStatus = 100;
                SmartSuperResolutionAgent.GetInstance().SetSRState(100);
            }
            LogUtil.Logger.Info(payload);

            return new Response()
            {
                ErrorCode = (int)ErrorCode.Success,
                ErrorDesc = "Succeed",
                Payload = $"true",
                Type = ResponseType.Completed
            };
        }
        /// <summary>
        /// Ignores the payload. Returns "0" without the ability, or "2" or "1" when the plug-in
        /// state is 2 or 1, copying that state into SRStatus. Any other state returns "3" and
        /// leaves SRStatus as it was.
        /// </summary>
        public static Response GetSRState(string payload, Action<Response> progressCallback)
        {
            LogUtil.Logger.Info($"GetSRState ");
            int superResolutionAbility;

            superResolutionAbility = SmartSuperResolutionAgent.GetInstance().GetAbility();

            var response = new Response()
            {
                ErrorCode = (int)ErrorCode.Success,
                ErrorDesc = "Succeed",
                Payload = string.Empty,
                Type = ResponseType.Completed
            };

            if (superResolutionAbility != 1)
            {
                response.Payload = $"0";
            }
            else
            {
                int status = SmartSuperResolutionAgent.GetInstance().GetSRState();
                if (status == 2)
                {
                    response.Payload = $"2";
                    SRStatus = 2;
                }
                else if (status == 1)
                {
                    response.Payload = $"1";
                    SRStatus = 1;
                }
                else
                {
                    response.Payload = $"3";
                }
            }
            LogUtil.Logger.Info($"{response.Payload}");

            return response;
        }

        /// <summary>
        /// Expects a JSON object with F1003, gpu and vram, each read via ToString and
        /// Convert.ToInt32, so both 2 and "2" parse. Example: {"F1003":2,"gpu":100,"vram":50} calls
        /// the plug-in with (2, 100, 50), sets OCStatus to 2 and reports ON.
        /// </summary>
        public static Response SetOCState(string payload, Action<Response> progressCallback)
        {
            LogUtil.Logger.Info($"SetOCState ");
 
            try
            {
                // A payload that is not a JSON object fails this cast, and a missing key yields a
                // null token whose ToString throws. Either way the catch below only logs, the
                // plug-in is not called, and the response is still "true".
                JObject json = (JObject)JsonConvert.DeserializeObject(payload);
                string data = json["F1003"].ToString();
                string gpu = json["gpu"].ToString();
                string vram = json["vram"].ToString();
                int iData = Convert.ToInt32(data);
                int igpu = Convert.ToInt32(gpu);
                int ivram = Convert.ToInt32(vram);
                SmartOCAgent.GetInstance().SetOCState(iData, igpu, ivram);
                // Status changes only after the plug-in call returns, and only for modes 2 and 1.
                // Any other mode reaches the plug-in but leaves OCStatus and AddinStatusMgr
                // untouched.
                if (iData == 2)
                {
                    OCStatus = 2;
                    AddinStatusMgr.Instance.StatusChangeEffectOnAddin(FeatureCode.OverClock, AddinRequest.ON);
                }
                else if (iData == 1)
                {
                    OCStatus = 1;
                    AddinStatusMgr.Instance.StatusChangeEffectOnAddin(FeatureCode.OverClock, AddinRequest.OFF);
                }
                
            }
            catch (System.Exception ex)
            {
                LogUtil.Logger.Info("SetOCState Exception " + ex.Message);
            }
            var response = new Response
            {
                ErrorCode = (int)ErrorCode.Success,
                ErrorDesc = "Succeed",
                Payload = $"true",
                Type = ResponseType.Completed
            };
            LogUtil.Logger.Info(payload);

            return response;
        }
        /// <summary>
        /// Ignores the payload. F1003 and OCStatus take the plug-in state when the ability is 1,
        /// otherwise 0.
        /// </summary>
        public static Response GetOCState(string payload, Action<Response> progressCallback)
        {
            LogUtil.Logger.Info($"GetOCState ");
            int ocAbility;

            ocAbility = SmartOCAgent.GetInstance().GetAbility();

            var response = new Response()
            {
                ErrorCode = (int)ErrorCode.Success,
                ErrorDesc = "Succeed",
                Payload = string.Empty,
                Type = ResponseType.Completed
            };
            int gpuOC = 0;
            int gpuBaseFreq = 0;
            int gpuDefaultOC = 0;
            int gpuMaxOC = 0;
            int vramOC = 0;
            int vramBaseFreq = 0;
            int vramDefaultOC = 0;
            int vramMaxOC = 0;
            int ocstate = 0;
            if (ocAbility == 1)
            {
                ocstate = SmartOCAgent.GetInstance().GetOCState();
                OCStatus = ocstate;
            }
            else
            {
                OCStatus = 0;
            } 
            // Runs whatever the ability and outside any try block, so an exception from the
            // plug-in propagates to the caller. The eight values start at 0 and come back through
            // ref.
            SmartOCAgent.GetInstance().GetOCParam(ref gpuOC, ref gpuBaseFreq, ref gpuDefaultOC, ref gpuMaxOC, ref vramOC, ref vramBaseFreq, ref vramDefaultOC, ref vramMaxOC);
            response.Payload = $"{{\"F1003\":{ocstate},\"gpu\":{gpuOC},\"gpu_basefreq\":{gpuBaseFreq},\"gpu_default_oc\":{gpuDefaultOC},\"gpu_max_oc\":{gpuMaxOC},\"vram\":{vramOC},\"vram_basefreq\":{vramBaseFreq},\"vram_default_oc\":{vramDefaultOC},\"vram_max_oc\":{vramMaxOC}}}";
            LogUtil.Logger.Info($"{response.Payload}");

            return response;
        }


        /// <summary>
        /// Returns "1" or "0". If the plug-in call throws, the exception is only logged and the
        /// payload stays empty.
        /// </summary>
        public static Response GetSupportXPower(string payload, Action<Response> progressCallback)
        {
            LogUtil.Logger.Info($"GetSupportXPower ");
            var response = new Response()
            {
                ErrorCode = (int)ErrorCode.Success,
                ErrorDesc = "Succeed",
                Payload = string.Empty,
                Type = ResponseType.Completed
            };
            try
            {
                bool isXPower = SmartOCAgent.GetInstance().IsXPowerMachine();
                if(isXPower)
                {
                    response.Payload = $"1";
                }
                else
                {
                    response.Payload = $"0";
                }
                
                
            }
            catch (System.Exception ex)
            {
                LogUtil.Logger.Info("GetSupportXPower Exception " + ex.Message);
            }
            LogUtil.Logger.Info($"{response.Payload}");
            return response;
        }

        /// <summary>
        /// Both modes are read inside one try and the payload is assigned after both, so a failure
        /// in either leaves it empty rather than half-built.
        /// </summary>
        public static Response GetITSPowerMode(string payload, Action<Response> progressCallback)
        {
            LogUtil.Logger.Info($"GetITSPowerMode ");
            var response = new Response()
            {
                ErrorCode = (int)ErrorCode.Success,
                ErrorDesc = "Succeed",
                Payload = string.Empty,
                Type = ResponseType.Completed
            };
            try
            {
                int itsmode = SmartOCAgent.GetInstance().GetITSMode();
                int powermode = SmartOCAgent.GetInstance().GetPowerMode();
                response.Payload = $"{{\"itsmode\":{itsmode},\"powermode\":{powermode}}}";
            }
            catch (System.Exception ex)
            {
                LogUtil.Logger.Info("GetITSPowerMode Exception " + ex.Message);
            }
            LogUtil.Logger.Info($"{response.Payload}");
            return response;
        }

        /// <summary>
        /// Only a plug-in result of exactly 1 yields "1" and every other value yields "0"; an
        /// exception leaves the payload empty.
        /// </summary>
        public static Response GetIsSMBMachine(string payload, Action<Response> progressCallback)
        {
            LogUtil.Logger.Info($"GetIsSMBMachine ");
            var response = new Response()
            {
                ErrorCode = (int)ErrorCode.Success,
                ErrorDesc = "Succeed",
                Payload = string.Empty,
                Type = ResponseType.Completed
            };
            try
            {
                int isSMBMachine = SmartOCAgent.GetInstance().GetIsSMBMachine();
                if (isSMBMachine == 1)
                {
                    response.Payload = $"1";
                }
                else
                {
                    response.Payload = $"0";
                }
            }
            catch (System.Exception ex)
            {
                LogUtil.Logger.Info("GetIsSMBMachine Exception " + ex.Message);
            }
            LogUtil.Logger.Info($"{response.Payload}");
            return response;
        }



        /// <summary>
        /// Only the exact string "1" selects mode 1; any other payload, null included, sends 0. The
        /// plug-in's integer result becomes the payload text.
        /// </summary>
        public static Response SetLightMode(string payload, Action<Response> progressCallback)
        {
            LogUtil.Logger.Info($"SetLightMode "+ payload);

            var response = new Response()
            {
                ErrorCode = (int)ErrorCode.Success,
                ErrorDesc = "Succeed",
                Payload = string.Empty,
                Type = ResponseType.Completed
            };

            int result = 0;
            if(payload == "1")
            {
                result = SELuminousAgent.GetInstance().SetLightMode(1);
            }
            else
            {
                result = SELuminousAgent.GetInstance().SetLightMode(0);
            }

            response.Payload = result.ToString();
            LogUtil.Logger.Info($"{response.Payload}");
            return response;
        }
        /// <summary>
        /// The payload is only logged; the response carries the plug-in's current light mode as
        /// decimal text.
        /// </summary>
        public static Response GetLightMode(string payload, Action<Response> progressCallback)
        {
            LogUtil.Logger.Info($"GetLightMode"+ payload);
            var response = new Response()
            {
                ErrorCode = (int)ErrorCode.Success,
                ErrorDesc = "Succeed",
                Payload = string.Empty,
                Type = ResponseType.Completed
            };

            response.Payload = SELuminousAgent.GetInstance().GetLightMode().ToString();
       

            LogUtil.Logger.Info($"{response.Payload}");

            return response;
        }

        /// <summary>
        /// Sends fixed values to each agent: overclock mode 1 with zero GPU and VRAM values, SR
        /// state 100, light mode 100, a camera reset and antenna status 0. The calls are not
        /// wrapped in a try, so an exception in one skips the rest. SRStatus and OCStatus are not
        /// updated here.
        /// </summary>
        public static void Uninstall()
        {
            LogUtil.Logger.Info("Uninstall--SetOCState close");
            SmartOCAgent.GetInstance().SetOCState(1, 0, 0);
            SmartSuperResolutionAgent.GetInstance().SetSRState(100);
            SELuminousAgent.GetInstance().SetLightMode(100);
            SECameraAgent.GetInstance().Reset();
            SmartAntennaAgent.GetInstance().SetSmartAntennaStatus(0);
            LogUtil.Logger.Info("Uninstall--SetSRState close ");
        }

        /// <summary>
        /// Removing before adding keeps exactly one SRAgent_EventLog subscription however often
        /// this runs; SmartSuperResolutionAgent calls it while initializing.
        /// </summary>
        internal static void InitSREvent()
        {
            SmartSuperResolutionAgent.EventLogChanged -= SRAgent_EventLog;
            SmartSuperResolutionAgent.EventLogChanged += SRAgent_EventLog;
        }
        /// <summary>
        /// Same single-subscription pattern for the overclock agent, called from its Initialize
        /// after the plug-in's log callback is registered.
        /// </summary>
        internal static void InitGPUOCEvent()
        {
            SmartOCAgent.EventLogChanged -= GPUOCAgent_EventLog;
            SmartOCAgent.EventLogChanged += GPUOCAgent_EventLog;
        }

        private static void GPUOCAgent_EventLog(string wlog)
        {
            LogUtil.Logger.Info("GPUOC log = " + wlog);
        }
        private static void SRAgent_EventLog(string wlog)
        {
            LogUtil.Logger.Info("SR log = " + wlog);
        }
    }
}
