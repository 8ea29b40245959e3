using System;

namespace Rendavan.Sdk.Event
{
    /// <summary>
    /// Event passed to task, then GUI (search, download, or install in progress) or console can easy handle the UI
    /// </summary>
    public class TaskEvent
    {
        /// <summary>
        /// get/set ProcessEvent to Event.
        /// </summary>
        private ProcessEvent oEvent;
        // percent task progression is complete
        private int taskProgress;
        /// <summary>
        /// ProcessEvent must be not null
        /// </summary>
        public ProcessEvent Event
        {
            get { return oEvent; }
            set { oEvent = value; }
        }
        /// <summary>
        /// 0 to 100
        /// </summary>
        public int Progress
        {
            get { return taskProgress; }
            set { taskProgress = value; }
        }
    }
}
