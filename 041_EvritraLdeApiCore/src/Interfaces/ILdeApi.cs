using Evritra.LdeApi.Core.JsonObjects;
using Evritra.LdeApi.Core.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using LogHistory = Evritra.LdeApi.Core.Models.LogHistory;

namespace Evritra.LdeApi.Core.Interfaces
{
    /// <summary>
    /// Represents interface for LDE API wrapper methods
    /// </summary>
    public interface ILdeApi : IDisposable
    {
        /// <summary>
        /// Gets available modules with respective diagnostic test cases on the system
        /// </summary>
        /// <returns> Available modules </returns>
        Task<AvailableModules> GetAvailableModules();
        /// <summary>
        /// Aborts all diagnostic test executions
        /// </summary>
        void AbortAllExecuteDiagnostics();
        /// <summary>
        /// Gets JSON containing log history file contents
        /// </summary>
        /// <returns> JSON containing log history file contents </returns>
        Task<string> GetLogHistoryJson();
        /// <summary>
        /// Gets the log history as a list of LogHistory objects
        /// </summary>
        /// <param name="logHistoryFilters"> Filtering criteria </param>
        /// <returns> Log history as a list of LogHistory objects </returns>
        Task<List<LogHistory>> GetLogHistory(LogHistoryFilters logHistoryFilters);
        /// <summary>
        /// Gets the path to the directory where LFARE log files are stored
        /// </summary>
        /// <returns> Path to the directory where LFARE log files are stored </returns>
        string GetLogPath();
        /// <summary>
        /// Gets the status of the LFARE diagnostic framework
        /// </summary>
        /// <returns> Status of the LFARE diagnostic framework </returns>
        Status GetStatus();
        /// <summary>
        /// Gets info about modules 
        /// </summary>
        /// <returns> List of modules </returns>
        Task<List<Module>> GetModulesInfo();
        /// <summary>
        /// Loads diagnostic modules by name 
        /// </summary>
        /// <param name="modulesToBeLoaded"> Array of modules names to be loaded </param>
        /// <returns> The list of loaded diagnostic modules </returns>
        Task<List<Module>> LoadModules(string[] modulesToBeLoaded);
        /// <summary>
        /// Starts execution of diagnostic test cases for specified modules
        /// </summary>
        /// <param name="callback"> Callback function </param>
        /// <param name="modulesForExecution"> Modules containing diagnostic test cases to be executed </param>
        /// <param name="isToolExecution"> Is tool execution </param>
        /// <param name="isParallelMode"> True - if modules have to be running in parallel, False - if one by one </param>
        /// <returns> True - if executed successfully, otherwise - False </returns>
        Task<bool> StartExecution(Action<Result> callback, List<Module> modulesForExecution, bool isToolExecution,
            bool isParallelMode);
        /// <summary>
        /// Deletes log files older than provided date
        /// </summary>
        /// <param name="logDeletionCriteria"> Log deletion criteria </param>
        void DeleteLogFilesOlderThanFinishTime(LogDeletionCriteria logDeletionCriteria);
        /// <summary>
        /// Updates diagnostic widgets settings 
        /// </summary>
        /// <param name="settings"> Widgets settings </param>
        void UpdateWidgetsSettings(ModuleSettings settings);
        /// <summary>
        /// Gets estimated execution time
        /// </summary>
        /// <param name="modules"> Modules with diagnostic test cases to be executed </param>
        /// <returns> Esstimated execution time </returns>
        Task<EstimatedTime> GetEstimatedExecutionTime(List<Module> modules);
        /// <summary>
        /// Saves log history
        /// </summary>
        /// <param name="logConfig"> Log configuration </param>
        void SaveLogHistory(LogConfig logConfig);
    }
}
