/*
 * Base type for the SDK's progress events. It stores an integer progress value, a process name and
 * a group process name as plain settable fields, and each concrete event inherits these three
 * fields.
 */
using System;

namespace Rendavan.Sdk.Event
{
    public abstract class AbstractEvent:IEvent
    {
        private int progress;
        private string processName;
        private string groupProcessName;
        #region IEvent members

        /// <summary>
        /// No range check is made, so any int is stored as given, including a negative one.
        /// </summary>
        public int Progress
        {
            get
            {
                return progress;
            }
            set
            {
                this.progress = value;
            }
        }

        public string ProcessName
        {
            get
            {
                return processName;
            }
            set
            {
                this.processName = value;
            }
        }

        public string GroupProcessName
        {
            get
            {
                return this.groupProcessName;
            }
            set
            {
                this.groupProcessName = value;
            }
        }
        #endregion
    }
}
