using System;
using System.Collections.Generic;
using System.IO;
using Evritra.VantageService.Utilities;
using Newtonsoft.Json;
using Rendavan.Environment;

namespace Rendavan.Util
{
    /// <summary>
    /// Records the engine's metric events, one JSON line each, in session\metrics.log of the
    /// engine's data folder, when metrics are enabled.
    /// </summary>
    public static class NewMetricCollection
    {
        private static readonly object fileLock = new object();

        public static string MetricsFilePath
        {
            get { return Path.Combine(EnvironmentManager.GetAppDataFolder(), "session", "metrics.log"); }
        }

        /// <summary>
        /// launchMode null: the session's MetricEventFactory.LaunchMode.
        /// </summary>
        public static void Exception(MetricEventFactory.ExceptionEventTaskParams taskParams, string launchMode = null)
        {
            Write(MetricEventFactory.Constants.TaskName.Exception.ToString(), launchMode ?? MetricEventFactory.LaunchMode, taskParams, null, null, null);
        }

        public static void Exception(MetricEventFactory.NotMatchWithLastTimeExceptionTaskParams taskParams, string launchMode)
        {
            Write(MetricEventFactory.Constants.TaskName.Exception.ToString(), launchMode, taskParams, null, null, null);
        }

        public static void ApplicabilityException(MetricEventFactory.ApplicabilityExceptionTaskParams taskParams)
        {
            Write(MetricEventFactory.Constants.TaskName.Exception.ToString(), MetricEventFactory.LaunchMode, taskParams, null, null, null);
        }

        public static void DownloadXml(string launchMode, int taskCount, MetricEventFactory.CheckForUpdatesEventTaskParams taskParams, string duration, string result, string resultDescription)
        {
            Write(MetricEventFactory.Constants.TaskName.DownloadXml.ToString(), launchMode, taskParams, duration, result, new { TaskCount = taskCount, ResultDescription = resultDescription });
        }

        public static void EvaluateUpdates(string launchMode, int updateCount, MetricEventFactory.CheckForUpdatesEventTaskParams taskParams, string duration, string result, List<MetricEventFactory.EvaluateUpdatesEventDescription> descriptions)
        {
            Write(MetricEventFactory.Constants.TaskName.EvaluateUpdates.ToString(), launchMode, taskParams, duration, result, new { UpdateCount = updateCount, Updates = descriptions });
        }

        public static void InstallUpdate(string launchMode, MetricEventFactory.InstallUpdateEventTaskParams taskParams, string installTime, string result, string resultDescription)
        {
            Write(MetricEventFactory.Constants.TaskName.InstallUpdate.ToString(), launchMode, taskParams, installTime, result, resultDescription);
        }

        public static void Exception(MetricEventFactory.NotMatchWithLastTimeExceptionTaskParams taskParams)
        {
            Exception(taskParams, MetricEventFactory.LaunchMode);
        }

        public static void CheckForUpdates(string launchMode, int updateCount, MetricEventFactory.CheckForUpdatesEventTaskParams taskParams, string duration, string result, List<MetricEventFactory.CheckForUpdatesEventUpdateDescrption> updates = null)
        {
            Write("CheckForUpdates", launchMode, taskParams, duration, result, new { UpdateCount = updateCount, Updates = updates });
        }

        /// <summary>
        /// The user's answer on the reboot notification and how often "later" was chosen before.
        /// </summary>
        public static void ClickRebootNotification(MetricEventFactory.Constants.RebootNotificationAction action, int clickedLaterCount)
        {
            Write("ClickRebootNotification", MetricEventFactory.LaunchMode, null, null, action.ToString(), new { ClickedLaterCount = clickedLaterCount });
        }

        public static void UpdateCanceledInDNDMode()
        {
            Write("UpdateCanceledInDNDMode", MetricEventFactory.LaunchMode, null, null, MetricEventFactory.Constants.TaskResult.Canceled.ToString(), null);
        }

        /// <summary>
        /// The state of the Background Intelligent Transfer Service, which downloads use.
        /// </summary>
        public static void BITSStatus()
        {
            string status;
            try
            {
                using (System.ServiceProcess.ServiceController bits = new System.ServiceProcess.ServiceController("BITS"))
                {
                    status = bits.Status.ToString();
                }
            }
            catch (Exception ex)
            {
                status = "Unavailable: " + ex.Message;
            }
            Write("BITSStatus", MetricEventFactory.LaunchMode, null, null, status, null);
        }

        private static void Write(string taskName, string launchMode, object taskParams, string duration, string result, object description)
        {
            if (!EnvironmentManager.Instance.MetricsEnabled)
            {
                return;
            }
            try
            {
                string line = JsonConvert.SerializeObject(new
                {
                    Time = DateTime.Now,
                    TaskName = taskName,
                    LaunchMode = launchMode,
                    RepositoryType = MetricEventFactory.RepositoryType,
                    TaskParams = taskParams,
                    Duration = duration,
                    Result = result,
                    Description = description
                });
                lock (fileLock)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(MetricsFilePath));
                    File.AppendAllText(MetricsFilePath, line + System.Environment.NewLine);
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("Failed to record the metric " + taskName + ": " + ex.Message);
            }
        }
    }
}
