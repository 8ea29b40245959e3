using Evritra.LdeApi.Core.Attributes;
using System.ComponentModel;

namespace Evritra.LdeApi.Core.Enums
{
    /// <summary>
    /// Represents error components
    /// </summary>
    public enum ErrorComponent
    {
        /// <summary>
        /// Diagnostic SDK error enum value
        /// </summary>
        [Description("LSDK error")]
        LsdkError,
        /// <summary>
        /// Diagnostic module error enum value
        /// </summary>
        [Description("Module error")]
        ModuleError,
        /// <summary>
        /// Device error enum value
        /// </summary>
        [Description("Device error")]
        DeviceError,
        /// <summary>
        /// Test error enum value
        /// </summary>
        [Description("Test error")]
        TestError,
        /// <summary>
        /// Tool error enum value
        /// </summary>
        [Description("Tool error")]
        ToolError,
        /// <summary>
        /// Execution error enum value
        /// </summary>
        [Description("Execution error")]
        ExecutionError,
        /// <summary>
        /// Config.ini error enum value
        /// </summary>
        [Description("Config.ini error")]
        ConfigIniError,
        /// <summary>
        /// System information error enum value
        /// </summary>
        [Description("Cannot get system info")]
        SystemInfoError,
        /// <summary>
        /// Sound notice error enum value
        /// </summary>
        [Description("Sound notice error")]
        SoundNoticeError,
        /// <summary>
        /// Log history error enum value
        /// </summary>
        [Description("Log history error")]
        LogHistoryError,
        /// <summary>
        /// Diagnostic error enum value
        /// </summary>
        [Description("Diagnostic error")]
        [LegacyLogError("Diagnostic error")]
        DiagnosticError,
        /// <summary>
        /// Abort error enum value
        /// </summary>
        [Description("Diagnostic error")]
        [LegacyLogError("Abort error")]
        Abort,
        /// <summary>
        /// Get available modules error enum value
        /// </summary>
        [Description("Cannot get available modules")]
        GetAvailableModulesError,
        /// <summary>
        /// Load module error enum value
        /// </summary>
        [Description("Cannot load module")]
        LoadModuleError,
        /// <summary>
        /// Load modules error enum value
        /// </summary>
        [Description("Cannot load modules")]
        LoadModulesError,
        /// <summary>
        /// No response from a diag module error enum value.
        /// Can be thrown when or if diag module is stuck and not responding
        /// </summary>
        [Description("Module is not responding")]
        ModuleNotResponsiveError,
        /// <summary>
        /// Unload module error enum value
        /// </summary>
        [Description("Cannot unload module")]
        UnloadModuleError,
        /// <summary>
        /// Update settings error enum value
        /// </summary>
        [Description("Cannot update settings")]
        UpdateSettingsError,
        /// <summary>
        /// Available scripts error enum value
        /// </summary>
        [Description("Cannot get available scripts")]
        AvailableScriptsError,
        /// <summary>
        /// Delete script error enum value
        /// </summary>
        [Description("Cannot delete script")]
        DeleteScriptError,
        /// <summary>
        /// Initialize error enum value
        /// </summary>
        [Description("Cannot initialize diagnostic SDK")]
        InitializeError,
        /// <summary>
        /// Script save error enum value
        /// </summary>
        [Description("Cannot save custom script")]
        ScriptSaveError,
        /// <summary>
        /// Uninitilize error enum value
        /// </summary>
        [Description("Can not initialize API")]
        UninitializeError,
        /// <summary>
        /// Script load error enum value
        /// </summary>
        [Description("Can not load script")]
        ScriptLoadError
    }
}
