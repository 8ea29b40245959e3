using System.Collections.Generic;

namespace Rendavan.Util
{
    /// <summary>
    /// The metric events of the update engine: the values of each event and the names its fields
    /// take. LaunchMode and RepositoryType describe the running session and go with every event.
    /// </summary>
    public class MetricEventFactory
    {
        /// <summary>
        /// How the session was started (one of Constants.Trigger), set by the host.
        /// </summary>
        public static string LaunchMode = string.Empty;

        /// <summary>
        /// The kind of repository that the session searches.
        /// </summary>
        public static string RepositoryType = string.Empty;

        public class Constants
        {
            public enum TaskName { CheckForUpdate, EvaluateUpdates, DownloadXml, InstallUpdate, Exception }

            public enum TaskResult { Success, Failure, Canceled, IgnoredDueToACNotPlugged }

            public enum PrivLevel { admin, user }

            public enum Trigger { Manual, Schedule, Login, Command, LESUI, ExternalClient, Unattended }

            public enum RebootNotificationAction { YES, NO, CLOSE, LATER }
        }

        public class ExceptionEventTaskParams
        {
            public string ExceptionInfo { get; set; }
            public string ExceptionType { get; set; }
        }

        public class ApplicabilityExceptionTaskParams
        {
            public string UpdateId { get; set; }
            public string UpdateName { get; set; }
            public string ElementName { get; set; }
            public string DetectMethod { get; set; }
            public string ExceptionInfo { get; set; }
        }

        public class NotMatchWithLastTimeExceptionTaskParams
        {
            public string ExceptionType { get; set; }
            public string PackageID { get; set; }
            public string PreviousVersion { get; set; }
        }

        public class CheckForUpdatesEventUpdateDescrption
        {
            public string UpdateId { get; set; }
            public string UpdateSeverity { get; set; }
        }

        public class CheckForUpdatesEventTaskParams
        {
            public string RepoType { get; set; }
            public bool IsLoggedIn { get; set; }
            public string VantageVersion { get; set; }
        }

        public class EvaluateUpdatesEventDescription
        {
            public string UpdateId { get; set; }
            public string Duration { get; set; }
        }

        public class InstallUpdateEventTaskParams
        {
            public string RepoType { get; set; }
            public bool IsLoggedIn { get; set; }
            public string UpdateId { get; set; }
            public string UpdateName { get; set; }
            public string UpdateSeverity { get; set; }
            public string OldVersion { get; set; }
            public string NewVersion { get; set; }
            public string PrivLevel { get; set; }
            public string InstallerExecuted { get; set; }
            public string VantageVersion { get; set; }
            public bool IsPreloadedSystem { get; set; }
            public string InstallDate { get; set; }
        }
    }
}
