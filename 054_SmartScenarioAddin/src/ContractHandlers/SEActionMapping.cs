/*
 * Maps a scene-mode payload string to one ScenarioAgent mode call, and picks the auto or manual
 * reset path from the agent's SmartMode flag. Setting a mode first toggles the add-in keep-alive,
 * then resets feature sync, runs the matching mode call, and blocks on the agent's
 * SetSceneModeEventSignal before returning the mode call's text.
 */
using Evritra.VantageService.Utilities.Addin;
using Evritra.VantageService.Utilities.LogUtil;
using Newtonsoft.Json;

namespace SmartScenarioAddin.ContractHandlers
{
    public static class SEActionMapping
    {
        public static string SetSceneModeMapping(string payload)
        {
            // Only payload "2" requests keep-alive; every other value, including unrecognized
            // ones, cancels it.
            if (payload == "2")
            {
                AddinEnvironment.RequestKeepAlive();
                Logger.Info("SetSceneModeMapping:  RequestKeepAlive");  
            }
            else
            {
                AddinEnvironment.CancelKeepAlive();
                Logger.Info("SetSceneModeMapping:  CancelKeepAlive");  
            }

            // Default mode sync setting
            string rspText = string.Empty;
                       
            // Runs for every payload, even one the switch below rejects.
            ScenarioAgent.Instance.SyncFeaturesSettings(false, 0);
            switch (payload)
            {
                case "2":   // smart
                   rspText =  ScenarioAgent.Instance.SetModeSmart();
                   break;
                case "3":   // work
                    rspText = ScenarioAgent.Instance.SetModeWork();
                    break;
                case "4":   // study
                    rspText = ScenarioAgent.Instance.SetModeStudy();
                    break;
                case "5":   // game
                    rspText = ScenarioAgent.Instance.SetModeGame();
                    break;
                case "6":   // movie
                    rspText = ScenarioAgent.Instance.SetModeVideo();
                    break;
                case "8":   // meeting
                    rspText = ScenarioAgent.Instance.SetModeMeeting();
                    break;
                case "9":   // dcc
                    rspText = ScenarioAgent.Instance.SetModeDcc();
                    break;                    
                // An unrecognized payload leaves rspText empty and sets the signal itself, so the
                // WaitOne below returns instead of blocking.
                default:
                    Logger.Warn("Error set mode payload: " + payload);
                    ScenarioAgent.Instance.SetSceneModeEventSignal.Set();
                    break;
            }

            // For the recognized modes nothing in this method sets the signal, so the return waits
            // until it is set elsewhere.
            ScenarioAgent.Instance.SetSceneModeEventSignal.WaitOne();
            return rspText;                   
        }

        /// <summary>
        /// Ignores payload; which reset runs depends only on SmartMode.
        /// </summary>
        public static string ResetSceneMapping(string payload)
        {
            if(ScenarioAgent.Instance.SmartMode)
            {
                return ScenarioAgent.Instance.AutoReset();
            }
            else
            {               
                return ScenarioAgent.Instance.ManualReset();               
            }
        }

    }
}
