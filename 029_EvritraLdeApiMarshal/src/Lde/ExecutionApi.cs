/*
 * Wraps one native execution instance from lsdk.dll behind IExecutionApi. The constructor creates
 * the instance and keeps its opaque handle in a field, and every public operation and registration
 * forwards that handle to the matching Cdecl export, mostly by reference so the native side
 * receives the field's address. Register methods wrap each managed Action in a native-callable
 * delegate and store it in a per-event field, so the delegate stays reachable while this object
 * is. Dispose or the finalizer destroys the native instance and zeroes the handle, and operations
 * called after that still forward the zeroed handle.
 */
using System;
using System.Runtime.InteropServices;
using Evritra.LdeApi.Marshal.Core.CommonApi;
using Evritra.LdeApi.Marshal.Core.Interfaces;

namespace Evritra.LdeApi.Marshal.Lde
{
    public class ExecutionApi : IExecutionApi
    {
        /// <summary>
        /// Exposes the raw native handle so other wrappers can hand this instance to native calls,
        /// the same way SetLogHistoryApi reads ApiHandler from the log-history wrapper. It reads
        /// IntPtr.Zero after disposal, and also if ExternCreateInstance returned zero.
        /// </summary>
        public IntPtr ApiHandler => _executionHandler;

        /// <summary>
        /// Opaque handle owned by this object; most externs take it by ref, so the native side gets
        /// a pointer to this field rather than a copy of the value. In managed code it is set only
        /// by this initializer, the constructor and Dispose.
        /// </summary>
        private IntPtr _executionHandler = IntPtr.Zero;

        #region C Wrapper Caller
        
        /// <summary>
        /// Every binding searches the directory of this assembly for lsdk.dll and uses the Cdecl
        /// convention, so the native exports have to be built with matching signatures.
        /// </summary>
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        [DllImport("lsdk.dll", EntryPoint = "LSDK_Execution_create_instance", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr ExternCreateInstance();
        /// <summary>
        /// Takes the handle by reference; Dispose zeroes the field itself after this call, so the
        /// managed field ends up zero whatever the native side writes into it.
        /// </summary>
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        [DllImport("lsdk.dll", EntryPoint = "LSDK_Execution_destroy_instance", CallingConvention = CallingConvention.Cdecl)]
        private static extern void ExternDestroyInstance([In] ref IntPtr executionHandler);

        /// <summary>
        /// LPUTF8Str marshals the payload as a null-terminated UTF-8 copy for the duration of the
        /// call, and I1 sends the flag as a single byte instead of the default four-byte Windows
        /// BOOL.
        /// </summary>
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        [DllImport("lsdk.dll", EntryPoint = "LSDK_Execution_prepareExecutionSet", CallingConvention = CallingConvention.Cdecl)]
        private static extern void ExternPrepareExecutionSet([In] ref IntPtr executionHandler, [In][MarshalAs(UnmanagedType.LPUTF8Str)] string ffiPayload, [In, MarshalAs(UnmanagedType.I1)] bool isTool);

        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        [DllImport("lsdk.dll", EntryPoint = "LSDK_Execution_executeDiagnostics", CallingConvention = CallingConvention.Cdecl)]
        private static extern void ExternExecuteDiagnostics([In] ref IntPtr executionHandler);

        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        [DllImport("lsdk.dll", EntryPoint = "LSDK_Execution_finishExecutionSet", CallingConvention = CallingConvention.Cdecl)]
        private static extern void ExternFinishExecutionSet([In] ref IntPtr executionHandler);

        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        [DllImport("lsdk.dll", EntryPoint = "LSDK_Execution_abortAllExecuteDiagnostics", CallingConvention = CallingConvention.Cdecl)]
        private static extern void ExternAbortAllExecuteDiagnostics([In] ref IntPtr executionHandler);

        /// <summary>
        /// Same one-byte bool marshalling as PrepareExecutionSet, so the native parameter is one
        /// byte wide.
        /// </summary>
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        [DllImport("lsdk.dll", EntryPoint = "LSDK_Execution_saveLogHistory", CallingConvention = CallingConvention.Cdecl)]
        private static extern void ExternSaveLogHistory([In] ref IntPtr executionHandler, [In, MarshalAs(UnmanagedType.I1)] bool saveHistory);

        /// <summary>
        /// The second handle is passed by value, unlike the execution handle; it comes from another
        /// wrapper's ApiHandler.
        /// </summary>
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        [DllImport("lsdk.dll", EntryPoint = "LSDK_Execution_SetLsdkLogHistory", CallingConvention = CallingConvention.Cdecl)]
        private static extern void ExternSetLsdkLogHistory([In] ref IntPtr executionHandler, [In] IntPtr loghistoryHandler);

        /// <summary>
        /// Registration bindings take a delegate that the marshaller turns into an unmanaged
        /// function pointer; that pointer stays valid only while the delegate object is reachable,
        /// which is why the class keeps each delegate in a field.
        /// </summary>
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        [DllImport("lsdk.dll", EntryPoint = "LSDK_Execution_OnJsonLogFolderInsecurePath", CallingConvention = CallingConvention.Cdecl)]
        private static extern void ExternOnJsonLogFolderInsecurePath([In] ref IntPtr executionHandler, [In] StringContextEventHandler onJsonLogFolderInsecurePathCallback, [In] IntPtr ffiContext);

        /// <summary>
        /// Returns nothing to managed code; in this class the only paths back from the native side
        /// are the registered callbacks.
        /// </summary>
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        [DllImport("lsdk.dll", EntryPoint = "LSDK_Execution_getEstimatedTimes", CallingConvention = CallingConvention.Cdecl)]
        private static extern void ExternGetEstimatedExecutionTime([In] ref IntPtr executionHandler, [In][MarshalAs(UnmanagedType.LPUTF8Str)] string ffiPayload);

        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        [DllImport("lsdk.dll", EntryPoint = "LSDK_Execution_OnEstimatedTimes", CallingConvention = CallingConvention.Cdecl)]
        private static extern void ExternOnGetEstimatedExecutionTime([In] ref IntPtr executionHandler, [In] StringContextEventHandler onGetEstimatedExecutionTimeCallback, [In] IntPtr ffiContext);

        /// <summary>
        /// ContextEventHandler carries only the context pointer, so the two execution-set
        /// notifications deliver no string payload.
        /// </summary>
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        [DllImport("lsdk.dll", EntryPoint = "LSDK_Execution_ExecutionSetPrepared", CallingConvention = CallingConvention.Cdecl)]
        private static extern void ExternExecutionSetPrepared([In] ref IntPtr executionHandler, [In] ContextEventHandler onExecutionSetPreparedCallback, [In] IntPtr ffiContext);

        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        [DllImport("lsdk.dll", EntryPoint = "LSDK_Execution_ExecutionSetFinished", CallingConvention = CallingConvention.Cdecl)]
        private static extern void ExternExecutionSetFinished([In] ref IntPtr executionHandler, [In] ContextEventHandler onExecutionSetFinishedCallback, [In] IntPtr ffiContext);

        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        [DllImport("lsdk.dll", EntryPoint = "LSDK_Execution_OnExecutionStart", CallingConvention = CallingConvention.Cdecl)]
        private static extern void ExternOnExecutionStart([In] ref IntPtr executionHandler, [In] StringContextEventHandler onExecutionStartCallback, [In] IntPtr ffiContext);

        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        [DllImport("lsdk.dll", EntryPoint = "LSDK_Execution_OnExecutionFinish", CallingConvention = CallingConvention.Cdecl)]
        private static extern void ExternOnExecutionFinish([In] ref IntPtr executionHandler, [In] StringContextEventHandler onExecutionFinishCallback, [In] IntPtr ffiContext);

        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        [DllImport("lsdk.dll", EntryPoint = "LSDK_Execution_OnTestStart", CallingConvention = CallingConvention.Cdecl)]
        private static extern void ExternOnTestStart([In] ref IntPtr executionHandler, [In] StringContextEventHandler onTestStartCallback, [In] IntPtr ffiContext);

        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        [DllImport("lsdk.dll", EntryPoint = "LSDK_Execution_OnTestFinish", CallingConvention = CallingConvention.Cdecl)]
        private static extern void ExternOnTestFinish([In] ref IntPtr executionHandler, [In] StringContextEventHandler onTestFinishCallback, [In] IntPtr ffiContext);

        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        [DllImport("lsdk.dll", EntryPoint = "LSDK_Execution_OnTestMessage", CallingConvention = CallingConvention.Cdecl)]
        private static extern void ExternOnTestMessage([In] ref IntPtr executionHandler, [In] StringContextEventHandler onTestMessageCallback, [In] IntPtr ffiContext);

        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        [DllImport("lsdk.dll", EntryPoint = "LSDK_Execution_OnTestProgress", CallingConvention = CallingConvention.Cdecl)]
        private static extern void ExternOnTestProgress([In] ref IntPtr executionHandler, [In] StringContextEventHandler onTestProgressCallback, [In] IntPtr ffiContext);

        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        [DllImport("lsdk.dll", EntryPoint = "LSDK_Execution_OnDiagnosticStart", CallingConvention = CallingConvention.Cdecl)]
        private static extern void ExternOnDiagnosticStart([In] ref IntPtr executionHandler, [In] StringContextEventHandler onDiagnosticStart, [In] IntPtr ffiContext);

        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        [DllImport("lsdk.dll", EntryPoint = "LSDK_Execution_OnDiagnosticFinish", CallingConvention = CallingConvention.Cdecl)]
        private static extern void ExternOnDiagnosticFinish([In] ref IntPtr executionHandler, [In] StringContextEventHandler onDiagnosticFinish, [In] IntPtr ffiContext);

        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        [DllImport("lsdk.dll", EntryPoint = "LSDK_Execution_OnToolStart", CallingConvention = CallingConvention.Cdecl)]
        private static extern void ExternOnToolStart([In] ref IntPtr executionHandler, [In] StringContextEventHandler onToolStart, [In] IntPtr ffiContext);

        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        [DllImport("lsdk.dll", EntryPoint = "LSDK_Execution_OnToolFinish", CallingConvention = CallingConvention.Cdecl)]
        private static extern void ExternOnToolFinish([In] ref IntPtr executionHandler, [In] StringContextEventHandler onToolFinish, [In] IntPtr ffiContext);

        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        [DllImport("lsdk.dll", EntryPoint = "LSDK_Execution_OnToolMessage", CallingConvention = CallingConvention.Cdecl)]
        private static extern void ExternOnToolMessage([In] ref IntPtr executionHandler, [In] StringContextEventHandler onToolMessage, [In] IntPtr ffiContext);

        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        [DllImport("lsdk.dll", EntryPoint = "LSDK_Execution_OnToolProgress", CallingConvention = CallingConvention.Cdecl)]
        private static extern void ExternOnToolProgress([In] ref IntPtr executionHandler, [In] StringContextEventHandler onToolProgress, [In] IntPtr ffiContext);

        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        [DllImport("lsdk.dll", EntryPoint = "LSDK_Execution_OnToolGroupStart", CallingConvention = CallingConvention.Cdecl)]
        private static extern void ExternOnToolGroupStart([In] ref IntPtr executionHandler, [In] StringContextEventHandler onToolGroupStart, [In] IntPtr ffiContext);

        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        [DllImport("lsdk.dll", EntryPoint = "LSDK_Execution_OnToolGroupFinish", CallingConvention = CallingConvention.Cdecl)]
        private static extern void ExternOnToolGroupFinish([In] ref IntPtr executionHandler, [In] StringContextEventHandler onToolGroupFinish, [In] IntPtr ffiContext);


        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        [DllImport("lsdk.dll", EntryPoint = "LSDK_Execution_OnFocusWindow", CallingConvention = CallingConvention.Cdecl)]
        private static extern void ExternOnFocusWindow([In] IntPtr executionHandler, [In] ULongContextEventHandler onFocusWindowCallback, [In] IntPtr ffiContext);

        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        [DllImport("lsdk.dll", EntryPoint = "LSDK_Execution_OnStartError", CallingConvention = CallingConvention.Cdecl)]
        private static extern void ExternOnStartError([In] ref IntPtr executionHandler, [In] StringContextEventHandler onStartErrorCallback, [In] IntPtr ffiContext);

        #endregion C Wrapper Caller

        #region Event Handlers
        /// <summary>
        /// One field per event holds the delegate last handed to native code for it, and that
        /// reference is what stops the garbage collector from reclaiming the delegate while native
        /// code may still call through its function pointer. Registering the same event again
        /// overwrites the field, so the earlier delegate is no longer held by this object.
        /// </summary>
        private StringContextEventHandler _OnJsonLogFolderInsecurePathEventHandler;
        private StringContextEventHandler _OnGetEstimatedExecutionTimeEventHandler;
        /// <summary>
        /// These two fields use ContextEventHandler and the last field uses
        /// ULongContextEventHandler; all the others carry a string payload and a context.
        /// </summary>
        private ContextEventHandler _OnExecutionSetPreparedEventHandler;
        private ContextEventHandler _OnExecutionSetFinishedEventHandler;
        private StringContextEventHandler _OnExecutionStartEventHandler;
        private StringContextEventHandler _OnExecutionFinishEventHandler;
        private StringContextEventHandler _OnTestStartEventHandler;
        private StringContextEventHandler _OnTestFinishEventHandler;
        private StringContextEventHandler _OnTestMessageEventHandler;
        private StringContextEventHandler _OnTestProgressEventHandler;
        private StringContextEventHandler _OnDiagnosticStartEventHandler;
        private StringContextEventHandler _OnDiagnosticFinishEventHandler;
        private StringContextEventHandler _OnToolStartEventHandler;
        private StringContextEventHandler _OnToolFinishEventHandler;
        private StringContextEventHandler _OnToolMessageEventHandler;
        private StringContextEventHandler _OnToolProgressEventHandler;
        private StringContextEventHandler _OnToolGroupStartEventHandler;
        private StringContextEventHandler _OnToolGroupFinishEventHandler;
        private StringContextEventHandler _OnStartErrorEventHandler;
        private ULongContextEventHandler _OnFocusWindowEventHandler;

        #endregion Event Handlers

        #region Interface Implementation

        public ExecutionApi()
        {
            // Whatever handle the native create call returns, including IntPtr.Zero, is stored as
            // is and used by every later call.
            _executionHandler = ExternCreateInstance();
        }

        /// <summary>
        /// Keeps the config ini wrapper, with the parse-error callback it holds, reachable for as
        /// long as this engine lives; the caller still owns and disposes it.
        /// </summary>
        public ExecutionApi(IConfigIniApi configIniApi) : this()
        {
            _configIniApi = configIniApi;
        }
        /// <summary>
        /// Assigned only by the second constructor, so it is null when the parameterless
        /// constructor is used.
        /// </summary>
        private readonly IConfigIniApi _configIniApi;

        /// <summary>
        /// Runs only when Dispose did not suppress finalization, and still destroys the native
        /// instance, so an undisposed object does not keep its native handle for good.
        /// </summary>
        ~ExecutionApi()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            // Dispose(true) destroys the native instance, then SuppressFinalize stops the
            // finalizer from repeating the work; the _disposed flag would also make a second pass
            // return early.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public void PrepareExecutionSet(string ffiPayload, bool isTool)
        {
            // Forwards the payload string and the tool flag unchanged; a null payload is
            // marshalled as a null pointer.
            ExternPrepareExecutionSet(ref _executionHandler, ffiPayload, isTool);
        }

        /// <summary>
        /// ExecuteDiagnostics, FinishExecutionSet and AbortAllExecuteDiagnostics send nothing but
        /// the handle; whether they block or report only through callbacks is up to the native
        /// side.
        /// </summary>
        public void ExecuteDiagnostics()
        {
            ExternExecuteDiagnostics(ref _executionHandler);
        }

        public void FinishExecutionSet()
        {
            ExternFinishExecutionSet(ref _executionHandler);
        }

        public void AbortAllExecuteDiagnostics()
        {
            ExternAbortAllExecuteDiagnostics(ref _executionHandler);
        }

        /// <summary>
        /// The flag goes through as a one-byte bool, and the managed side keeps no copy of it.
        /// </summary>
        public void SaveLogHistory(bool saveHistory)
        {
            ExternSaveLogHistory(ref _executionHandler, saveHistory);
        }

        public void GetEstimatedExecutionTime(string ffiPayload)
        {
            ExternGetEstimatedExecutionTime(ref _executionHandler, ffiPayload);
        }

        public void SetLogHistoryApi(ILogHistoryApi logHistoryApi)
        {
            // Reads ApiHandler from the given wrapper and passes it by value; a null logHistoryApi
            // throws NullReferenceException before any native call. This object keeps no reference
            // to that wrapper, so keeping it alive and undisposed is left to the caller.
            ExternSetLsdkLogHistory(ref _executionHandler, logHistoryApi.ApiHandler);
        }

        public void RegisterOnFocusWindow(Action<ulong, IntPtr> onFocusWindowCallback, IntPtr ffiContext)
        {
            // The lambda closes over the caller's Action, so the stored delegate keeps that Action
            // reachable too. A null callback is accepted here and only throws
            // NullReferenceException when the native side invokes the delegate; every Register
            // method below follows the same pattern.
            _OnFocusWindowEventHandler = (windowId, context) => onFocusWindowCallback.Invoke(windowId, context);
            // Passes the handle by value, unlike the other registrations.
            ExternOnFocusWindow(_executionHandler, _OnFocusWindowEventHandler, ffiContext);
        }

        public void RegisterOnJsonLogFolderInsecurePath(Action<string, IntPtr> onJsonLogFolderInsecurePathCallback, IntPtr ffiContext)
        {
            // The ffiContext given here goes to native code unchanged, and the context the lambda
            // receives from the native side is forwarded to the caller untouched.
            _OnJsonLogFolderInsecurePathEventHandler = (payload, context) => onJsonLogFolderInsecurePathCallback.Invoke(payload, context);
            ExternOnJsonLogFolderInsecurePath(ref _executionHandler, _OnJsonLogFolderInsecurePathEventHandler, ffiContext);
        }

        public void RegisterOnGetEstimatedExecutionTime(Action<string, IntPtr> onGetEstimatedExecutionTimeCallback, IntPtr ffiContext)
        {
            // Kept in its own field, so registering any other event does not release this
            // delegate.
            _OnGetEstimatedExecutionTimeEventHandler = (payload, context) => onGetEstimatedExecutionTimeCallback.Invoke(payload, context);
            ExternOnGetEstimatedExecutionTime(ref _executionHandler, _OnGetEstimatedExecutionTimeEventHandler, ffiContext);
        }

        public void RegisterOnExecutionSetPrepared(Action<IntPtr> onExecutionSetPreparedCallback, IntPtr ffiContext)
        {
            // Built with an explicit constructor rather than a lambda conversion; both produce a
            // ContextEventHandler wrapping a closure over the Action.
            _OnExecutionSetPreparedEventHandler = new ContextEventHandler(context => onExecutionSetPreparedCallback.Invoke(context));
            ExternExecutionSetPrepared(ref _executionHandler, _OnExecutionSetPreparedEventHandler, ffiContext);
        }

        /// <summary>
        /// Same as RegisterOnExecutionSetPrepared but with its own field, so both delegates can be
        /// alive at once.
        /// </summary>
        public void RegisterOnExecutionSetFinished(Action<IntPtr> onExecutionSetFinishedCallback, IntPtr ffiContext)
        {
            _OnExecutionSetFinishedEventHandler = new ContextEventHandler(context => onExecutionSetFinishedCallback.Invoke(context));
            ExternExecutionSetFinished(ref _executionHandler, _OnExecutionSetFinishedEventHandler, ffiContext);
        }

        public void RegisterOnExecutionStart(Action<string, IntPtr> onExecutionStartCallback, IntPtr ffiContext)
        {
            // Each string registration repeats this shape: build a forwarding lambda, store it in
            // the event's field first, then pass that stored delegate to native code, so the
            // delegate is already referenced when the native side receives its pointer.
            _OnExecutionStartEventHandler = (payload, context) => onExecutionStartCallback.Invoke(payload, context);
            ExternOnExecutionStart(ref _executionHandler, _OnExecutionStartEventHandler, ffiContext);
        }

        public void RegisterOnExecutionFinish(Action<string, IntPtr> onExecutionFinishCallback, IntPtr ffiContext)
        {
            _OnExecutionFinishEventHandler = (payload, context) => onExecutionFinishCallback.Invoke(payload, context);
            ExternOnExecutionFinish(ref _executionHandler, _OnExecutionFinishEventHandler, ffiContext);
        }

        public void RegisterOnTestStart(Action<string, IntPtr> onTestStartCallback, IntPtr ffiContext)
        {
            // Test, diagnostic and tool events each have separate fields, so registering one never
            // replaces another's delegate.
            _OnTestStartEventHandler = (payload, context) => onTestStartCallback.Invoke(payload, context);
            ExternOnTestStart(ref _executionHandler, _OnTestStartEventHandler, ffiContext);
        }

        public void RegisterOnTestFinish(Action<string, IntPtr> onTestFinishCallback, IntPtr ffiContext)
        {
            _OnTestFinishEventHandler = (payload, context) => onTestFinishCallback.Invoke(payload, context);
            ExternOnTestFinish(ref _executionHandler, _OnTestFinishEventHandler, ffiContext);
        }

        public void RegisterOnTestMessage(Action<string, IntPtr> onTestMessageCallback, IntPtr ffiContext)
        {
            _OnTestMessageEventHandler = (payload, context) => onTestMessageCallback.Invoke(payload, context);
            ExternOnTestMessage(ref _executionHandler, _OnTestMessageEventHandler, ffiContext);
        }

        public void RegisterOnTestProgress(Action<string, IntPtr> onTestProgressCallback, IntPtr ffiContext)
        {
            _OnTestProgressEventHandler = (payload, context) => onTestProgressCallback.Invoke(payload, context);
            ExternOnTestProgress(ref _executionHandler, _OnTestProgressEventHandler, ffiContext);
        }

        public void RegisterOnDiagnosticStart(Action<string, IntPtr> onDiagnosticStart, IntPtr ffiContext)
        {
            _OnDiagnosticStartEventHandler = (payload, context) => onDiagnosticStart.Invoke(payload, context);
            ExternOnDiagnosticStart(ref _executionHandler, _OnDiagnosticStartEventHandler, ffiContext);
        }

        public void RegisterOnDiagnosticFinish(Action<string, IntPtr> onDiagnosticFinish, IntPtr ffiContext)
        {
            _OnDiagnosticFinishEventHandler = (payload, context) => onDiagnosticFinish.Invoke(payload, context);
            ExternOnDiagnosticFinish(ref _executionHandler, _OnDiagnosticFinishEventHandler, ffiContext);
        }

        public void RegisterOnToolStart(Action<string, IntPtr> onToolStart, IntPtr ffiContext)
        {
            _OnToolStartEventHandler = (payload, context) => onToolStart.Invoke(payload, context);
            ExternOnToolStart(ref _executionHandler, _OnToolStartEventHandler, ffiContext);
        }

        public void RegisterOnToolFinish(Action<string, IntPtr> onToolFinish, IntPtr ffiContext)
        {
            _OnToolFinishEventHandler = (payload, context) => onToolFinish.Invoke(payload, context);
            ExternOnToolFinish(ref _executionHandler, _OnToolFinishEventHandler, ffiContext);
        }

        public void RegisterOnToolMessage(Action<string, IntPtr> onToolMessage, IntPtr ffiContext)
        {
            _OnToolMessageEventHandler = (payload, context) => onToolMessage.Invoke(payload, context);
            ExternOnToolMessage(ref _executionHandler, _OnToolMessageEventHandler, ffiContext);
        }

        public void RegisterOnToolProgress(Action<string, IntPtr> onToolProgress, IntPtr ffiContext)
        {
            _OnToolProgressEventHandler = (payload, context) => onToolProgress.Invoke(payload, context);
            ExternOnToolProgress(ref _executionHandler, _OnToolProgressEventHandler, ffiContext);
        }

        public void RegisterOnToolGroupStart(Action<string, IntPtr> onToolGroupStart, IntPtr ffiContext)
        {
            _OnToolGroupStartEventHandler = (payload, context) => onToolGroupStart.Invoke(payload, context);
            // Group start and finish mirror the tool start and finish registrations, each with its
            // own extern and field.
            ExternOnToolGroupStart(ref _executionHandler, _OnToolGroupStartEventHandler, ffiContext);
        }

        public void RegisterOnToolGroupFinish(Action<string, IntPtr> onToolGroupFinish, IntPtr ffiContext)
        {
            _OnToolGroupFinishEventHandler = (payload, context) => onToolGroupFinish.Invoke(payload, context);
            ExternOnToolGroupFinish(ref _executionHandler, _OnToolGroupFinishEventHandler, ffiContext);
        }

        public void RegisterOnStartError(Action<string, IntPtr> onStartErrorCallback, IntPtr ffiContext)
        {
            // A second call replaces the stored delegate for start errors only.
            _OnStartErrorEventHandler = (payload, context) => onStartErrorCallback.Invoke(payload, context);
            ExternOnStartError(ref _executionHandler, _OnStartErrorEventHandler, ffiContext);
        }

        protected virtual void Dispose(bool disposing)
        {
            // This guard makes Dispose idempotent: repeated Dispose calls, or a finalizer that
            // still runs, return before touching the handle.
            if (_disposed)
            {
                return;
            }

            // Skips the destroy call when the handle is zero, whether creation returned zero or
            // the handle was already released.
            if (_executionHandler != IntPtr.Zero)
            {
                ExternDestroyInstance(ref _executionHandler);
                // Zeroed in managed code after destroy, so ApiHandler and later calls see
                // IntPtr.Zero rather than a stale handle, whatever the native side wrote through
                // the ref.
                _executionHandler = IntPtr.Zero;
            }

            // Set even when the handle was already zero, so later calls to Dispose stop at the
            // guard.
            _disposed = true;
        }
        /// <summary>
        /// Only Dispose reads or writes this flag; the forwarding methods do not consult it.
        /// </summary>
        private bool _disposed = false;
        #endregion Interface Implementation

    }

}
