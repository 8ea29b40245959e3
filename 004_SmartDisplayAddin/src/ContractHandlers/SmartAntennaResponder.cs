/*
 * Serves smart-antenna requests from the UI and runs a background watcher that pushes status
 * changes as events. Each request handler builds a Succeed response and fills its payload from the
 * native SmartAntennaAgent singleton, plus a WMI check of which network adapter is active.
 * SmartAntennaMonitor starts or stops a single polling thread under Lock. That thread calls
 * MonitorSmartAntennaStatus with a two-second pause between polls and fires
 * SmartAntennaStatusChange only when a value differs from the last one it sent. The thread ends
 * itself after more than six minutes without a start or stop call, and scanTimes counts
 * consecutive scanning polls across calls.
 */
using Evritra.VantageService.Utilities;
using System;
using System.Linq;
using System.Management;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.EventHub;
using Evritra.VantageService.Utilities.EventHub.EventArgs;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SmartDisplayAddin.ContractHandlers
{
        public class SmartAntennaResponder
    {
         /// <summary>
         /// Worker created by SmartAntennaMonitor when a start arrives while no watcher is running;
         /// it is joined on stop.
         /// </summary>
         private static Thread monitorThread;
        /// <summary>
        /// Guards monitoring, lastCallTime and monitorThread inside SmartAntennaMonitor; the
        /// watcher only ever takes it with TryEnter.
        /// </summary>
        private static readonly object Lock=new object();
        /// <summary>
        /// Read at the top of each watcher pass. It is cleared by a stop call or by the watcher's
        /// own six-minute timeout.
        /// </summary>
        private static bool monitoring = false;
        /// <summary>
        /// Time of the last start or stop call; the watcher compares it with the clock to decide
        /// when to end itself.
        /// </summary>
        private static DateTime lastCallTime;
        /// <summary>
        /// Number of consecutive polls that saw status 20 (scanning); any other outcome resets it
        /// to 0.
        /// </summary>
        private static int scanTimes = 0;
        public static bool BHasInternet = true;
        public static DiagnoseAndFixResponse ScanResult = new DiagnoseAndFixResponse();

        /// <summary>
        /// Ignores the payload and returns a one-time Succeed response with an empty payload.
        /// </summary>
        public static Response HandleCommand(string payload, Action<Response> reportProgress)
        {
            var response = new Response()
            {
                ErrorCode = ((int)SmartAntennaResponseErrorCode.Succeed),
                ErrorDesc = "Succeed",
                Payload = String.Empty,
                Type = ResponseType.OneTime
            };
          
            return response;
        }

        public static Response GetSmartAntennaAbility(string payload, Action<Response> reportProgress)
        {
           LogUtil.Logger.Info("GetSmartAntennaAbility command ");
            var response = new Response()
            {
                ErrorCode = ((int)SmartAntennaResponseErrorCode.Succeed),
                ErrorDesc = "Succeed",
                Payload = String.Empty,
                Type = ResponseType.OneTime
            };
            int intAbility=0;
           
           
            SmartAntennaAbilityResponse smartAntennaAbilityResponse = new SmartAntennaAbilityResponse();
            SmartAntennaAgent.GetInstance().GetSmartAntennaAbility(ref intAbility);
            // Narrows the native value to a flag: 1 stays 1, and any other value becomes 0,
            // including the starting 0 if the agent leaves it unchanged.
            smartAntennaAbilityResponse.Ability=(intAbility == 1)?1:0;
            response.Payload = smartAntennaAbilityResponse.ToJson();
            return response;
        }




        public static Response GetSmartAntennaCommand(string payload, Action<Response> reportProgress)
        {
            LogUtil.Logger.Info("GetSmartAntennaCommand command ");
            var response = new Response()
            {
                ErrorCode = ((int)SmartAntennaResponseErrorCode.Succeed),
                ErrorDesc = "Succeed",
                Payload = String.Empty,
                Type = ResponseType.OneTime
            };
            SmartAntennaInfoResponse smartAntennaInfoRes=new SmartAntennaInfoResponse();
               
            // These start at 0 and only the Wi-Fi branch fetches real values from the agent, so
            // every other path reports mode 0 and zero signals.
            int mode = 0;
             int status = 0;
             int signal1=0;
            int signal2=0;
            int signal3=0;
            int signal4=0;
            string strMode = "";
            
            try
            {
                // A UI status of 1 means the feature is switched on; any other value takes the
                // "close" branch.
                int ui_status = SmartAntennaAgent.GetInstance().GetSmartAntennaUIStatus();
                LogUtil.Logger.Info(string.Format("GetSmartAntennaStats i_UIStatus  value : {0}", ui_status));
                int ConnectionType = GetAdpterConcetionType();
                if (ui_status == 1)
                {
                    switch (ConnectionType)
                    {
                        case (int)ConnectionTyoe.NoInternet:
                            LogUtil.Logger.Info("not internet. smart antenna disable.");
                            smartAntennaInfoRes.Connecttype = 0;
                            smartAntennaInfoRes.Status = "disable";
                            break;
                        case (int)ConnectionTyoe.Wifi:
                            // wifi
                            SmartAntennaAgent.GetInstance().GetSmartAntennaStatus(ref status, ref mode, ref signal1, ref signal2, ref signal3, ref signal4);
                            LogUtil.Logger.Info(string.Format("status = {0}, mode = {1},signal1={2},signal2={3},signal3={4},signal4={5}",status, mode, signal1,signal2,signal3, signal4));
                            // Status 20 is the scanning state; the watcher maps the same value to
                            // "scan".
                            if (status == 20)
                            {
                                LogUtil.Logger.Info("antenna is scanning, can't to result msg.");
                                smartAntennaInfoRes.Status="scan";
                            }
                            else
                            {
                                LogUtil.Logger.Info(string.Format("has internet. set smart antenna status. ui status = {0}, scan status = {1}", ui_status, status));
                                smartAntennaInfoRes.Status = "open";
                            }
                            // Connecttype values written here: 1 for Wi-Fi, 2 for Ethernet, 0 for
                            // no or unknown connection, and -1 when the feature is off.
                            smartAntennaInfoRes.Connecttype = 1;
                            break;
                        case (int)ConnectionTyoe.Ethernet:
                            LogUtil.Logger.Info("Ethernet work.");
                            smartAntennaInfoRes.Connecttype = 2;
                            smartAntennaInfoRes.Status = "disable";
                            break;
                        default:
                            LogUtil.Logger.Info("default break");
                            smartAntennaInfoRes.Connecttype = 0;
                            smartAntennaInfoRes.Status = "unknown";
                            break;
                    }
                }
                else
                {
                    LogUtil.Logger.Info("status disable, can't get status.");
                    smartAntennaInfoRes.Connecttype = -1;
                    smartAntennaInfoRes.Status = "close";
                    // With the UI switch off, mode is set to 0, so the corner switch below
                    // leaves Orientation empty and all signals at 0.
                    mode = 0;
                }

            }
            catch (Exception ex)
            {
                LogUtil.Logger.Info("GetSmartAntennaStatus error. " + ex);
                // A failure in the agent or the WMI query only changes ErrorDesc. ErrorCode stays
                // Succeed, and the payload is still built from whatever values were set before the
                // throw.
                response.ErrorDesc = ex.Message;
            }
             
            strMode = string.Empty;
                // Only the corner named by mode gets a +20 boost, capped at 100, and the other
                // corners keep their raw readings. For example, with mode 1, a signal1 of 75
                // becomes 95, and 85 becomes 100 because 105 is not below 100.
                switch (mode)
                {
                 case 0://NOANTENNA
                        break;
                    case 1://TOPLEFT
                        signal1 = signal1 + 20 < 100 ? signal1 + 20 : 100;
                     strMode = "topleft";
                        LogUtil.Logger.Info(string.Format("topleft result  = {0}", signal1));
                        break;
                    case 2://TOPRIGHT
                         signal2 = signal2 + 20 < 100 ? signal2 + 20 : 100;
                        strMode = "topright";
                        LogUtil.Logger.Info(string.Format("topright result  = {0}", signal2));
                        break;
                    case 3://BOTTOMLEFT
                        signal3 = signal3 + 20 < 100 ? signal3 + 20 : 100;
                        // Mode 3 boosts signal3, and signal3 is written to Bottomright below, so
                        // the label and the boosted field agree.
                        strMode = "bottomright";
                        LogUtil.Logger.Info(string.Format("bottomright result = {0}", signal3));
                        break;
                    case 4://BOTTOMRIGHT
                        signal4 = signal4 + 20 < 100 ? signal4 + 20 : 100;
                        strMode = "bottomleft";
                        LogUtil.Logger.Info(string.Format("bottomleft result = {0}", signal4));
                        break;
                    case 5://ALL
                        // Mode 5 zeroes all four signals and leaves Orientation empty.
                        signal1 = 0;
                        signal2=0;
                        signal3=0;
                        signal4=0;
                        break;
                    default:
                        break;
                }
            smartAntennaInfoRes.Orientation = strMode;
            // Field pairing: signal3 goes to Bottomright and signal4 to Bottomleft, matching the
            // labels chosen in the switch above.
            smartAntennaInfoRes.Topleft=signal1.ToString();
            smartAntennaInfoRes.Topright=signal2.ToString();
            smartAntennaInfoRes.Bottomright=signal3.ToString();
            smartAntennaInfoRes.Bottomleft=signal4.ToString();
            response.Payload = smartAntennaInfoRes.ToJson();
           LogUtil.Logger.Info("get antenna status result json = " + response.Payload);
            return response;
        }
        internal static Response SetSmartAntennaCommand(string payload,Action<Response> progressCallback)
        {
            LogUtil.Logger.Info("SetSmartAntennaCommand command " + payload);
            // An empty or null payload keeps this "0", so the antenna is switched off.
            string strValue = "0";
            if (!string.IsNullOrEmpty(payload))
            {
                 JObject jsonPayload = (JObject)JsonConvert.DeserializeObject(payload);
                // Appending string.Empty turns a missing status key into an empty string. A JValue
                // prints without quotes, so a number 1 and a string "1" both give "1".
                strValue = jsonPayload["status"]+string.Empty;
            }
            else
            {
                LogUtil.Logger.Info("SetSmartAntennaCommand payload is null, set default antenna status = 0.");
            }
            LogUtil.Logger.Info("ui set smart antenna status = " + strValue);
            var response = new Response()
            {
                ErrorCode = ((int)SmartAntennaResponseErrorCode.Succeed),
                ErrorDesc = "Succeed",
                Payload = String.Empty,
                Type = ResponseType.OneTime
            };
            // Only exactly "1" or "0" reaches the agent. Anything else gets Payload "false" and a
            // changed ErrorDesc, while ErrorCode stays Succeed.
            if( strValue =="1")
            {
                LogUtil.Logger.Info("start smart antenna.");

                SmartAntennaAgent.GetInstance().SetSmartAntennaStatus(1);
                response.Payload = "true";
            }else if(strValue=="0")
            {
                LogUtil.Logger.Info("stop smart antenna.");
                SmartAntennaAgent.GetInstance().SetSmartAntennaStatus(0);
                response.Payload = "true";
            }
            else
            {
                LogUtil.Logger.Info("ui set error msg = " + strValue);
                response.ErrorDesc = "no valid para";
                response.Payload = "false";
            }
            return response;
        }
        /// <summary>
        /// Runs one poll for the watcher and returns its results through the ref parameters. Status
        /// ends as 0 when the UI switch is off, -1 for no connection or Ethernet, and otherwise
        /// whatever the agent reports for Wi-Fi.
        /// </summary>
        public static void MonitorSmartAntennaStatus(ref int connectType, ref int status, ref string strMode, ref int signal1, ref int signal2, ref int signal3, ref int signal4)
        {
            // Outputs are reset first so that an early return or a failed poll reports zeros
            // rather than the caller's earlier values.
            connectType = 0;
            status = 0;
            signal1 = 0;
            signal2 = 0;
            signal3 = 0;
            signal4 = 0;
            int nMode = 0;
            try
            {
                //1.check UIstatus. open or close
                int ui_status = SmartAntennaAgent.GetInstance().GetSmartAntennaUIStatus();
                // This returns before strMode is reset, so strMode keeps the caller's value;
                // MonitorStatus always passes an empty string.
                if(ui_status == 0)
                {
                    status = 0;
                    LogUtil.Logger.Info(" smartantenna UI status is close.");
                    // Resetting the count here means a scan run interrupted by the UI switch does
                    // not carry over into the next one.
                    scanTimes = 0;
                    return;
                }
                //2.check connect type
                connectType=GetAdpterConcetionType();
                switch (connectType)
                {
                    case (int)ConnectionTyoe.NoInternet:
                        LogUtil.Logger.Info("not internet. smart antenna disable.");
                        scanTimes = 0;
                        // -1 is reported for both no connection and Ethernet, and the watcher
                        // shows it as "disable".
                        status = -1;
                        break;
                    case (int)ConnectionTyoe.Wifi:
                        SmartAntennaAgent.GetInstance().GetSmartAntennaStatus(ref status, ref nMode, ref signal1, ref signal2, ref signal3, ref signal4);
                        LogUtil.Logger.Info(string.Format("status = {0}, mode = {1},signal1={2},signal2={3},signal3={4},signal4={5}", status, nMode, signal1, signal2, signal3, signal4));
                         if (status == 20)
                        {
                            LogUtil.Logger.Info("antenna is scanning.");
                            scanTimes++;
                            // Fires once the count passes 10, that is on the 11th consecutive
                            // scanning poll. With the watcher's two-second pause, that is about 20
                            // seconds of scanning. The count then starts again from 0, so a long
                            // scan raises the event repeatedly.
                            if (scanTimes > 10)
                            {
                                Event eventMessage = new Event
                                {
                                    Name = "SmartAntennaScanOvertime",
                                    EventArgs = new SmartAntennaScanOvertime() { Status = 1 }.ToJson()
                                };
                                LogUtil.Logger.Info(" " + eventMessage.EventArgs + " ");
                                EventHelper.FireCustomEvent(eventMessage);
                                scanTimes = 0;
                                LogUtil.Logger.Info(string.Format("04.18 scan over time,reset scanTimes={0} ", scanTimes));
                            }
                        }
                        else
                        {
                            LogUtil.Logger.Info("antenna is normal.");
                            scanTimes = 0;
                        }
                        break;
                    case (int)ConnectionTyoe.Ethernet:
                        LogUtil.Logger.Info("Ethernet work.");
                        scanTimes = 0;
                        status = -1;
                        break;
                    // Any other connection value leaves status at 0, which the watcher reports as
                    // "close".
                    default:
                        LogUtil.Logger.Info("default break");
                        break;
                }
            }
            catch (Exception)
            {
                // After an exception the outputs keep what was set before the throw, and the
                // orientation step below still runs.
                LogUtil.Logger.Info("GetSmartAntennaStatus error.");
            }
            
            strMode = string.Empty;
            // Applies the same corner boost as GetSmartAntennaCommand. Here mode 5 falls to
            // default, so the signals stay as read and the orientation stays empty.
            switch (nMode)
            {
                case 0://noAntenna
                    break;
                case 1://topleft
                    signal1 = signal1 + 20 < 100 ? signal1 + 20 : 100;
                    strMode = "topleft";
                    LogUtil.Logger.Info(string.Format("topleft result  = {0}", signal1));
                    break; ;
                case 2://topright
                    signal2 = signal2 + 20 < 100 ? signal2 + 20 : 100;
                    strMode = "topright";
                    LogUtil.Logger.Info(string.Format("topright result  = {0}", signal2));
                    break; ;
                case 3://bottomleft
                    signal3 = signal3 + 20 < 100 ? signal3 + 20 : 100;
                     strMode = "bottomright";
                    LogUtil.Logger.Info(string.Format("bottomright result = {0}", signal3));
                    break;
                case 4://bottomright
                    signal4 = signal4 + 20 < 100 ? signal4 + 20 : 100;
                    strMode = "bottomleft";
                    LogUtil.Logger.Info(string.Format("bottomleft result = {0}", signal4));
                    break;

                default:
                    break;
            }
          
        }

        /// <summary>
        /// Every call refreshes lastCallTime, so repeated start calls keep the watcher alive.
        /// Returns true for start, whether or not a thread was already running, and false for stop
        /// or any other value.
        /// </summary>
        public static bool SmartAntennaMonitor(int monitorStatus)
        {
            lock (Lock)
            {
                lastCallTime = DateTime.Now;
                //Enter monitoring start
                if (monitorStatus == (int)SaOnotoringOrder.Start)
                {
                    if (monitoring)
                    {
                        // When already running, no second thread is made; the only effect of the
                        // call is the refreshed lastCallTime.
                        return true;
                    }

                    monitoring = true;
                    monitorThread = new Thread(MonitorStatus);
                    monitorThread.Start();
                    return true;
                }
                
                //end monitoring command stop
                if (monitorStatus == (int)SaOnotoringOrder.Stop)
                {
                    if(monitoring){
                        monitoring = false;
                        // Join runs while Lock is held. The watcher never waits on Lock, so it can
                        // finish its current poll and two-second pause, see monitoring false, and
                        // exit. That can hold this caller for roughly one poll plus the pause.
                        monitorThread.Join();
                    }
                    
                    return false;
                }

            }
            return false;
        }

        /// <summary>
        /// Watcher loop: it polls, compares each value with the last values it sent, fires an event
        /// only on a difference, then sleeps. It exits when monitoring is cleared or the idle
        /// timeout passes.
        /// </summary>
        private static void MonitorStatus()
        {
            int ConnectType = 0;
            int Status = 0;
            int Signal1 = 0;
            int Signal2 = 0;
            int Signal3 = 0;
            int Signal4 = 0;      
            // Orientation starts as null, but each poll yields at least an empty string, so the
            // first pass always counts as a change and sends an initial event.
            string Orientation = null;
            while (monitoring)
            {
                int currentConnectType = 0;
                int currentStatus = 0;
                int currentSignal1 = 0;
                int currentSignal2 = 0;
                int currentSignal3 = 0;
                int currentSignal4 = 0;
                string currentOrientation = string.Empty;

                // 6min timeout exit monitoring
                if ((DateTime.Now - lastCallTime).TotalMinutes > 6 && Monitor.TryEnter(Lock))
                {
                    try
                    {
                        if ((DateTime.Now - lastCallTime).TotalMinutes > 6)
                        {
                            // Clearing the flag here lets the next start call create a fresh
                            // thread.
                            monitoring = false;
                            LogUtil.Logger.Info("overtime ,stop monitor.");
                            return;
                        }
                    }
                    finally
                    {
                        Monitor.Exit(Lock);
                    }
                }
                //get current status
                MonitorSmartAntennaStatus(ref currentConnectType, ref currentStatus, ref currentOrientation, ref currentSignal1, ref currentSignal2, ref currentSignal3, ref currentSignal4);
                 if (currentConnectType != ConnectType || currentStatus != Status || currentSignal1 != Signal1 || 
                    currentSignal2 != Signal2 || currentSignal3 != Signal3 || currentSignal4 != Signal4 || currentOrientation!=Orientation)
                {
                    var _status = "";
                    // Status values other than -1, 0, 1 and 20 send an empty status string.
                    switch (currentStatus)
                    {
                        case -1:
                            _status = "disable";
                            break;
                        case 0:
                            _status = "close";
                            // The signals are zeroed before they become the stored baseline, so a
                            // closed state is remembered with zero signals.
                            currentSignal1=0;
                            currentSignal2 = 0;
                            currentSignal3 = 0;
                            currentSignal4 = 0;
                            break;
                        case 1:
                            _status = "open";
                            break;
                        case 20:
                            _status = "scan";
                            break;
                    }

                    Event eventMessage = new Event
                    {
                        Name = "SmartAntennaStatusChange",
                        EventArgs = new SmartAntennaEventArgs() { Status = _status, SAConnectType = currentConnectType, Orientation=currentOrientation, Topleft = currentSignal1.ToString(), Topright = currentSignal2.ToString(), Bottomleft = currentSignal4.ToString(),Bottomright=currentSignal3.ToString()}.ToJson()
                    };
                    LogUtil.Logger.Info(" " + eventMessage.EventArgs + " ");
                    EventHelper.FireCustomEvent(eventMessage);
                    // The baseline is updated only after the event is sent, so the next event
                    // needs a further change.
                    ConnectType = currentConnectType;
                    Status = currentStatus;
                    Signal1 = currentSignal1;
                    Signal2 = currentSignal2;
                    Signal3 = currentSignal3;
                    Signal4 = currentSignal4;
                    Orientation = currentOrientation;

                }
                Thread.Sleep(2000);
            }
        }
         /// <summary>
         /// Parses "status" the same way as SetSmartAntennaCommand; an empty payload means "0" and
         /// stops the watcher. The Payload reports the requested action, and the return value of
         /// SmartAntennaMonitor is not used.
         /// </summary>
         internal static Response SetSmartAntennaMonitor(string payload, Action<Response> progressCallback)
         {
             LogUtil.Logger.Info("SetSmartAntennaMonitor monitor " + payload);
             string strValue = "0";
             if (!string.IsNullOrEmpty(payload))
             {
                 JObject jsonPayload = (JObject)JsonConvert.DeserializeObject(payload);
                 strValue = jsonPayload["status"] + string.Empty;
             }
             else
             {
                 LogUtil.Logger.Info("SetSmartAntennaMonitor payload is null.");
             }
             LogUtil.Logger.Info("ui set smart antenna monitorstatus = " + strValue);
             var response = new Response()
             {
                 ErrorCode = ((int)SmartAntennaResponseErrorCode.Succeed),
                 ErrorDesc = "Succeed",
                 Payload = String.Empty,
                 Type = ResponseType.OneTime
             };
             if (strValue == "1")
             {
                 LogUtil.Logger.Info("start smart antenna monitor.");
                 SmartAntennaMonitor(1);
                 response.Payload = "start";
             }
             else if (strValue == "0")
             {
                 LogUtil.Logger.Info("stop smart antenna monitor.");
                 SmartAntennaMonitor(0);
                 response.Payload = "stop";
             }
             else
             {
                 LogUtil.Logger.Info("ui set error msg = " + strValue);
                 response.ErrorDesc = "no valid para";
                 response.Payload = "false";
             }
             return response;
         }
 
         internal static void InitEvent()
        {
            // Removing before adding keeps a single subscription even when this runs more than
            // once.
            SmartAntennaAgent.EventLogChanged -= new SmartAntennaAgent.DeleLogCallback(SmartAntennaAgent_EventLogChanged);
            SmartAntennaAgent.EventLogChanged += SmartAntennaAgent_EventLogChanged;
        }

        private static void SmartAntennaAgent_EventLogChanged(string wlog)
        {
            LogUtil.Logger.Info("log = " + wlog);
        }
        /// <summary>
        /// Classifies the network through WMI: each IP-enabled adapter whose Caption contains
        /// "Wi-Fi" or "Ethernet" sets a flag, using a case-sensitive substring match.
        /// </summary>
        private static int GetAdpterConcetionType()
        {

            int nWifi = 0;
            int nNet = 0;
            int ret = 0;
            using (ManagementClass mc = new ManagementClass("Win32_NetworkAdapterConfiguration"))
            using (ManagementObjectCollection moc = mc.GetInstances())
            {
            foreach (ManagementObject mo in moc)
            {
                if ((bool)mo["IPEnabled"])
                {
                    string mCaption = mo["Caption"].ToString();
                    LogUtil.Logger.Info("adpterCaption : " + mCaption);
                    if (mCaption.Contains("Wi-Fi"))
                    {
                        nWifi = 1;
                        LogUtil.Logger.Info("wifi concetion");
                    }
                    else if (mCaption.Contains("Ethernet"))
                    {
                        nNet = 1;
                        LogUtil.Logger.Info("ethernet concetion");
                    }
                }

                // Each adapter object is disposed after it is inspected, whether or not it
                // matched.
                mo.Dispose();
            }
            }
            // Ethernet wins when both are found. For example, Wi-Fi plus Ethernet gives Ethernet,
            // and Wi-Fi alone gives Wifi. If neither is found, ret stays 0.
            if (nNet == 1)
            {
                ret = (int)ConnectionTyoe.Ethernet;
            }
            if (nWifi == 1 && nNet == 0)
            {
                ret = (int)ConnectionTyoe.Wifi;
            }
            LogUtil.Logger.Info(string.Format("concetionType : {0}", ret));
            return ret;
        }
    }
}
