/*
 * Gathers heartbeat metrics by running five feature agents in parallel on the thread pool. It
 * waits a bounded time for them and merges the key/value maps of the agents that finished
 * successfully into one dictionary. Access goes through a lock-guarded singleton.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Evritra.VantageService.Utilities;

namespace SEHeartBeatAddin
{
    public class SEHeartBeatAgent
    {
        /// <summary>
        /// Created lazily under _obj, so concurrent callers share one instance.
        /// </summary>
        public static SEHeartBeatAgent _instance = null;
        private static readonly object _obj = new object();
        /// <summary>
        /// Upper bound, in seconds, for the shared wait on all agent tasks.
        /// </summary>
        private static int secondsWait = 15;
        public static SEHeartBeatAgent GetInstance()
        {
            lock (_obj)
            {
                if (_instance == null)
                {
                    _instance = new SEHeartBeatAgent();
                }
                return _instance;
            }
        }
        /// <summary>
        /// Copies entries in array order, so for a duplicate key the value from the later
        /// dictionary wins.
        /// </summary>
        public void MapMerge(Dictionary<string, string>[] sourceMap, ref Dictionary<string, string> targetMap)
        {
            foreach (Dictionary<string, string> dict in sourceMap)
            {
                foreach (KeyValuePair<string, string> item in dict)
                {
                    targetMap[item.Key] = item.Value;
                }
            }

        }
        public Dictionary<string, string> GetSEHeartBeatMetricsMap()
        {
            Task<Dictionary<string, string>>[] agentTaskArray = new Task<Dictionary<string, string>>[5];
            agentTaskArray[0] = Task.Run(() => DisplayAgent.GetInstance().GetFeatureMap());
            agentTaskArray[1] = Task.Run(() => ColorAgent.GetInstance().GetFeatureMap());
            agentTaskArray[2] = Task.Run(() => PanelAgent.GetInstance().GetFeatureMap());
            agentTaskArray[3] = Task.Run(() => SenarioAgent.GetInstance().GetFeatureMap());
            agentTaskArray[4] = Task.Run(() => NoiseAgent.GetInstance().GetFeatureMap());
            // WaitAll returns false on timeout, and throws AggregateException if any task faulted.
            // Swallowing that exception lets the healthy agents' results still be merged. Tasks
            // that are still running are not cancelled.
            try { Task.WaitAll(agentTaskArray, TimeSpan.FromSeconds(secondsWait)); } catch (AggregateException) { }

            Dictionary<string, string> ret = new Dictionary<string, string>();
            for (int agentTaskIndex = 0; agentTaskIndex < agentTaskArray.Length; agentTaskIndex++)
            {
                // Only RanToCompletion results are merged, and the warning is logged for faulted
                // tasks as well as unfinished ones. Merging goes in index order, so a key reported
                // by several agents takes the value from the highest-index agent, with NoiseAgent
                // last.
                if (agentTaskArray[agentTaskIndex].IsCompleted && agentTaskArray[agentTaskIndex].Status == TaskStatus.RanToCompletion)
                {
                    foreach(KeyValuePair<string, string> item in agentTaskArray[agentTaskIndex].Result)
                        ret[item.Key] = item.Value;
                }
                else
                {
                    LogUtil.Logger.Info(string.Format("Waring!!! Task {0} is not end on {1} seconds!", agentTaskIndex, secondsWait));
                }
            }

            return ret;
        }
    }
}
