/*
 * Posts metric text to a collection endpoint over HTTP. The static Instance wires in the network
 * monitor and a WebRequestAgent. Init must run first: it creates the cancellation source, resolves
 * the endpoint, subscribes to network changes and takes the initial availability. SendAsync then
 * posts on the thread pool through SendEventAsync and SendDataAsync, but only while initialized
 * and online, and HTTP status codes are mapped to MetricsPostResult. A send that is skipped or
 * fails is only logged; nothing is queued here.
 */
using System;
using Evritra.VantageService.Utilities.LogUtil;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using DraneVo.Features.Network;
using DraneVo.Features.Metrics.Utilities;

namespace DraneVo.Features.Metrics.Services
{
    internal class MetricsPostResult
    {
        /// <summary>
        /// A result starts as not successful and not ignored, with ErrorCode 200; only
        /// SendDataAsync replaces the code with the real status, so the cancel and exception paths
        /// report failure while still carrying 200.
        /// </summary>
        public MetricsPostResult()
        {
            Success = false;
            IgnoreEvent = false;
            ErrorCode = 200;
        }

        public bool Success { get; set; }

        public bool IgnoreEvent { get; set; }

        public int ErrorCode { get; set; }
    }

    internal class MetricsDeliveryService
    {
        /// <summary>
        /// GetDateTimeWithTimeZone combines these two formats.
        /// </summary>
        internal const string DateFormat = "yyyy-MM-dd";
        internal const string TimeFormat = "HH:mm:ss";

        private readonly INetworkMonitorService _networkMonitorService;
        private IWebRequestAgent _webRequestAgent;
        private CancellationTokenSource _cancellationTokenSource;
        private Uri _endPointUri;
        /// <summary>
        /// Volatile, so the unlocked checks in Init and SendAsync see the flag set under the lock
        /// by another thread.
        /// </summary>
        private volatile bool _isInit;
        private bool _isNetworkAvailible;
        private int _maxSleepInterval = 30 * 1000;  // 30s

        public static readonly MetricsDeliveryService Instance =
            new MetricsDeliveryService(NetworkMonitorService.Instance, new WebRequestAgent());

        public int MaxRetryCount { get; set; } = 50;

        public int MaxSleepInterval
        {
            get => _maxSleepInterval;
            // Values under 3000 ms are raised to 3000: 1000 becomes 3000, while 45000 is kept.
            set => _maxSleepInterval = value < 3 * 1000 ? 3 * 1000 : value;
        }

        public bool MetricsEnabled { get; set; }

        private MetricsDeliveryService(INetworkMonitorService networkMonitorService, IWebRequestAgent webRequestAgent)
        {
            _networkMonitorService = networkMonitorService;
            _webRequestAgent = webRequestAgent;
        }

        /// <summary>
        /// Double-checked: only the first call creates the token source and subscribes to
        /// NetworkChanged, so the handler is attached once; every later call just updates the
        /// endpoint under the lock.
        /// </summary>
        public void Init(string ludpServerUrl)
        {
            if (!_isInit)
            {
                lock (this)
                {
                    if (_isInit)
                    {
                        SetEndPoint(ludpServerUrl);
                    }
                    else
                    {
                        _cancellationTokenSource = new CancellationTokenSource();
                        SetEndPoint(ludpServerUrl);
                        _networkMonitorService.NetworkChanged += OnNetworkStateChange;
                        // The monitor's current state is copied so sends work before any network
                        // change event arrives.
                        _isNetworkAvailible = _networkMonitorService.LastNetworkAvailable;
                        _isInit = true;
                    }
                }
            }
            else
            {
                lock (this)
                {
                    SetEndPoint(ludpServerUrl);
                }
            }
        }

        /// <summary>
        /// Fire-and-forget: the caller returns at once, and blocking on Result happens on a pool
        /// thread. Success or a 450/451 status ends quietly; being uninitialized, offline or any
        /// other status falls through to the info log.
        /// </summary>
        public void SendAsync(string metricData, string options = "")
        {
            Task.Run(() =>
            {
                // _isNetworkAvailible is taken from the network monitor at Init and on each
                // network state change.
                if (_isInit && _isNetworkAvailible)
                {
                    Task<MetricsPostResult> sendTask = SendEventAsync(metricData, _cancellationTokenSource.Token);
                    if (sendTask.Result.Success || sendTask.Result.IgnoreEvent)
                    {
                        return;
                    }
                }

                LogUtil.Logger.Info("Active metric delivery signal since new metrics come");
            });
        }

        internal static StringContent ConvertLudpDataToText(string ludpData)
        {
            // StringContent built from a plain string is sent as text/plain in UTF-8.
            return new StringContent(ludpData);
        }

        /// <summary>
        /// For 14:05:09 at a local offset of -05:00 the result is the day, then
        /// "T14:05:09-05:00:00". A positive offset has no plus sign ("02:00:00"), the offset is
        /// taken for the current moment rather than for time, and "00:00:00" is used if the lookup
        /// throws.
        /// </summary>
        internal static string GetDateTimeWithTimeZone(DateTime time)
        {
            var timeStr = time.ToString(TimeFormat);
            var dayStr = time.ToString(DateFormat);
            var timeZone = "00:00:00";
            try
            {
                timeZone = TimeZoneInfo.Local.GetUtcOffset(DateTime.Now).ToString();
            }
            catch
            {
            }

            return dayStr + "T" + timeStr + timeZone;
        }

        /// <summary>
        /// Returns a result instead of throwing, so Result in SendAsync does not fault; exceptions
        /// from SendDataAsync become a failed, non-ignored result. The content is disposed once the
        /// post finishes.
        /// </summary>
        private async Task<MetricsPostResult> SendEventAsync(string data, CancellationToken cancellationToken)
        {
            var result = new MetricsPostResult();
            try
            {
                using (StringContent postDataText = ConvertLudpDataToText(data))
                {
                    // Once cancellation is requested the post is skipped and reported as a plain
                    // failure.
                    if (cancellationToken.IsCancellationRequested)
                    {
                        result.Success = false;
                        result.IgnoreEvent = false;
                        return result;
                    }

                    result = await SendDataAsync(_endPointUri, postDataText, cancellationToken);
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("LudpTransmitter: Exception while transmitting LUDP event: " + ex.Message + "\n");
                result.Success = false;
                result.IgnoreEvent = false;
            }

            return result;
        }

        private async Task<MetricsPostResult> SendDataAsync(Uri uri, StringContent postData, CancellationToken cancellationToken)
        {
            var result = new MetricsPostResult();
            var post = await _webRequestAgent.PostAsync(uri, postData, cancellationToken);

            // 200 means success; 450 and 451 mark the event as ignored so SendAsync drops it;
            // anything else, including -1 from a request that threw, is a plain failure.
            switch (post.Item2)
            {
                case 200:
                    result.Success = true;
                    break;

                case 450:
                case 451:
                    result.Success = false;
                    result.IgnoreEvent = true;
                    LogUtil.Logger.Warn($"LudpTransmitter: Response from Metric Collection SendData reports fail: {post.Item2}");
                    break;

                default:
                    LogUtil.Logger.Warn($"LudpTransmitter: un expected response from Metric Collection SendData {post.Item2}");
                    break;
            }

            result.ErrorCode = post.Item2;

            return result;
        }

        private void OnNetworkStateChange(object sender, string available)
        {
            // Only the exact string "available" counts as online; any other value means offline.
            _isNetworkAvailible = available == "available";
            LogUtil.Logger.Info("Active metric delivery signal since network state change");
        }

        private void SetEndPoint(string ludpServerUrl)
        {
            // A null or empty URL falls back to the built-in default endpoint.
            if (string.IsNullOrEmpty(ludpServerUrl))
            {
                ludpServerUrl = "https://metrics-collector.example/PCJson";
            }

            // An identical URL, compared case-insensitively, keeps the existing Uri; an invalid
            // string falls back to the default with a warning.
            if (_endPointUri != null && string.Compare(_endPointUri.ToString(), ludpServerUrl, StringComparison.OrdinalIgnoreCase) == 0)
            {
                return;
            }

            try
            {
                _endPointUri = new Uri(ludpServerUrl);
            }
            catch (Exception ex)
            {
                _endPointUri = new Uri("https://metrics-collector.example/PCJson");
                LogUtil.Logger.Warn("LudpTransmitter: LUDP endpoint was set to default address: " + ex.Message);
            }
        }
    }
}
