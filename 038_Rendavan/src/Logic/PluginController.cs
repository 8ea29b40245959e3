/*
 * Keeps one shared controller that starts an update search or a download-and-install pass on a
 * ProgressThread, and exposes that thread's results and its pause, resume and cancel controls.
 * Each of SearchUpdates, DownLoadAndInstallUpdates and DownloadAndInstallUpdatesWithConfirmation
 * replaces the stored progressthread with a new one. As a result, UpdateDetails, Result,
 * ExceptionMessage, PauseDownload, ResumeDownload and Cancel act on whichever operation was
 * started last. Before any operation starts, those members return fallbacks: null, FAILURE, an
 * empty string or false.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

using Rendavan.Beans;
using Rendavan.Environment;
using Rendavan.Sdk.Event;

using Rendavan.Util;
using Telrevex.Util.Enum;

using Evritra.VantageService.Utilities;

namespace Rendavan.Logic
{
    /// <summary>
    /// Class that controls the whole logic process
    /// </summary>
    public class PluginController
    {
        /// <summary>
        /// singleton pattern 
        /// </summary>
        private static PluginController instance;
        /// <summary>
        /// Check status of Download thread
        /// </summary>
        private ProgressThread progressthread = null;

        /// <summary>
        /// get the singleton pattern
        /// </summary>
        public static PluginController Instance {
            get {
                // Created on first access, and every later access returns the same controller, so
                // all callers share the same progressthread field.
                if (instance == null) {
                    instance = new PluginController();
                }
                return instance;
            }
        }

        /// <summary>
        /// Get Progress Thread
        /// </summary>
        public ProgressThread ProgressThread
        {
            get { return this.progressthread; }
        }

        public async Task<ProgressThread.ResultStatus> SearchUpdates(pluginsearchprogressDelegate pluginsearchprogressDelegate, ExecuteType executeType, Boolean isCmdNeedFilter)
        {
            LogUtil.Logger.Info("Starting the Search process...");
            KeyProcessLogger.Instance.SetCurrentUpdatePhase(UpdatePhase.CheckForUpdates);
            // Replacing the field discards the previous thread's results, so from here on
            // UpdateDetails and Result describe this search.
            progressthread = new ProgressThread(pluginsearchprogressDelegate);
            ProgressThread.ResultStatus rstatus = await progressthread.StartSearch(executeType, isCmdNeedFilter);
            // The scan-completed phase and the status are logged only after StartSearch has
            // finished.
            KeyProcessLogger.Instance.SetCurrentUpdateSubPhase(UpdateSubPhase.ScanCompleted);
            KeyProcessLogger.Instance.LogPhaseInfo(rstatus, null);
            return rstatus;
        }
        public Update[] UpdateDetails()
        {
            // Stays null until a search or download has been started through this controller.
            if (progressthread != null)
            {
                return progressthread.UpdateDetails;
            }
            return null;
        }

        /// <summary>
        /// Get back the result of the search
        /// </summary>
        /// <returns></returns>
        public ProgressThread.ResultStatus Result()
        {
            if (progressthread != null)
            {
                return progressthread.Result;
            }
            // With no operation started, FAILURE is reported instead of a null status.
            return ProgressThread.ResultStatus.FAILURE;
        }

        public String ExceptionMessage()
        {
            if (progressthread != null)
            {
                return progressthread.ExceptionMessage;
            }
            return string.Empty;
        }

        public async Task<ProgressThread.ThreadStatus> DownLoadAndInstallUpdates(Update[] DownloadAndInstallUpdates, Update[] OnlyDownloadUpdates, plugindownloadandinstallprogressDelegate  plugindownloadandinstallprogressDelegate)
        {
            LogUtil.Logger.Info("Starting the DownLoad and install Updates process...");
			// Built from two separate update lists, one to download and install and one only to
			// download, and it replaces any earlier search thread.
			progressthread = new ProgressThread(DownloadAndInstallUpdates, OnlyDownloadUpdates, plugindownloadandinstallprogressDelegate);

		    await progressthread.StartDownloadAndInstall();

            // Read after the await, so it gives the thread's status as it stood when
            // StartDownloadAndInstall completed.
            return progressthread.ThreadStatusType;
        }

        public async Task<Tuple<ProgressThread.ThreadStatus, bool>> DownloadAndInstallUpdatesWithConfirmation(Update[] DownloadAndInstallUpdates, Update[] OnlyDownloadUpdates, plugindownloadandinstallprogressDelegate plugindownloadandinstallprogressDelegate, Func<Update[], bool> confirmInstall)
        {
            LogUtil.Logger.Info("Starting the DownLoad and install Updates process with confirmation...");
            progressthread = new ProgressThread(DownloadAndInstallUpdates, OnlyDownloadUpdates, plugindownloadandinstallprogressDelegate);

            // confirmInstall is handed to the thread unchanged, and the boolean it returns is
            // paired with the thread status in the tuple.
            bool reBoot = await progressthread.StartDownloadAndInstallWithConfirmation(confirmInstall);

            return Tuple.Create(progressthread.ThreadStatusType, reBoot);
        }


        public bool PauseDownload()
        {
            if(progressthread != null)
            {
                // Pause(true) pauses and Pause(false) resumes, and the thread's own return value
                // is passed back.
                return progressthread.Pause(true);
            }
            return false;
        }

        public bool ResumeDownload()
        {

            if(progressthread != null)
            {
                return progressthread.Pause(false);
            }
            return false;
        }

        public bool Cancel(String canceltype)
        {
            bool result = false;
            LogUtil.Logger.Info("User cancel " + canceltype);
            if (progressthread !=null)
            {
                // A CancelingCriticalProcess status from Stop gives false, and any other status
                // gives true. With no thread, false is returned, and canceltype is used only in
                // the log line.
                if(progressthread.Stop().Equals(ProgressThread.ThreadStatus.CancelingCriticalProcess))
                {
                    result = false;
                }
                else
                {
                    result = true;
                }
            }
                return result;
        }
    }
}
