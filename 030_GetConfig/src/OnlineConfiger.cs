/*
 * Fetches a configuration string from an online service over HTTP, either blocking (GetConfig) or
 * through a WebClient completion event (GetConfigAsync). Each call passes two gates first.
 * NeedUpdateByTime compares a timestamp saved in AddinSetting under the request URL with
 * ConfigOptions.ExpiredMinutes. NeedUpdateByRatio buckets the hash of the persisted Uuid against
 * the sample rate. Only when both pass and the required device fields are set does it write a new
 * timestamp and send the request, with the device and app fields serialized as JSON into an
 * X-Ab-Params header. Exceptions raised along the way are logged and not rethrown.
 */
using System;
using System.Net;

using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Addin;


namespace GetConfig
{
    public class OnlineConfiger
    {
        private ConfigOptions _configOption { get; set; }
        /// <summary>
        /// Also used as the AddinSetting key under which the last request time is stored, so each
        /// URL keeps its own expiry.
        /// </summary>
        private string _requestUrl = string.Empty;
        
        /// <summary>
        /// Init client with request url and config
        /// </summary>
        /// <param name="requestUrl">Url of the online config service</param>
        /// <param name="options">Config values for client e.g. expired minutes</param>
        public OnlineConfiger(string requestUrl, ConfigOptions options = null)
        {
            _requestUrl = requestUrl;
            //Use default config options if not specified
            _configOption = options ?? new ConfigOptions();
            LogUtil.Logger.Setup("OnlineConfig");
        }

        /// <summary>
        /// Getconfig with given conditions
        /// </summary>
        /// <returns></returns>
        public string GetConfig()
        {
            // Stays empty when a gate blocks the request, a required field is missing, or an
            // exception is caught, so callers get an empty string in all those cases.
            string onlineConfig = string.Empty;
            try
            {
                string lastRequestTimestamp = GetLastTimeStamp(_requestUrl);
                // Reading Uuid here creates and saves one on first use when none is stored.
                LogUtil.Logger.Info("Uuid is:" + _configOption.Uuid);
                LogUtil.Logger.Info(string.Format("SampleRate is:{0}/{1}",
                                                                _configOption.RateNumerator,
                                                                _configOption.RateDenominator));
                LogUtil.Logger.Info("Geo is:" + _configOption.Geo);
                LogUtil.Logger.Info("Get last config stamp is:" + lastRequestTimestamp);
                string serverUrl = _requestUrl;
                LogUtil.Logger.Info("Request is:" + serverUrl);
                // Guid.Parse throws if the stored Uuid is not a GUID, and the catch below turns
                // that into an empty result. Because the Uuid is saved, the hash, and so the
                // selection, stays the same from call to call.
                int hash = Guid.Parse(_configOption.Uuid).GetHashCode();
                // The && short-circuits, so the ratio check and its log lines run only when the
                // saved time has expired.
                if (NeedUpdateByTime(lastRequestTimestamp) && NeedUpdateByRatio(hash))
                {
                    if (!string.IsNullOrEmpty(_configOption.DeviceId) &&
                        !string.IsNullOrEmpty(_configOption.Geo) &&
                        !string.IsNullOrEmpty(_configOption.Locale))
                    {
                        // The timestamp is written before the download, so a failed request still
                        // starts a new expiry window and is not retried until ExpiredMinutes pass,
                        // unless ExpiredMinutes is 0.
                        SaveLastTimestamp(_requestUrl, DateTime.Now.ToString("s"));
                        onlineConfig = RequestForConfig(serverUrl);
                        if (!string.IsNullOrEmpty(onlineConfig))
                        {
                            LogUtil.Logger.Info("Get config:" + onlineConfig);
                        }
                    }
                    else
                    {
                        LogUtil.Logger.Error("DeviceId is empty");
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("Got exception:" + ex.Message);
            }
            return onlineConfig;
        }

        /// <summary>
        /// Get config async
        /// </summary>
        /// <param name="handler">Attach your handler here to get the async config</param>
        public void GetConfigAsync(DownloadStringCompletedEventHandler handler)
        {
            try
            {
                string lastRequestTimestamp = GetLastTimeStamp(_requestUrl);
                LogUtil.Logger.Info("Uuid is:" + _configOption.Uuid);
                LogUtil.Logger.Info(string.Format("SampleRate is:{0}/{1}",
                                                                _configOption.RateNumerator,
                                                                _configOption.RateDenominator));
                LogUtil.Logger.Info("Get last config stamp is:" + lastRequestTimestamp);
                string serverUrl = _requestUrl;
                LogUtil.Logger.Info("Request is:" + serverUrl);
                int hash = Guid.Parse(_configOption.Uuid).GetHashCode();
                if (NeedUpdateByTime(lastRequestTimestamp) && NeedUpdateByRatio(hash))
                {
                    // Unlike GetConfig, only DeviceId is required here; Geo and Locale may be
                    // empty.
                    if (!string.IsNullOrEmpty(_configOption.DeviceId))
                    {
                        // Returns as soon as the download starts. The result, or any download
                        // error, arrives through the handler, not through the catch below.
                        RequestForConfigAsync(serverUrl, handler);
                        SaveLastTimestamp(_requestUrl, DateTime.Now.ToString("s"));
                    }
                    else
                    {
                        LogUtil.Logger.Error("DeviceId is empty");
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("Got exception:" + ex.Message);
            }
        }

        private string RequestForConfig(string serverUrl)
        {
            string onlineConfig = string.Empty;
            using (WebClient client = new WebClient())
            {
                XAbParams param = new XAbParams()
                {
                    Geo = _configOption.Geo,
                    Locale = _configOption.Locale,
                    Uuid = _configOption.Uuid,
                    DeviceId = _configOption.DeviceId,
                    Name = _configOption.Name,
                    Version = _configOption.Version,
                    Category = _configOption.Category
                };

                LogUtil.Logger.Info("Send request with param:\n" + param.ToJson());
                //Param is inside the header
                client.Headers.Add("X-Ab-Params", param.ToJson());
                // Blocks until the response body is read; a network or HTTP error throws out to
                // the catch in GetConfig.
                onlineConfig = client.DownloadString(serverUrl);
                LogUtil.Logger.Info("Response is:\n" + onlineConfig);
            }
            return onlineConfig;
        }

        private void RequestForConfigAsync(string serverUrl, DownloadStringCompletedEventHandler handler)
        {
            XAbParams param = new XAbParams()
            {
                Geo = _configOption.Geo,
                Locale = _configOption.Locale,
                Uuid = _configOption.Uuid,
                DeviceId = _configOption.DeviceId,
                Name = _configOption.Name,
                Version = _configOption.Version,
                Category = _configOption.Category
            };
            LogUtil.Logger.Info("Send request with param:\n" + param.ToJson());

            // Each async request takes its own client, so that only its own handler gets its result.
            WebClient webClient = new WebClient();
            webClient.Headers.Add("X-Ab-Params", param.ToJson());
            if (handler != null)
            {
                // The caller's handler reads the response text, or the error, from the event
                // arguments.
                webClient.DownloadStringCompleted += handler;
                Uri url = new Uri(serverUrl);
                webClient.DownloadStringAsync(url);
            }
        }

        private bool NeedUpdateByTime(string lastRequestTimestamp)
        {
            // Starts true, so a missing timestamp or an ExpiredMinutes of zero both allow a
            // request.
            bool res = true;
            if (_configOption.ExpiredMinutes == 0)
            {
                //need update by default when the time config is not set
                res = true;
            }
            else if (!string.IsNullOrEmpty(lastRequestTimestamp))
            {
                DateTime now = DateTime.Now;
                // Example: last request at 10:00 with ExpiredMinutes 30. At 10:20 the sum 10:30 is
                // later than now, so there is no update; from 10:30 on it updates. Both times are
                // local, from DateTime.Now. An unparsable stored value throws into the caller's
                // catch.
                if (DateTime.Parse(lastRequestTimestamp) + new TimeSpan(0, 0, (int)_configOption.ExpiredMinutes, 0) > now)
                {
                    LogUtil.Logger.Info("Config is not expired.");
                    res = false;
                }
            }
            return res;
        }

        private bool NeedUpdateByRatio(int hashCode)
        {
            bool res = false;
            // The rate must be a fraction no greater than one, with both parts positive.
            // Otherwise, including the default 0/0, the device is never selected. A rate of 3/3
            // selects every device, since buckets 1 to 3 are all at most 3.
            if (_configOption.RateNumerator > 0 && _configOption.RateDenominator > 0 && _configOption.RateDenominator >= _configOption.RateNumerator)
            {
                // Buckets run from 1 to Denominator. Example: rate 1/10, hash -37 gives 37 % 10 +
                // 1 = 8, which is above 1, so the device is not selected. Widened to long so that
                // int.MinValue does not overflow Math.Abs.
                if (Math.Abs((long)hashCode) % _configOption.RateDenominator + 1 <= _configOption.RateNumerator)
                {
                    LogUtil.Logger.Info("Device is selected.");
                    res = true;
                }
                else
                {
                    LogUtil.Logger.Info("Device not selected.");
                }
            }
            return res;
        }

        private void SaveLastTimestamp(string strRequest, string timeStamp)
        {
            // Stored in the sortable "s" form, which DateTime.Parse reads back in
            // NeedUpdateByTime.
            AddinSetting.CurrentUser.Write(strRequest, timeStamp);
        }

        private string GetLastTimeStamp(string strRequest)
        {
            try
            {
                return AddinSetting.CurrentUser.Read(strRequest);
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Warn(ex.Message);
                //Return string.Empty is ok, same as no saved timestamp
                return string.Empty;
            }
        }
    }
}
