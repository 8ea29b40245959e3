/*
 * Sends telemetry for the dependency upgrading and dependency failed pages and for the Try Again
 * and Download buttons on the failed page. Each public method queues its work with Task.Run and
 * returns at once. The queued work fills a metrics model, turns it into a JObject, wraps it in a
 * "PageView" or "FeatureClick" event and sends it. The only shared state is the static network
 * monitor, which the page-view methods read for online status.
 */
using DraneVo.Features.Metrics.Helper;
using DraneVo.Features.Network;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using DraneVo.Features.Metrics.Models;
using static DraneVo.Features.Constants;

namespace VantageShellExtension.Metrics.Helper
{
    public sealed class VantageShellMetricsHelper
    {
        /// <summary>
        /// Read from thread-pool threads, not the caller's thread, because every read happens
        /// inside the queued task.
        /// </summary>
        private static INetworkMonitorService networkMonitorService = NetworkMonitorService.Instance;

        public static void SendDependencyUpgradingPageViewMetrics()
        {
            // The returned Task is discarded, so callers cannot await the send, and exceptions
            // from building or sending never reach them.
            Task.Run(() =>
            {
                // PageDuration is always 0 here.
                PageViewMetrics pageViewMetricsMode = new PageViewMetrics
                {
                    PageName = "Vantage.DependencyUpgradingPage",
                    PageContext = string.Empty,
                    PageDuration = 0,
                    OnlineStatus = networkMonitorService.LastNetworkAvailable != false ? 1 : 0,
                };

                JObject dataObject = pageViewMetricsMode.ToJsonObject();
                // The first argument names the event kind and must match the model: "PageView" for
                // PageViewMetrics.
                MetricsEvent metricsEvent = MetricsUtil.CreateMetricsEvent("PageView", dataObject);
                MetricsUtil.SendMetrics(metricsEvent);
            });
        }

        public static void SendDependencyFailedPageViewMetrics()
        {
            Task.Run(() =>
            {
                PageViewMetrics pageViewMetricsMode = new PageViewMetrics
                {
                    PageName = "Vantage.DependencyFailedPage",
                    PageContext = string.Empty,
                    PageDuration = 0,
                    OnlineStatus = networkMonitorService.LastNetworkAvailable != false ? 1 : 0,
                };

                JObject dataObject = pageViewMetricsMode.ToJsonObject();
                MetricsEvent metricsEvent = MetricsUtil.CreateMetricsEvent("PageView", dataObject);
                MetricsUtil.SendMetrics(metricsEvent);
            });
        }

        public static void SendDependencyTryAgainFeatureClickMetrics()
        {
            Task.Run(() =>
            {
                FeatureClickMetrics featureClickMetricsModel = new FeatureClickMetrics
                {
                    ItemName = "DependencyFailedPage.TryAgain",
                    ItemParent = "Vantage.DependencyFailedPage",
                    ItemValue = string.Empty,
                };

                JObject dataObject = featureClickMetricsModel.ToJsonObject();
                MetricsEvent metricsEvent = MetricsUtil.CreateMetricsEvent("FeatureClick", dataObject);
                MetricsUtil.SendMetrics(metricsEvent);
            });
        }

        public static void SendDependencyDownLoadFeatureClickMetrics()
        {
            Task.Run(() =>
            {
                FeatureClickMetrics featureClickMetricsModel = new FeatureClickMetrics
                {
                    ItemName = "DependencyFailedPage.Download",
                    ItemParent = "Vantage.DependencyFailedPage",
                    ItemValue = string.Empty,
                };

                JObject dataObject = featureClickMetricsModel.ToJsonObject();
                MetricsEvent metricsEvent = MetricsUtil.CreateMetricsEvent("FeatureClick", dataObject);
                MetricsUtil.SendMetrics(metricsEvent);
            });
        }
    }
}
