using System;

namespace Rendavan.Sdk.Event
{
    /// <summary>
    /// The event sent back when the update process is begin, in progress or completed
    /// </summary>
    public class ProcessEvent
    {
        private int progress;
        private SearchLocalProcessEvent spe = null;
        private DownloadProcessEvent dpe = null;
        private InstallProcessEvent ipe = null;
        private CommonProcessEvent cpe = null;
        /// <summary>
        /// define the group name of process
        /// as for install or download
        /// </summary>
        private String groupProcessName;
        /// <summary>
        /// the child process name of group process name
        /// e.g. group name: INSTALL
        /// group:  unzip or launch install or install or check reboot
        /// group: backing up components
        /// </summary>
        private String processName;
        public String ProcessName
        {
            get { return processName; }
            set { processName = value; }
        }
        /// <summary>
        /// Current progress handled
        /// </summary>
        public int Progress
        {
            get { return progress; }
            set { progress = value; }
        }
        /// <summary>
        /// the group process name .
        /// </summary>
        public String GroupProcessName
        {
            get { return groupProcessName; }
            set { groupProcessName = value; }
        }

        /// <summary>
        /// Event for search
        /// </summary>
        public SearchLocalProcessEvent SearchingEvent
        {
            get { return spe; }
            set { spe = value; }
        }
        /// <summary>
        /// Event for common
        /// </summary>
        public CommonProcessEvent CommonEvent
        {
            get { return cpe; }
            set { cpe = value; }
        }

        /// <summary>
        /// Event for Downloading
        /// </summary>
        public DownloadProcessEvent DownloadEvent
        {
            get { return dpe; }
            set { dpe = value; }
        }


        /// <summary>
        /// Event for Installing
        /// </summary>
        public InstallProcessEvent InstallEvent
        {
            get { return ipe; }
            set { ipe = value; }
        }
    }
}
