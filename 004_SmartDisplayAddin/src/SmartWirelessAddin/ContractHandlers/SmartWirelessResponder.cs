/*
 * Answers wireless commands by calling the SmartWirelessAgent singleton and packing its answers
 * into Response objects, and turns agent notifications into diagnose-and-fix step results and hub
 * events. Most handlers first poll InitStatus with 500 ms sleeps, but that loop only delays: the
 * command runs whether or not initialization ever succeeds. The static ScanResult links the two
 * halves: DoDiagnoseAndFixCommand marks it busy, clears its steps and starts a manual repair.
 * SmartWirelessAgent_EventChanged then fills one entry per step type, and on the final type 5
 * notification it computes the overall result and clears the busy flag. InitEvent must have run
 * for those notifications to reach this class.
 */
using System;
using SmartDisplayAddin;
using SmartDisplayAddin.AddinStatusMgrHandlers;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.EventHub;
using Evritra.VantageService.Utilities.EventHub.EventArgs;
using Evritra.VantageService.Utilities.LogUtil;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SmartWirelessAddin.ContractHandlers
{
    public class SmartWirelessResponder
    {
        /// <summary>
        /// Ignores both arguments and returns a fixed success response with an empty payload.
        /// </summary>
        public static Response HandleCommand(string payload, Action<Response> reportProgress)
        {
            return new Response()
            {
                ErrorCode = 0,
                ErrorDesc = "Succeed",
                Payload = string.Empty,
                Type = ResponseType.Call
            };
        }

        /// <summary>
        /// Shared by all calls for the life of the process. IsWorking is the busy flag for a
        /// diagnose-and-fix run, and Steps collects the entries written by the notification
        /// handler. Each new run reuses this instance rather than replacing it.
        /// </summary>
        public static DiagnoseAndFixResponse ScanResult = new DiagnoseAndFixResponse();

        /// <summary>
        /// Get the Wifi recovery mode status.
        /// </summary>
        /// <param name="payload"></param>
        /// <param name="reportProgress"></param>
        /// <returns></returns>
        public static Response GetRecoveryStatusCommand(string payload, Action<Response> reportProgress)
        {
            Logger.Info("Test GetRecoveryStatusCommand command ------");
            // Polls up to six times, sleeping 500 ms after each failure, so about 3 s at most; if
            // initialization never succeeds the method carries on anyway.
            if (!SmartWirelessAgent.GetInstance().InitStatus())
            {
                int wait = 6;
                while (wait > 0)
                {
                    wait--;
                    if (SmartWirelessAgent.GetInstance().InitStatus())
                    {
                        Logger.Info("init success, do GetRecoveryStatusCommand command ");
                        break;
                    }
                    else
                    {
                        Logger.Info("init fail");
                        System.Threading.Thread.Sleep(500);
                    }
                }
            }
            // A disabled network card only sets ErrorCode -1 and NetCardDisable; the recovery
            // state is still read and returned in the payload.
            bool netCardStatus = SmartWirelessAgent.GetInstance().GetNetCardStatus();
            Response res = new Response()
            {
                ErrorCode = netCardStatus ? 0 : -1,   //netcard check
                ErrorDesc = netCardStatus ? "Succeed" : "NetCardDisable",
                Payload = string.Empty,
                Type = ResponseType.Call
            };

            WiFiRecoveryStateResponse state = new WiFiRecoveryStateResponse();
            int Status = 0;
            int Times = 0;
            // Status and Times are filled by reference. If the call throws, Status is forced to 0
            // so the payload reports close, and Times keeps whatever value it held.
            try {
                SmartWirelessAgent.GetInstance().GetRepairStatus(ref Status, ref Times);
                Logger.Info("call get status success.");
            }
            catch(Exception ex) {
                Status = 0;
                Logger.Error("get repair status error. msg = " + ex.Message);
            }

            // Only 1 means open; 0, 2 or any other code becomes close. Example: Status 1 with
            // Times 3 gives a payload with status open and times 3.
            state.Status = Status == 1 ? "open" : "close";
            state.Times = Times;
            
            res.Payload = state.ToJson();                                       
            return res;
        }

        /// <summary>
        /// Start SE Game Tool
        /// </summary>
        /// <param name="payload"></param>
        /// <param name="reportProgress"></param>
        /// <returns></returns>
        public static Response StartGameTool(string payload, Action<Response> reportProgress)
        {
            Logger.Info("GetProfileInfo" + payload);
            // ErrorCode stays 0 whatever StartSEGameTool returns, and its return value is passed
            // through unchanged as the payload.
            Response res = new Response()
            {
                ErrorCode = 0,
                ErrorDesc = "Succeed",
                Payload = SmartWirelessAgent.GetInstance().StartSEGameTool(),
                Type = ResponseType.Call
            };
            Logger.Info(res.Payload);
            return res;
        }

        /// <summary>
        /// Set the Wifi recovery mode status.
        /// </summary>
        /// <param name="payload"></param>
        /// <param name="progressCallback"></param>
        /// <returns></returns>
        internal static Response SetRecoveryStatusCommand(string payload, Action<Response> progressCallback)
        {
            Logger.Info("SetRecoveryStatusCommand command ");

            Response res = new Response()
            {
                ErrorCode = 0,
                ErrorDesc = "Succeed",
                Payload = string.Empty,
                Type = ResponseType.Call
            };

            // Only exact, case-sensitive matches count: 1 or true enables and 0 or false disables.
            // Inputs such as True or an empty string fall to the last branch.
            if (payload == "1" || payload == "true")
            {
                // If enabling fails, the feature status is reported OFF and the payload says
                // "false".
                bool autoRepairSet = SmartWirelessAgent.GetInstance().SetAutoRepair(1);
                if (autoRepairSet)
                {
                    AddinStatusMgr.Instance.StatusChangeEffectOnAddin(FeatureCode.Wireless, AddinRequest.ON); 
                }
                else
                {
                    AddinStatusMgr.Instance.StatusChangeEffectOnAddin(FeatureCode.Wireless, AddinRequest.OFF); 
                }
                
                res.Payload = autoRepairSet ? "true" : "false";
            }
            else if (payload == "0" || payload == "false")
            {
                // The result of SetAutoRepair(0) is not checked: the feature is always reported
                // OFF and the payload is always true.
                SmartWirelessAgent.GetInstance().SetAutoRepair(0);

                AddinStatusMgr.Instance.StatusChangeEffectOnAddin(FeatureCode.Wireless, AddinRequest.OFF); 

                res.Payload = "true";
            }
            else
            {
                // Invalid input keeps ErrorCode 0 and signals the problem only through ErrorDesc
                // and a false payload.
                res.ErrorDesc = "no valid para";
                res.Payload = "false";
            }


            return res;
        }

        internal static Response DoDiagnoseAndFixCommand(string payload, Action<Response> progressCallback)
        {
            Logger.Info("DoDiagnoseAndFixCommand command ");
            //waiting 1.5 seconds 
            if (!SmartWirelessAgent.GetInstance().InitStatus())
            {
                // After three failed polls the method continues and starts the scan anyway.
                int wait = 3;
                while (wait > 0)
                {
                    wait--;
                    if (SmartWirelessAgent.GetInstance().InitStatus())
                    {
                        Logger.Info("init success, do DoDiagnoseAndFixCommand command ");
                        break;
                    }
                    else
                    {
                        System.Threading.Thread.Sleep(500);
                    }
                }
            }

            // A second caller arriving mid-run does not start another repair. It polls IsWorking
            // every 100 ms up to 300 times, about 30 s, and returns the finished ScanResult as
            // soon as the run clears the flag.
            if (ScanResult.IsWorking)
            {
                Logger.Warn("Scan is already running ");
                for (var i = 0; i < 300; i++)
                {
                    if (!ScanResult.IsWorking)
                    {
                        return new Response()
                        {
                            ErrorCode = 0,
                            ErrorDesc = "Succeed",
                            Payload = ScanResult.ToJson(),
                            Type = ResponseType.Call
                        };
                    }
                    // Logged on every pass of the wait, so a long wait writes up to 300 warnings.
                    Logger.Warn("Scan is over return last.");
                    System.Threading.Thread.Sleep(100);
                }

                // If the run has not finished after about 30 s, the caller gets a success response
                // whose payload is an empty JSON object instead of step data.
                Response oldapiTimeout = new Response();
                oldapiTimeout.ErrorCode = 0;    // we don't care, just let vs work
                oldapiTimeout.ErrorDesc = "Succeed";
                oldapiTimeout.Payload = "{}";
                oldapiTimeout.Type = ResponseType.Call;

                // Clearing the flag here lets the next call start a fresh scan even though the
                // earlier run never sent its final notification.
                ScanResult.IsWorking = false;

                return oldapiTimeout;

            }

            // The flag is set and Steps emptied before StartManualRepair, so notifications from
            // the new run land in an empty list. Result is left as is until the final notification
            // recomputes it.
            ScanResult.IsWorking = true;
            ScanResult.Steps.Clear();

            SmartWirelessAgent.GetInstance().StartManualRepair();

            // Returns at once without waiting for the repair. The payload holds whatever steps
            // have arrived so far, along with the Result left from earlier state.
            return new Response()
            {
                ErrorCode = 0,
                ErrorDesc = "Succeed",
                Payload = ScanResult.ToJson(),
                Type = ResponseType.Call
            };
        }

        internal static Response GetDiagnoseAndFixStatusCommand(string payload, Action<Response> progressCallback)
        {
            Logger.Info("GetDiagnoseAndFixStatusCommand command ");
            // Does not read ScanResult; it always returns success with an empty payload.
            return new Response()
            {
                ErrorCode = 0,
                ErrorDesc = "Succeed",
                Payload = string.Empty,
                Type = ResponseType.Call
            };
        }


        internal static Response DoRevokeActionCommand(string payload, Action<Response> progressCallback)
        {
            Logger.Info("DoRevokeActionCommand command ");
            // -1 marks that no usable step was found. Malformed JSON, a missing step key, or a
            // value that cannot convert to int throws, is logged, and leaves it at -1; a payload
            // that sends -1 itself is treated the same way.
            int step = -1;
            try
            {
                step = JObject.Parse(payload)["step"].Value<int>();
            }
            catch(Exception e)
            {
                Logger.Error(e.Message);
            }
            
            // Even without a usable step the answer is success, with only the false payload
            // showing that nothing was revoked.
            if (step == -1) {
                return new Response()
                {
                    ErrorCode = 0,
                    ErrorDesc = "Succeed",
                    Payload = "false",
                    Type = ResponseType.Call
                };
            }

            // Example: payload {"step":3} calls UnDoRepair(3) and answers true. That answer is
            // sent whenever this call returns without throwing.
            SmartWirelessAgent.GetInstance().UnDoRepair(step);
            

            return new Response()
            {
                ErrorCode = 0,
                ErrorDesc = "Succeed",
                Payload = "true",
                Type = ResponseType.Call
            };
        }
        /// <summary>
        /// Get the Wifi switch status.
        /// </summary>
        /// <param name="payload"></param>
        /// <param name="reportProgress"></param>
        /// <returns></returns>
        public static Response GetSwitchStatusCommand(string payload, Action<Response> reportProgress)
        {
            Logger.Info("Test GetSwitchStatusCommand command ------");
            if (!SmartWirelessAgent.GetInstance().InitStatus())
            {
                // Same wait of up to six 500 ms polls as GetRecoveryStatusCommand; the switch
                // state is read afterwards either way.
                int wait = 6;
                while (wait > 0)
                {
                    wait--;
                    if (SmartWirelessAgent.GetInstance().InitStatus())
                    {
                        Logger.Info("init success, do GetSwitchStatusCommand command ");
                        break;
                    }
                    else
                    {
                        Logger.Info("init fail");
                        System.Threading.Thread.Sleep(500);
                    }
                }
            }
            bool switchOpen;

            switchOpen = SmartWirelessAgent.GetInstance().GetWifiSwitchStatus();
           
            // The payload is a hand-built JSON string with status open or status close, and
            // ErrorCode is always 0.
            Response res = new Response()
            {
                ErrorCode = 0,
                ErrorDesc = "Succeed",
                Payload = switchOpen ? "{\"status\":\"open\"}" : "{\"status\":\"close\"}",
                Type = ResponseType.Call
            };
            return res;
        }

        /// <summary>
        /// Set the Wifi switch status.
        /// </summary>
        /// <param name="payload"></param>
        /// <param name="reportProgress"></param>
        /// <returns></returns>
        public static Response SetSwitchStatusCommand(string payload, Action<Response> reportProgress)
        {
            Logger.Info("Test SetSwitchStatusCommand command ------");
            if (!SmartWirelessAgent.GetInstance().InitStatus())
            {
                int wait = 6;
                while (wait > 0)
                {
                    wait--;
                    if (SmartWirelessAgent.GetInstance().InitStatus())
                    {
                        Logger.Info("init success, do SetSwitchStatusCommand command ");
                        break;
                    }
                    else
                    {
                        Logger.Info("init fail");
                        System.Threading.Thread.Sleep(500);
                    }
                }
            }

            Response res = new Response()
            {
                ErrorCode = 0,
                ErrorDesc = "Succeed",
                Payload = string.Empty,
                Type = ResponseType.Call
            };
            // Accepted inputs are the exact strings 1 or true to switch on and 0 or false to
            // switch off. Anything else returns ErrorDesc no valid para, payload false and
            // ErrorCode 0.
            if (payload == "1" || payload == "true")
            {
                // A successful agent call yields status open; a failed one yields status close.
                if (SmartWirelessAgent.GetInstance().SetWifiSwitchStatus(true))
                {
                    res.Payload = "{\"status\":\"open\"}";
                }
                else
                {
                    res.Payload = "{\"status\":\"close\"}";
                }
            }
            else if (payload == "0" || payload == "false")
            {
                if (SmartWirelessAgent.GetInstance().SetWifiSwitchStatus(false))
                {
                    res.Payload = "{\"status\":\"open\"}";
                }
                else
                {
                    res.Payload = "{\"status\":\"close\"}";
                }
            }
            else
            {
                res.ErrorDesc = "no valid para";
                res.Payload = "false";
            }
            return res;
        }

        /// <summary>
        /// Set enable or disable wifi switch.
        /// </summary>
        /// <param name="payload"></param>
        /// <param name="reportProgress"></param>
        /// <returns></returns>
        public static Response SetEnableSwitchCommand(string payload, Action<Response> reportProgress)
        {
            Logger.Info("Test SetEnableSwitchCommand command ------");
            if (!SmartWirelessAgent.GetInstance().InitStatus())
            {
                int wait = 6;
                while (wait > 0)
                {
                    wait--;
                    if (SmartWirelessAgent.GetInstance().InitStatus())
                    {
                        Logger.Info("init success, do SetEnableSwitchCommand command ");
                        break;
                    }
                    else
                    {
                        Logger.Info("init fail");
                        System.Threading.Thread.Sleep(500);
                    }
                }
            }

            Response res = new Response()
            {
                ErrorCode = 0,
                ErrorDesc = "Succeed",
                Payload = string.Empty,
                Type = ResponseType.Call
            };
            // Same input rules as SetSwitchStatusCommand. The answer uses enable or disable
            // instead of open or close, chosen by whether SetEnableWifiSwitch returned true.
            if (payload == "1" || payload == "true")
            {
                if (SmartWirelessAgent.GetInstance().SetEnableWifiSwitch(true))
                {
                    res.Payload = "{\"status\":\"enable\"}";
                }
                else
                {
                    res.Payload = "{\"status\":\"disable\"}";
                }
            }
            else if (payload == "0" || payload == "false")
            {
                if (SmartWirelessAgent.GetInstance().SetEnableWifiSwitch(false))
                {
                    res.Payload = "{\"status\":\"enable\"}";
                }
                else
                {
                    res.Payload = "{\"status\":\"disable\"}";
                }
            }
            else
            {
                res.ErrorDesc = "no valid para";
                res.Payload = "false";
            }
            return res;
        }

        /// <summary>
        /// Get the Wifi quality.
        /// </summary>
        /// <param name="payload"></param>
        /// <param name="reportProgress"></param>
        /// <returns></returns>
        public static Response GetWifiQualityCommand(string payload, Action<Response> reportProgress)
        {
            Logger.Info("Test GetWifiQualityCommand command ------");
            if (!SmartWirelessAgent.GetInstance().InitStatus())
            {
                int wait = 6;
                while (wait > 0)
                {
                    wait--;
                    if (SmartWirelessAgent.GetInstance().InitStatus())
                    {
                        Logger.Info("init success, do GetWifiQualityCommand command ");
                        break;
                    }
                    else
                    {
                        Logger.Info("init fail");
                        System.Threading.Thread.Sleep(500);
                    }
                }
            }

            string QualityInfo = string.Empty;
            bool result = false;
             
            // QualityInfo is filled by reference. When the agent returns false the payload is
            // empty but ErrorCode is still 0, so an empty payload is the only sign of failure.
            result = SmartWirelessAgent.GetInstance().GetWifiQuality(ref QualityInfo);
            
            Response res = new Response()
            {
                ErrorCode = 0,
                ErrorDesc = "Succeed",
                Payload = result ? QualityInfo : string.Empty,
                Type = ResponseType.Call
            };

            return res;
        }


        internal static void InitEvent()
        {
            // Each handler is removed before it is added, so calling InitEvent more than once
            // still leaves exactly one subscription per event. Removing a handler that was never
            // added does nothing.
            SmartWirelessAgent.EventChanged -= new SmartWirelessAgent.DeleCallback(SmartWirelessAgent_EventChanged);
            SmartWirelessAgent.EventChanged += new SmartWirelessAgent.DeleCallback(SmartWirelessAgent_EventChanged);
            SmartWirelessAgent.EventLogChanged -= new SmartWirelessAgent.DeleLogCallback(SmartWirelessAgent_EventLogChanged);
            SmartWirelessAgent.EventLogChanged += new SmartWirelessAgent.DeleLogCallback(SmartWirelessAgent_EventLogChanged);
        }
        private static void SmartWirelessAgent_EventLogChanged(string wlog)
        {
            Logger.Info("log = " + wlog);
        }
        /// <summary>
        /// Runs on each agent notification with a step type and a value. The two recovery types are
        /// forwarded as their own events and return early; every other type updates ScanResult
        /// before being forwarded.
        /// </summary>
        private static void SmartWirelessAgent_EventChanged(int type, int value)
        {
            Logger.Info(string.Format("smart wireless callback {0} {1} ", type, value));

            if (type == 99)     /// WiFi recovery num event type == 99
            {
                // Status is always open here, and the notification value becomes Times.
                Event recoveryNumEvent = new Event()
                {
                    Name = "WiFiRecoveryNumEvent",
                    EventArgs = new WiFiRecoveryNumEvent()
                    {
                        Status = "open",
                        Times = value
                    }.ToJson()
                };
                Logger.Info(" " + recoveryNumEvent.EventArgs + " ");
                EventHelper.FireCustomEvent(recoveryNumEvent);
                return;
            }

            if (type == 10)     /// WiFi recovery status event, Step == 10
            {
                // Step carries the type itself, so it is always 10.
                Event recoveryStatusEvent = new Event()
                {
                    Name = "WiFiRecoveryStatusChangeEvent",
                    EventArgs = new WiFiRecoveryStatusChangeEvent()
                    {
                        Step = type,
                        Status = value
                    }.ToJson()
                };
                Logger.Info(" " + recoveryStatusEvent.EventArgs + " ");
                EventHelper.FireCustomEvent(recoveryStatusEvent);
                return;
            }

            // Keeps one entry per step type: a later notification for the same type overwrites
            // Value on the existing entry instead of adding another. Example: type 2 with value 1
            // and then value 3 leaves one entry with msgId C1 and result false.
            StepResult step = ScanResult.Steps.FindLast(t => t.Step == type);
            if (step != null)
            {
                step.Value = value;
            }
            else
            {
                step = new StepResult();
                step.Step = type;
                step.Value = value;
                ScanResult.Steps.Add(step);
            }
            // Resetting before the switch means a start value of 1, an unlisted value, or a type
            // other than 0–5, 10 or 99 ends with result true and no message. Undo is not reset, so
            // once set it stays on that entry for the rest of the run.
            step.MessageId = string.Empty;  //reset
            step.Result = true;
            switch (type)
            {
                // Failure values set a message id and result false, while value 3 sets a message
                // id yet keeps result true.
                case 0:                     //check netcard
                    if (value == 1)         ///UI behavior start clear
                    {
                        Logger.Info("case0, UI behaviour, value == 1");
                    }
                    else if (value == 2)    ///Success
                    {
                        Logger.Info("Responder: type=0, value=2, success");
                        step.Result = true;
                    }
                    else if (value == 3)    ///repaired and need to restart system
                    {
                        Logger.Info("Responder: type=0, value=3, need to restart");
                        step.MessageId = "A2";
                        step.Result = true;
                    }
                    else if (value == 4)    ///Can not repair and error
                    {
                        Logger.Info("Responder: type=0, value=4, repair fail");
                        step.MessageId = "A1";
                        step.Result = false;
                    }
                    break;
                case 1:                     //check radio
                    if (value == 1)         ///UI behavior start clear
                    {
                        Logger.Info("case1, UI behaviour, value == 1");
                    }
                    else if (value == 2)    ///Success
                    {
                        step.Result = true;
                    }
                    else if (value == 3)    ///radio is off, need to turn on
                    {
                        step.MessageId = "B1";
                        step.Result = false;
                    }
                    break;
                case 2:                     //check ip status
                    if (value == 1)         ///UI behavior start clear
                    {
                        Logger.Info("case2, UI behaviour, value == 1");
                    }
                    else if (value == 2)    ///Success
                    {
                        step.Result = true;
                    }
                    else if (value == 3)    ///IP conflict
                    {
                        Logger.Info("Responder: type=2, value=3, IP conflict");
                        step.MessageId = "C1";
                        step.Result = false;
                    }
                    else if (value == 4)    ///IP is wrong
                    {
                        Logger.Info("Responder: type=2, value=4, IP wrong");
                        step.MessageId = "C2";
                        step.Result = false;
                    }
                    break;
                case 3:                     //check wifi switch
                    if (value == 1)         ///UI behavior start clear
                    {
                        Logger.Info("case3, UI behaviour, value == 1");
                    }
                    else if (value == 2)    ///Success
                    {
                        step.Result = true;
                    }
                    else if (value == 3)
                    {
                        step.MessageId = "D2";
                        step.Result = false;
                    }
                    else if (value == 4)
                    {
                        step.MessageId = "D1";
                        step.Result = false;
                    }
                    else if (value == 5)
                    {
                        // Value 5 counts as a pass but flags the entry with Undo and message D3.
                        step.MessageId = "D3";
                        step.Undo = true;
                        step.Result = true;
                    }
                    else if (value == 6)
                    {
                        step.MessageId = "D4";
                        step.Result = false;
                    }
                    break;
                case 4:                     //check switch enable
                    if (value == 1)         ///UI behavior start clear
                    {
                        Logger.Info("case4, UI behaviour, value == 1");
                    }
                    else if (value == 2)    ///Success
                    {
                        step.Result = true;
                    }
                    else if (value == 3)
                    {
                        step.MessageId = "E1"; ///Undo enable
                        step.Undo = true;
                        step.Result = true;
                    }
                    break;
                case 5:
                    if (value == 1)         ///UI behavior start clear
                    {
                        Logger.Info("case5, UI behaviour, value == 1");
                    }
                    else if (value == 2)    ///Success
                    {
                        // Unlike the other steps, success here still carries a message id.
                        step.MessageId = "F3";
                        step.Result = true;                        
                    }
                    else if (value == 3)
                    {
                        step.MessageId = "F1";
                        step.Result = false;
                    }
                    else if (value == 4)
                    {
                        step.MessageId = "F2";
                        step.Result = false;
                    }
                    break;
            }

            if(type == 3 && value == 5)
            {
                step.MessageId = "D3";
                step.Undo = true;
            }

            /// handle the last step
            if (type == 5 && value != 1)
            {
                // A type 5 notification with value 1 is a start notice and does not end the run.
                Logger.Info("type == 5 && value !=1, end");
                // The overall result is the AND of every entry, so one failed step makes the whole
                // run fail; for example, entries true, false, true give false. The list is never
                // empty here, because the current type 5 entry was just added or updated.
                bool allresult = true;
                ScanResult.Steps.ForEach(t => {
                    allresult &= t.Result;
                });
                ScanResult.Result = allresult;
                // Clearing the flag releases any DoDiagnoseAndFixCommand caller waiting in its 100
                // ms loop.
                ScanResult.IsWorking = false;
            }

            // Every type that reaches here, the final type 5 included, is forwarded with its raw
            // type and value after ScanResult has been updated.
            Event smartWirelessEvent = new Event()
            {
                Name = "Evritra.SmartWirelessEventArgs",
                EventArgs = new SmartWirelessEventArgs()
                {
                    Step = type,
                    Status = value
                }.ToJson()
            };
            Logger.Info(" " + smartWirelessEvent.EventArgs + " ");
            EventHelper.FireCustomEvent(smartWirelessEvent);
        }
    }
}
