/*
 * Declares the managed contract for an execution engine: calls that prepare, run, finish or abort
 * an execution set and control log history, plus Register methods that each attach one callback to
 * one native event. Every callback receives an IntPtr context as its last argument, and
 * implementations are disposable so callers can release what they hold.
 */
using System;

namespace Evritra.LdeApi.Marshal.Core.Interfaces
{
    public interface IExecutionApi : IApiHandler, IDisposable
    {
        void PrepareExecutionSet(string ffiPayload, bool isTool);
        void ExecuteDiagnostics();
        void FinishExecutionSet();
        void AbortAllExecuteDiagnostics();
        void SaveLogHistory(bool saveHistory);
        /// <summary>
        /// Returns void with no out parameters, so any estimate has to reach the caller through a
        /// registered callback rather than a return value.
        /// </summary>
        void GetEstimatedExecutionTime(string ffiPayload);
        /// <summary>
        /// Takes the other wrapper rather than a raw pointer; the implementation shown reads its
        /// ApiHandler.
        /// </summary>
        void SetLogHistoryApi(ILogHistoryApi logHistoryApi);

        void RegisterOnFocusWindow(Action<ulong, IntPtr> onFocusWindowCallback, IntPtr ffiContext);
        void RegisterOnJsonLogFolderInsecurePath(Action<string, IntPtr> onJsonLogFolderInsecurePathCallback, IntPtr ffiContext);
        void RegisterOnGetEstimatedExecutionTime(Action<string, IntPtr> onGetEstimatedExecutionTimeCallback, IntPtr ffiContext);
        /// <summary>
        /// These two callbacks carry only the context pointer and the focus-window callback above
        /// carries a ulong, while all the others carry a string.
        /// </summary>
        void RegisterOnExecutionSetPrepared(Action<IntPtr> onExecutionSetPreparedCallback, IntPtr ffiContext);
        void RegisterOnExecutionSetFinished(Action<IntPtr> onExecutionSetFinishedCallback, IntPtr ffiContext);
        void RegisterOnExecutionStart(Action<string, IntPtr> onExecutionStartCallback, IntPtr ffiContext);
        void RegisterOnExecutionFinish(Action<string, IntPtr> onExecutionFinishCallback, IntPtr ffiContext);
        void RegisterOnTestStart(Action<string, IntPtr> onTestStartCallback, IntPtr ffiContext);
        void RegisterOnTestFinish(Action<string, IntPtr> onTestFinishCallback, IntPtr ffiContext);
        void RegisterOnTestMessage(Action<string, IntPtr> onTestMessageCallback, IntPtr ffiContext);
        void RegisterOnTestProgress(Action<string, IntPtr> onTestProgressCallback, IntPtr ffiContext);
        void RegisterOnDiagnosticStart(Action<string, IntPtr> onDiagnosticStart, IntPtr ffiContext);
        void RegisterOnDiagnosticFinish(Action<string, IntPtr> onDiagnosticFinish, IntPtr ffiContext);
        void RegisterOnToolStart(Action<string, IntPtr> onToolStart, IntPtr ffiContext);
        void RegisterOnToolFinish(Action<string, IntPtr> onToolFinish, IntPtr ffiContext);
        void RegisterOnToolMessage(Action<string, IntPtr> onToolMessage, IntPtr ffiContext);
        void RegisterOnToolProgress(Action<string, IntPtr> onToolProgress, IntPtr ffiContext);
        void RegisterOnToolGroupStart(Action<string, IntPtr> onToolGroupStart, IntPtr ffiContext);
        void RegisterOnToolGroupFinish(Action<string, IntPtr> onToolGroupFinish, IntPtr ffiContext);
        void RegisterOnStartError(Action<string, IntPtr> onStartErrorCallback, IntPtr ffiContext);
    }
}
