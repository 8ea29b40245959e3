/*
 * Declares the nested enums and callback delegate types used by the SystemUpdateAgent partial
 * class. They cover request kinds, schedule kinds, results and exit codes, progress phases,
 * download/install outcomes and what triggered a run. The three delegates each receive a Response
 * and can be marshalled as stdcall native function pointers.
 */
using System.Runtime.InteropServices;
using System.Windows.Forms;

using Evritra.VantageService.Utilities.Contract;
using Microsoft.Win32.TaskScheduler;
using Newtonsoft.Json;

namespace GarneVel.SystemUpdateAddin
{
    public partial class SystemUpdateAgent
    {
        public enum MSG_TYPE
        {
            GetAvailableUpdate = 0,
            /// <summary>
            /// Implicitly 1, following GetAvailableUpdate = 0.
            /// </summary>
            DownloadAndInstall
        }

        public enum ScheduleType
        {
            None = 0,
            /// <summary>
            /// Weekly, Once and Defer take the implicit values 1, 2 and 3.
            /// </summary>
            Weekly,
            Once,
            Defer,
        }

        public enum Result
        {
            Success = 0,
            Failure = 1
        }

        public enum ExitCode
        {
            SUCCESS = 0,
            INVALID_PARAMETER = 1,
            NO_SUCH_DEVINST = 2,
            NO_MORE_ITEMS = 3,
            ACCESS_DENIED = 4,
            IN_WOW64 = 5,
        }

        /// <summary>
        /// YES is 0, so an unset MetricsSwitch field reads as YES, not NO.
        /// </summary>
        public enum MetricsSwitch
        {
            YES = 0,
            NO = 1,
        }

        public enum PROGRESS_TYPE
        {
            DetectInstallProgress = 0,
            SearchProgress = 1,
            DownloadProgress = 2,
            InstallProgress = 3,
            /// <summary>
            /// None is 4 rather than 0, so default(PROGRESS_TYPE) is DetectInstallProgress.
            /// </summary>
            None = 4,
        }

        public enum DownloadInstallResult
        {
            Success = 0,
            DownloadFailed = 1,
            InstallFailed = 2,
            Queued = 3,
            Canceled = 4,
        }

        public enum TriggerType
        {
            Unknown = 0,
            AutoUpdate = 1,
            DeferTask = 2,
            DockAttachEvent = 3,
            SUHelper = 4,
            PendingTask = 5,
            RunonceTask = 6,
            AgentLetRebootDialog = 7,
            AgentContinueUpdate = 8,
            SchedulerContinueAgentWithEvritraResolveInProgress = 9,
        }

        /// <summary>
        /// Native code holding this pointer needs the delegate instance kept reachable, or the
        /// collector may free it before the callback fires.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void systemUpdateStatusDelegate(Response response);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void getAvailableUpdatesDelegate(Response response);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void downloadAndinstallDelegate(Response response);
    }
}
