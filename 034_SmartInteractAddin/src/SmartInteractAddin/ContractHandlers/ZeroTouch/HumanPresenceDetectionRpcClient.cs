/*
 * Wraps one driver-side human presence detection object and turns its calls into integer error
 * codes and hand-built JSON strings. The constructor creates the driver object through Init. Every
 * method that talks to the driver first checks for a missing object and then returns -255 or a
 * fixed fallback value. Setters return 0 on success, -1 when the driver call throws, and -2 from
 * the two distance setters when the value is not a defined enum member. Driver change
 * notifications reach callers only after RegisterCallback: the handler formats the new settings as
 * JSON and raises StatusUpdated on a thread-pool task. ReConnect and Disconnect each drop one
 * subscription and dispose the driver object; ReConnect then creates a fresh one.
 */
using Evritra.VantageService.Utilities;
using SmartSenseHsaRpcClient;
using System;
using System.Threading.Tasks;

namespace SmartInteractAddin.ContractHandlers.ZeroTouch
{
    /// <summary>
    /// Note: Init() must be called before working with RpcClient.
    /// </summary>
    public sealed class HumanPresenceDetectionRpcClient
    {
        /// <summary>
        /// Driver object. It is null when Init failed or after Disconnect, and every method below
        /// treats null as "not available".
        /// </summary>
        private HumanPresenceDetection _rpcClient;
        /// <summary>
        /// Creating the wrapper tries the driver connection at once. A failure is only logged, so
        /// callers learn of it through the -255 or fallback results.
        /// </summary>
        public HumanPresenceDetectionRpcClient()
        {
            // Init is private and is reached only from here and from ReConnect.
            Init();
        }
        /// <summary>
        /// Raised with a JSON settings string from a thread-pool task, not from the driver's
        /// callback thread. That JSON omits videoAutoPauseResumeVersion, which GetAllSetting
        /// includes, so the two shapes differ.
        /// </summary>
        public event EventHandler<string> StatusUpdated;

        /// <summary>
        /// Gets and sets event callback count
        /// </summary>
        public int EventUsedCount { get; set; }

        /// <summary>
        /// Register Rpc client from smart sense driver
        /// </summary>
        public int RegisterCallback()
        {
            try
            {
                // With no driver object nothing is subscribed, and the count is returned
                // unchanged.
                if (_rpcClient != null)
                {
                    // C# events accept the same handler more than once. Two calls subscribe it
                    // twice, and each driver update then runs the handler twice.
                    _rpcClient.SettingUpdated += RpcClient_SettingUpdated;

                    // Counts subscriptions so ReConnect and Disconnect know whether an unsubscribe
                    // is needed. It only advances when the += above did not throw.
                    this.EventUsedCount += 1;
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("HumanPresenceDetectionRpcClient RegisterCallback error:" + ex.Message);
            }
            // Returns the count after the call. For example, the first successful registration
            // returns 1; a null driver object or a throwing subscription leaves the count
            // unchanged.
            return this.EventUsedCount;
        }

        /// <summary>
        /// Unregister Rpc client from smart sense driver
        /// </summary>
        public int UnRegisterCallback()
        {
            try
            {
                if (_rpcClient != null)
                {
                    // Removing a handler that is not subscribed does nothing to the event, but the
                    // count below is still decremented. Calls should therefore stay paired with
                    // RegisterCallback.
                    _rpcClient.SettingUpdated -= RpcClient_SettingUpdated;

                    this.EventUsedCount -= 1;
                }
            }
            catch (Exception ex)
            {
                // On an exception the count is left as it was before the call.
                LogUtil.Logger.Error("HumanPresenceDetectionRpcClient UnRegisterCallback error:" + ex.Message);
            }
            return this.EventUsedCount;
        }

        /// <summary>
        /// Makes a full GetAllSetting round trip but compares only the sensor type, so a null
        /// SensorType yields false. A driver exception here is not caught, unlike in the string
        /// version below.
        /// </summary>
        public bool IsCVDSP()
        {
            if (_rpcClient == null)
            {
                return false;
            }
            var allSetting = _rpcClient.GetAllSetting();
            return allSetting.SensorType == SensorType.CVDSP;
        }

        /// <summary>
        /// Return all settings of Smart sense
        /// </summary>
        public string GetAllSetting()
        {

            // Template for string.Format. Doubled braces are literal JSON braces, and placeholders
            // 0 to 15 map to the sixteen arguments that follow, with errorCode last.
            string result = "{{\"capacity\": {0},\"capability\": {1},\"sensorType\":{2},\"approachEnabled\":{3},\"approachDistance\":{4},\"approachDistanceAutoAdjust\":{5},\"presenceLeaveEnabled\":{6}, \"presenceLeaveWaitTime\":{7},\"presenceLeaveCameraAssist\":{8},\"presenceLeaveDistance\":{9}, \"presenceLeaveDistanceAutoAdjust\":{10}, \"videoAutoPauseResumeEnabled\":{11}, \"faceIdRegistered\":{12}, \"videoAutoPauseResumeVersion\":{13}, \"enabledYogaMode\":{14}, \"errorCode\":{15}}}";

            try
            {
                if (_rpcClient != null)
                {
                    var allSetting = _rpcClient.GetAllSetting();
                    // Nullable driver values become the JSON literal null, booleans the lowercase
                    // true or false, and enum values their integer value. For example,
                    // ApproachEnabled = false and an ApproachDistance member with value 2 give
                    // "approachEnabled":false and "approachDistance":2. Capability comes from the
                    // client property, not the setting object. PresenceLeaveWaitTime is inserted
                    // as is, without the null mapping.
                    result = string.Format(result,
                        allSetting.Capacity ? "true" : "false",
                        (int)_rpcClient.Capability,
                        allSetting.SensorType == null ? "null" : ((int)allSetting.SensorType).ToString(),
                        allSetting.ApproachEnabled == null ? "null" : allSetting.ApproachEnabled.Value ? "true" : "false",
                        allSetting.ApproachDistance == null ? "null" : ((int)allSetting.ApproachDistance).ToString(),
                        allSetting.ApproachDistanceAutoAdjust == null ? "null" : allSetting.ApproachDistanceAutoAdjust.Value ? "true" : "false",
                        allSetting.PresenceLeaveEnabled == null ? "null" : allSetting.PresenceLeaveEnabled.Value ? "true" : "false",
                        allSetting.PresenceLeaveWaitTime,
                        allSetting.PresenceLeaveCameraAssist == null ? "null" : allSetting.PresenceLeaveCameraAssist.Value ? "true" : "false",
                        allSetting.PresenceLeaveDistance == null ? "null" : ((int)allSetting.PresenceLeaveDistance).ToString(),
                        allSetting.PresenceLeaveDistanceAutoAdjust == null ? "null" : allSetting.PresenceLeaveDistanceAutoAdjust.Value ? "true" : "false",
                        allSetting.VideoAutoPauseResumeEnabled == null ? "null" : allSetting.VideoAutoPauseResumeEnabled.Value ? "true" : "false",
                        allSetting.FaceIdRegistered == null ? "null" : allSetting.FaceIdRegistered.Value ? "true" : "false",
                        allSetting.VideoAutoPauseResumeVersion == null? "null": ((int)allSetting.VideoAutoPauseResumeVersion).ToString(),
                        allSetting.EnabledYogaMode == null ? "null" : ((int)allSetting.EnabledYogaMode).ToString(),
                        0);
                }
                else
                {
                    // Without a driver object every field is reported as unknown and errorCode is
                    // -255, giving {"capacity": false,"capability": 0,"sensorType":null, ...
                    // "errorCode":-255}.
                    result = string.Format(result, "false", 0, "null", "null", "null", "null", "null", "null", "null", "null", "null", "null", "null", "null", "null", -255);
                }
                return result;
            }
            catch (Exception ex)
            {
                // Reached when the driver query or the formatting throws.
                LogUtil.Logger.Error("Failed to GetAllSetting " + ex.Message);
                // result still holds the raw template here, because the try only assigns it after
                // string.Format succeeds. The fallback can therefore format it again, this time
                // with errorCode -1.
                result = string.Format(result, "false", 0, "null", "null", "null", "null", "null", "null", "null", "null", "null", "null", "null", "null", "null", -1);
                return result;
            }
        }

        /// <summary>
        /// Returns true only when the sensor is CVDSP and the driver reports Capacity true. Any
        /// other sensor type, including null, yields false without looking at Capacity. A driver
        /// exception is not caught.
        /// </summary>
        public bool IsCVDSPZeroTouchSupport()
        {
            bool result = false;
            if (_rpcClient == null)
            {
                return result;
            }
            var allSetting = _rpcClient.GetAllSetting();
            if (allSetting.SensorType == SensorType.CVDSP)
            {
                result = allSetting.Capacity;
            }
            return result;
        }

        /// <summary>
        /// Reset all settings of Smart sense
        /// </summary>
        /// <returns>Return value means error code. Success is 0</returns>
        public long ResetAllSetting()
        {
            // Error code convention shared by every setter below: 0 for success, -255 for no
            // driver object, -1 when the driver call threw. The value is widened to long on
            // return.
            int result = 0;
            try
            {
                if (_rpcClient != null)
                {
                    _rpcClient.ResetAllSetting();
                }
                else
                {
                    // The missing-object case is logged with its code so it can be told apart from
                    // a thrown driver error.
                    result = -255;
                    LogUtil.Logger.Error(string.Format("Failed to ResetAllSetting {0}", result));
                }
            }
            catch (Exception ex)
            {
                result = -1;
                LogUtil.Logger.Error("HumanPresenceDetectionRpcClient ResetAllSetting error:" + ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Enable/Disable Welcome
        /// </summary>
        /// <param name="enabled">True:Enable, False:Disable</param>
        /// <returns>Return value means error code. Success is 0</returns>
        public long SetApproachEnabled(bool enabled)
        {
            int result = 0;
            try
            {
                if (_rpcClient != null)
                {
                    _rpcClient.SetApproachEnabled(enabled);
                }
                else
                {
                    result = -255;
                    LogUtil.Logger.Error(string.Format("Failed to SetApproachEnabled status {0}", result));
                }
            }
            catch (Exception ex)
            {
                result = -1;
                LogUtil.Logger.Error("HumanPresenceDetectionRpcClient SetApproachEnabled error:" + ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Set/Remove Welcome distance.
        /// </summary>
        /// <returns>Return value means error code. Success is 0</returns>
        public long SetApproachDistance(int distance)
        {
            int result = 0;
            try
            {
                if (_rpcClient != null)
                {
                    // A C# enum cast accepts any integer, so integers that are not declared
                    // members of ApproachDistanceType are rejected before the cast. A rejected
                    // value returns -2 and never reaches the driver.
                    bool validateSuccess = Enum.IsDefined(typeof(ApproachDistanceType), distance);
                    if (validateSuccess)
                    {
                        _rpcClient.SetApproachDistance((ApproachDistanceType)distance);
                    }
                    else
                    {
                        result = -2;
                        LogUtil.Logger.Error(string.Format("Failed to SetApproachDistance {0}", result));
                    }
                }
                else
                {
                    result = -255;
                    LogUtil.Logger.Error(string.Format("Failed to SetApproachDistance {0}", result));
                }
            }
            catch (Exception ex)
            {
                result = -1;
                LogUtil.Logger.Error("HumanPresenceDetectionRpcClient SetApproachDistance error:" + ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Enable/Disable Welcome distance auto adjust
        /// </summary>
        /// <param name="enabled">True:Enable, False:Disable</param>
        /// <returns>Return value means error code. Success is 0</returns>
        public long SetApproachDistanceAutoAdjust(bool enabled)
        {
            int result = 0;
            try
            {
                if (_rpcClient != null)
                {
                    _rpcClient.SetApproachDistanceAutoAdjust(enabled);
                }
                else
                {
                    result = -255;
                    LogUtil.Logger.Error(string.Format("Failed to SetApproachDistanceAutoAdjust {0}", result));
                }
            }
            catch (Exception ex)
            {
                result = -1;
                LogUtil.Logger.Error("HumanPresenceDetectionRpcClient SetApproachDistanceAutoAdjust error:" + ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Passes a raw request string to the driver and returns its reply. When the driver object
        /// is missing or the call throws, the caller gets the literal "failed" rather than null or
        /// an empty string.
        /// </summary>
        public string HandleRequest(string request)
        {
            string result = "failed";
            try
            {
                if (_rpcClient != null)
                {
                    result = _rpcClient.HandleRequest(request);
                }
                else
                {
                    LogUtil.Logger.Error("Failed to HandleRequest " + result);
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("HumanPresenceDetectionRpcClient HandleRequest error:" + ex.Message);
            }
            return result;
        }

        public long SetPresenceLeaveEnabled(bool enabled)
        {
            int result = 0;
            try
            {
                if (_rpcClient != null)
                {
                    _rpcClient.SetPresenceLeaveEnabled(enabled);
                }
                else
                {
                    result = -255;
                    LogUtil.Logger.Error(string.Format("Failed to SetPresenceLeaveEnabled {0}", result));
                }
            }
            catch (Exception ex)
            {
                result = -1;
                LogUtil.Logger.Error("HumanPresenceDetectionRpcClient SetPresenceLeaveEnabled error:" + ex.Message);
            }
            return result;
        }

        public long SetPresenceLeaveWaitTime(int waitTime)
        {
            int result = 0;
            try
            {
                if (_rpcClient != null)
                {
                    // The int is cast to uint before the call. In C#'s default unchecked context a
                    // negative value such as -1 becomes 4294967295, and no enum check applies
                    // here.
                    _rpcClient.SetPresenceLeaveWaitTime((uint)waitTime);
                }
                else
                {
                    result = -255;
                    LogUtil.Logger.Error(string.Format("Failed to SetPresenceLeaveWaitTime {0}", result));
                }
            }
            catch (Exception ex)
            {
                result = -1;
                LogUtil.Logger.Error("HumanPresenceDetectionRpcClient SetPresenceLeaveWaitTime error:" + ex.Message);
            }
            return result;
        }

        public long SetPresenceLeaveCameraAssist(bool enabled)
        {
            int result = 0;
            try
            {
                if (_rpcClient != null)
                {
                    _rpcClient.SetPresenceLeaveCameraAssist(enabled);
                }
                else
                {
                    result = -255;
                    LogUtil.Logger.Error(string.Format("Failed to SetPresenceLeaveCameraAssist {0}", result));
                }
            }
            catch (Exception ex)
            {
                result = -1;
                LogUtil.Logger.Error("HumanPresenceDetectionRpcClient SetPresenceLeaveCameraAssist error:" + ex.Message);
            }
            return result;
        }

        public long SetPresenceLeaveDistance(int distance)
        {
            int result = 0;
            try
            {
                if (_rpcClient != null)
                {
                    // Same guard as SetApproachDistance, but against PresenceLeaveDistanceType: an
                    // undefined integer returns -2 without a driver call.
                    bool validateSuccess = Enum.IsDefined(typeof(PresenceLeaveDistanceType), distance);
                    if (validateSuccess)
                    {
                        _rpcClient.SetPresenceLeaveDistance((PresenceLeaveDistanceType)distance);
                    }
                    else
                    {
                        result = -2;
                        LogUtil.Logger.Error(string.Format("Failed to SetPresenceLeaveDistance {0}", result));
                    }
                }
                else
                {
                    result = -255;
                    LogUtil.Logger.Error(string.Format("Failed to SetPresenceLeaveDistance {0}", result));
                }
            }
            catch (Exception ex)
            {
                result = -1;
                LogUtil.Logger.Error("HumanPresenceDetectionRpcClient SetPresenceLeaveDistance error:" + ex.Message);
            }
            return result;
        }

        public long SetPresenceLeaveDistanceAutoAdjust(bool enabled)
        {
            int result = 0;
            try
            {
                if (_rpcClient != null)
                {
                    _rpcClient.SetPresenceLeaveDistanceAutoAdjust(enabled);
                }
                else
                {
                    result = -255;
                    LogUtil.Logger.Error(string.Format("Failed to SetPresenceLeaveDistanceAutoAdjust {0}", result));
                }
            }
            catch (Exception ex)
            {
                result = -1;
                LogUtil.Logger.Error("HumanPresenceDetectionRpcClient SetPresenceLeaveDistanceAutoAdjust error:" + ex.Message);
            }
            return result;
        }

        public long SetVideoAutoPauseResume(bool enabled)
        {
            int result = 0;
            try
            {
                if (_rpcClient != null)
                {
                    _rpcClient.SetVideoAutoPauseResume(enabled);
                }
                else
                {
                    result = -255;
                    LogUtil.Logger.Error(string.Format("Failed to SetVideoAutoPauseResume {0}", result));
                }
            }
            catch (Exception ex)
            {
                result = -1;
                LogUtil.Logger.Error("HumanPresenceDetectionRpcClient SetVideoAutoPauseResume error:" + ex.Message);
            }
            return result;
        }

        public long SetEnabledYogaMode(uint mode)
        {
            int result = 0;
            try
            {
                if (_rpcClient != null)
                {
                    // The uint is cast to YogaModeType without an Enum.IsDefined check, so any
                    // value reaches the driver. Only an exception from the driver becomes -1.
                    _rpcClient.SetEnabledYogaMode((YogaModeType)mode);
                }
                else
                {
                    result = -255;
                    LogUtil.Logger.Error(string.Format("Failed to SetEnabledYogaMode {0}", result));
                }
            }
            catch (Exception ex)
            {
                result = -1;
                LogUtil.Logger.Error("HumanPresenceDetectionRpcClient SetEnabledYogaMode error:" + ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Drops the subscription while the old object still exists, disposes it, clears the field,
        /// then creates a new object. Only one subscription is removed, so a count of 2 becomes 1.
        /// Init does not subscribe, so the new object delivers no SettingUpdated notifications
        /// until RegisterCallback is called again.
        /// </summary>
        public void ReConnect()
        {
            if (this.EventUsedCount > 0)
            {
                this.UnRegisterCallback();
            }
            _rpcClient?.Dispose();
            // Clearing the field before Init means a failed Init leaves it null rather than
            // pointing at the disposed object, because a throwing constructor never reaches the
            // assignment.
            _rpcClient = null;
            Init();
        }

        /// <summary>
        /// ReConnect disposes any earlier client before this replaces it.
        /// </summary>
        private void Init()
        {
            try
            {
                // If the constructor throws, the assignment is skipped and the field keeps its
                // earlier value. That value is null both in the constructor and after ReConnect.
                _rpcClient = new HumanPresenceDetection();
                if (_rpcClient == null)
                {
                    LogUtil.Logger.Error("cannot create new instance of HumanPresenceDetectionRpcClient");
                }
            }
            catch (NullReferenceException)
            {
                // A NullReferenceException from the driver constructor is treated as an absent
                // driver and logged at Info level, not as an error.
                LogUtil.Logger.Info("HumanPresenceDetectionRpcClient: smart sense driver may not installed or doesn't work");
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("Failed init HumanPresenceDetectionRpcClient, error:" + ex.Message);
            }
        }

        private void RpcClient_SettingUpdated(object sender, HumanPresenceDetectionSetting e)
        {
            try
            {
                // Snapshots the field so that a concurrent ReConnect or Disconnect setting it to
                // null cannot break the Capability read. Without a driver object, capability falls
                // back to 0.
                var client = _rpcClient;
                int capability = client == null ? 0 : (int)client.Capability;
                // Formatting and StatusUpdated run on a thread-pool task, so the driver's callback
                // returns without waiting for subscribers. The outer catch covers only the
                // snapshot and the scheduling, not the task body.
                Task.Run(() =>
                {
                    // Has fifteen placeholders: the GetAllSetting fields minus
                    // videoAutoPauseResumeVersion. enabledYogaMode is therefore {13} and errorCode
                    // is {14}, which is always 0 here.
                    string result = "{{\"capacity\": {0},\"capability\": {1},\"sensorType\":{2},\"approachEnabled\":{3},\"approachDistance\":{4},\"approachDistanceAutoAdjust\":{5},\"presenceLeaveEnabled\":{6}, \"presenceLeaveWaitTime\":{7},\"presenceLeaveCameraAssist\":{8},\"presenceLeaveDistance\":{9}, \"presenceLeaveDistanceAutoAdjust\":{10}, \"videoAutoPauseResumeEnabled\":{11}, \"faceIdRegistered\":{12}, \"enabledYogaMode\":{13}, \"errorCode\":{14}}}";
                    // Values come from the event's setting object rather than a new driver query;
                    // only capability comes from the client.
                    result = string.Format(result,
                        e.Capacity ? "true" : "false",
                        capability,
                        e.SensorType == null ? "null" : ((int)e.SensorType).ToString(),
                        e.ApproachEnabled == null ? "null" : e.ApproachEnabled.Value ? "true" : "false",
                        e.ApproachDistance == null ? "null" : ((int)e.ApproachDistance).ToString(),
                        e.ApproachDistanceAutoAdjust == null ? "null" : e.ApproachDistanceAutoAdjust.Value ? "true" : "false",
                        e.PresenceLeaveEnabled == null ? "null" : e.PresenceLeaveEnabled.Value ? "true" : "false",
                        e.PresenceLeaveWaitTime,
                        e.PresenceLeaveCameraAssist == null ? "null" : e.PresenceLeaveCameraAssist.Value ? "true" : "false",
                        e.PresenceLeaveDistance == null ? "null" : ((int)e.PresenceLeaveDistance).ToString(),
                        e.PresenceLeaveDistanceAutoAdjust == null ? "null" : e.PresenceLeaveDistanceAutoAdjust.Value ? "true" : "false",
                        e.VideoAutoPauseResumeEnabled == null ? "null" : e.VideoAutoPauseResumeEnabled.Value ? "true" : "false",
                        e.FaceIdRegistered == null ? "null" : e.FaceIdRegistered.Value ? "true" : "false",
                        e.EnabledYogaMode == null ? "null" : ((int)e.EnabledYogaMode).ToString(),
                        0);

                    try
                    {
                        // Nothing awaits this task, so subscriber exceptions are caught and logged
                        // here instead of reaching any caller.
                        StatusUpdated?.Invoke(this, result);
                    }
                    catch (Exception ex)
                    {
                        LogUtil.Logger.Error("HumanPresenceDetectionRpcClient StatusUpdated invoke error. " + ex.Message);
                    }
                });
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("HumanPresenceDetectionRpcClient StatusUpdated error. " + ex.Message);
            }
        }

        /// <summary>
        /// Unsubscribes first, then disposes and clears the field. Later calls see a null driver
        /// object and return their -255 or fallback values until ReConnect creates a new one.
        /// </summary>
        public void Disconnect()
        {
            try
            {
                // Unregister
                if (EventUsedCount > 0)
                {
                    UnRegisterCallback();
                }
                // Dispose the instance
                _rpcClient?.Dispose();
                // If Dispose throws, this assignment is skipped and the field still refers to the
                // disposed object; the exception is only logged.
                _rpcClient = null;
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("SmartMotionAlertRpcClient close error " + ex.Message);
            }
        }
    }
}
