using System.Collections.Generic;
using Evritra.VantageService.Utilities.SerializeUtil;

namespace Evritra.Modern.Contracts.SystemOptimization.SystemUpdate
{
    /// <summary>
    /// Answer of Get-Status: the task stage, progress and task list.
    /// </summary>
    public class SystemUpdateStatusResponse : Serialization<SystemUpdateStatusResponse>
    {
        public string StatusCode { get; set; }
        public string status { get; set; }
        public string pluginVersion { get; set; }
        public DetectInstallProgress detectInstallProgress { get; set; }
        public InstallProgress installprogress { get; set; }
        public SearchProgress searchprogress { get; set; }
        public DownloadProgress downloadprogress { get; set; }
        public PackageItem[] itemlist { get; set; }
        public bool RebootNeeded { get; set; }
        public CheckForUpdatesResult checkforupdatesresult { get; set; }
        public Rendavan.Util.MetricEventFactory.Constants.Trigger trigger { get; set; }
    }
}
