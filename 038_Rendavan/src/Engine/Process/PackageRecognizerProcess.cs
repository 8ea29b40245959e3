/*
 * Runs the coreq processing step of an update session on a worker thread and publishes its pick
 * list back to the session. PreProcess copies session.UpdateRequest into candidatesAndDeferred.
 * Start runs CoreqProcessor over those candidates on a separate thread and polls until it ends.
 * PostProcess stores the result as session.UpdateResponse and reports metrics where the outcome
 * disagrees with update history. IsFinished is called between steps, so after Cancel the pipeline
 * stops at the next checkpoint by throwing UserCancelException.
 */
#region

using System;
using System.Collections;
using System.Linq;
using Evritra.VantageService.Utilities;
using Rendavan.Beans;
using Rendavan.Coreq;
using Rendavan.Sdk.Event;
using Rendavan.UpdateHistory;
using Rendavan.Util;

#endregion

namespace Rendavan.Engine.Process
{
    public class PackageRecognizerProcess : AbstractProcess
    {
        /// <summary>
        /// Null until PreProcess sees a non-null UpdateRequest; _Start skips processing while it is
        /// null.
        /// </summary>
        private ArrayList candidatesAndDeferred;
        private const string PROCESS_NAME = "PackageRecognizerProcess";
        private const string GROUP_PROCESS_NAME = "RecognizerGroup";
        private Update[] pickList;
        private CoreqProcessor coreqs;
        /// <summary>
        /// Set only by Cancel and read only by IsFinished.
        /// </summary>
        private bool finished;
        private System.Threading.Thread thread;


        public PackageRecognizerProcess()
            : base()
        {

        }
        

        public Update[] GetEvaluateUpdates()
        {
            return candidatesAndDeferred.ToArray(typeof(Update)) as Update[];
        }

        /// <summary>
        /// Reports 0 until the worker creates coreqs; afterwards it forwards the processor's own
        /// progress event, stamped with this process's names.
        /// </summary>
        public override IEvent progress
        {
            get
            {
                CommonProcessEvent evt = null;
                if (coreqs != null)
                {
                    evt = coreqs.Progress;
                }
                else
                {
                    evt = new CommonProcessEvent();
                    evt.Progress = 0;
                }
                evt.ProcessName = this.processName;
                evt.GroupProcessName = this.GroupProcessName;
                return evt;
            }
        }


        public override void PreProcess()
        {
            KeyProcessLogger.Instance.SetCurrentUpdateSubPhase(UpdateSubPhase.ProcessingPackages);

            if (session.UpdateRequest != null)
            {
                IsFinished();
                candidatesAndDeferred = new ArrayList(session.UpdateRequest);
                IsFinished();
            }
        }

        /// <summary>
        /// If the worker failed or never ran, pickList stays null and the session's UpdateResponse
        /// is left unchanged.
        /// </summary>
        public override void PostProcess()
        {
            IsFinished();
            if (pickList != null)
            {
                session.UpdateResponse = new ArrayList(pickList);
            }
            SendMetricsIfPackageNotMatchWithHistory(pickList, candidatesAndDeferred?.ToArray(typeof(Update)) as Update[]);
            IsFinished();
        }
        /// <summary>
        /// Compares each candidate with its last recorded install outcome. Example: candidate A,
        /// picked, with history INSTALL_SUCCESSFUL yields SuccessShow; candidate B, not picked,
        /// with history INSTALL_FAILED yields FailNotShow; every other combination, including
        /// candidates with no history entry, sends nothing.
        /// </summary>
        private void SendMetricsIfPackageNotMatchWithHistory(Update[] pickList, Update[] candidatesAndDeferred)
        {
            
            DetailedUpdateHistory[] UpdateHistory = null;
            // A failure to read history is logged and only skips the metrics, so PostProcess still
            // completes.
            try
            {
                UpdateHistory = UpdateHistoryRecorder.Instance.GetUpdateHistory();
                
            }
            catch
            {
                LogUtil.Logger.Info("Fail to get update history.");
            }
            if (candidatesAndDeferred != null && candidatesAndDeferred.Length != 0 && UpdateHistory != null &&
                UpdateHistory.Length != 0)
            {
                // ToDictionary throws if two entries share an Id, and that exception is not caught
                // in this method.
                var UpdateHistoryDictionary = UpdateHistory.ToDictionary(u => u.Id);
                // A null pick list means no candidate counts as picked, so only the FailNotShow
                // branch can fire.
                var PickListDictionary = pickList != null ? pickList.ToDictionary(u => u.Id) : null;
                foreach (var item in candidatesAndDeferred)
                {
                    DetailedUpdateHistory target = null;
                    if (PickListDictionary != null && PickListDictionary.ContainsKey(item.Id))
                    {
                        if (UpdateHistoryDictionary.TryGetValue(item.Id, out target)
                            && target.Status.Equals(UpdateHistoryRecorder.ParseStatus(UpdateStatus.INSTALL_SUCCESSFUL)))
                        {
                            NewMetricCollection.Exception(new MetricEventFactory.NotMatchWithLastTimeExceptionTaskParams
                            {
                                ExceptionType = "SuccessShow",
                                PackageID = target.Id,
                                PreviousVersion = item.GetDetectVersion()
                            }, MetricEventFactory.LaunchMode);
                        }
                    }
                    else if (UpdateHistoryDictionary.TryGetValue(item.Id, out target)
                    && target.Status.Equals(UpdateHistoryRecorder.ParseStatus(UpdateStatus.INSTALL_FAILED)))
                    {
                        NewMetricCollection.Exception(new MetricEventFactory.NotMatchWithLastTimeExceptionTaskParams
                        {
                            ExceptionType = "FailNotShow",
                            PackageID = target.Id,
                            PreviousVersion = item.GetDetectVersion()
                        }, MetricEventFactory.LaunchMode);
                    }
                }
            }
        }

        /// <summary>
        /// Blocks the caller, polling every 300 ms, until the worker ends; the IsFinished checks
        /// around the run let a Cancel stop the step.
        /// </summary>
        public override void Start()
        {

            IsFinished();
            thread = new System.Threading.Thread(_Start);
            IsFinished();
            thread.Start();
            IsFinished();

            while (thread.IsAlive)
            {
                System.Threading.Thread.Sleep(300);
            }
            IsFinished();
        }

        /// <summary>
        /// Exceptions from coreq processing are logged and swallowed, leaving pickList null so
        /// PostProcess keeps the existing response.
        /// </summary>
        public void _Start()
        {

            try
            {
                if (candidatesAndDeferred != null)
                {
                    coreqs = new CoreqProcessor();
                    pickList = coreqs.ProcessUpdates(candidatesAndDeferred.ToArray(typeof (Update)) as Update[]);
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Info("The PackageRecognizer worker thread ended with an exception: " + e);
            }
        }

        /// <summary>
        /// Setting finished makes the next IsFinished checkpoint throw; the worker is aborted only
        /// once coreqs exists, meaning processing has begun.
        /// </summary>
        public override void Cancel()
        {

            finished = true;

            if (coreqs != null && thread != null)
            {
                thread.Abort();
            }
            else
            {
                LogUtil.Logger.Info("The process cannot be cancelled since it is not running");
            }
        }


        /// <summary>
        /// Throws UserCancelException at every checkpoint once Cancel has run.
        /// </summary>
        private void IsFinished()
        {
            if (finished)
            {
                LogUtil.Logger.Info("The PackageRecognizer Process has been cancelled");
                throw new UserCancelException("User cancelled");
            }

        }

        public override string processName
        {
            get { return PROCESS_NAME; }
        }

        public override string GroupProcessName
        {
            get
            {
                return GROUP_PROCESS_NAME;
            }
        }
    }
}
