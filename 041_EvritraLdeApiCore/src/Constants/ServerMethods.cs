/*
 * Names the server methods as string constants, each value spelled exactly like its member name;
 * for example, GetStatus holds "GetStatus".
 */
namespace Evritra.LdeApi.Core.Constants
{
    public static class ServerMethods
    {
        /// <summary>
        /// Renaming a member alone leaves its string unchanged, but editing the text changes the
        /// method name that every user of the constant passes on. Keep each value matching its
        /// member name so the two never drift apart.
        /// </summary>
        public static readonly string AbortAllExecuteDiagnostics = "AbortAllExecuteDiagnostics";
        public static readonly string DeleteLogFilesOlderThanFinishTime = "DeleteLogFilesOlderThanFinishTime";
        public static readonly string ChangeServerMode = "ChangeServerMode";
        public static readonly string GetAvailableModules = "GetAvailableModules";
        public static readonly string GetEstimatedExecutionTime = "GetEstimatedExecutionTime";
        public static readonly string GetLogHistory = "GetLogHistory";
        public static readonly string GetLogHistoryJson = "GetLogHistoryJson";
        public static readonly string GetLogPath = "GetLogPath";
        public static readonly string GetModulesInfo = "GetModulesInfo";
        public static readonly string GetStatus = "GetStatus";
        public static readonly string LoadModules = "LoadModules";
        public static readonly string StartExecution = "StartExecution";
        public static readonly string UpdateWidgetsSettings = "UpdateWidgetsSettings";
        public static readonly string SaveLogHistory = "SaveLogHistory";
    }
}
