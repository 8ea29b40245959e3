using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Evritra.LdeApi.Core.Constants;
using Evritra.LdeApi.Core.Enums;
using Evritra.LdeApi.Core.Exceptions;
using Evritra.LdeApi.Core.Interfaces;
using Evritra.LdeApi.Core.JsonObjects;
using Evritra.LdeApi.Core.Mappers;
using Evritra.LdeApi.Core.Models;
using Evritra.LdeApi.Core.Services;
using Evritra.LdeApi.Core.Utils;
using Evritra.LdeApi.Marshal.Core.Interfaces;
using Evritra.LdeApi.Marshal.Factories;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using LogHistory = Evritra.LdeApi.Core.Models.LogHistory;
using Module = Evritra.LdeApi.Core.Models.Module;
using Timeout = Evritra.LdeApi.Core.Constants.Timeout;

namespace Evritra.LdeApi.Client
{
    /// <summary>
    /// Client of the diagnostic engine (lsdk.dll). With ServerInitMode.AsParentProcess the engine runs in
    /// this process through the marshal wrappers; with the two child modes a signed LdeApiServer.exe beside
    /// this assembly is started (elevated or not, -a / -u) and every ILdeApi call is sent to it as a Request
    /// over the pipe named after the host process, one JSON line each way.
    /// </summary>
    public sealed class LdeApiClient : ILdeApi
    {
        public const string ServerFileName = "LdeApiServer.exe";

        private readonly string _logPath;
        private readonly ILogger _logger;
        private readonly ILoggerService _log;
        private readonly Action<UacStatus> _uacStatusCallback;
        private readonly ServerInitMode _serverInitMode;
        private readonly string _hostProcessName;
        private readonly object _lock = new object();

        private ILsdkApi _lsdkApi;
        private IModuleApi _moduleApi;
        private IDeviceApi _deviceApi;
        private ITestApi _testApi;
        private IToolApi _toolApi;
        private IConfigIniApi _configIniApi;
        private IExecutionApi _executionApi;
        private ILogHistoryApi _logHistoryApi;
        private List<Module> _modules = new List<Module>();
        private bool _isExecutionRunning;
        private bool _isModuleRunning;
        private bool _isLogHistoryRunning;

        private Process _serverProcess;
        private NamedPipeClientStream _pipe;
        private StreamReader _pipeReader;
        private StreamWriter _pipeWriter;
        private DateTime _lastUacPrompt = DateTime.MinValue;

        public LdeApiClient(string logPath, ILogger logger, Action<UacStatus> uacStatusCallback, ServerInitMode serverInitMode,
            string hostProcessName)
        {
            _logPath = logPath;
            _logger = logger;
            _log = new LoggerService(logger);
            _uacStatusCallback = uacStatusCallback;
            _serverInitMode = serverInitMode;
            _hostProcessName = hostProcessName;
        }

        private static string AssemblyDirectory => Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? string.Empty;

        private bool IsChildServer => _serverInitMode != ServerInitMode.AsParentProcess;

        public async Task<AvailableModules> GetAvailableModules()
        {
            if (IsChildServer)
                return JsonConvert.DeserializeObject<AvailableModules>(await CallServer(ServerMethods.GetAvailableModules, null));

            EnsureEngine();
            var done = new TaskCompletionSource<AvailableModules>();
            _moduleApi.RegisterOnGetAvailableModules((payload, _) =>
                done.TrySetResult(new AvailableModules { Modules = JsonConvert.DeserializeObject<List<string>>(payload) }), IntPtr.Zero);
            _moduleApi.RegisterOnGetAvailableModulesError((payload, _) =>
                done.TrySetException(new Exception($"{ErrorComponent.GetAvailableModulesError}: {payload}")), IntPtr.Zero);
            _moduleApi.GetAvailableModules();
            return await done.Task;
        }

        public void AbortAllExecuteDiagnostics()
        {
            if (IsChildServer)
            {
                CallServer(ServerMethods.AbortAllExecuteDiagnostics, null).GetAwaiter().GetResult();
                return;
            }

            EnsureEngine();
            _executionApi.AbortAllExecuteDiagnostics();
        }

        public async Task<string> GetLogHistoryJson()
        {
            if (IsChildServer)
                return await CallServer(ServerMethods.GetLogHistoryJson, null);

            EnsureEngine();
            var done = new TaskCompletionSource<string>();
            _isLogHistoryRunning = true;
            try
            {
                _logHistoryApi.RegisterOnGetLogHistory((payload, _) => done.TrySetResult(payload), IntPtr.Zero);
                _logHistoryApi.GetLogHistory();
                return await done.Task;
            }
            finally
            {
                _isLogHistoryRunning = false;
            }
        }

        public async Task<List<LogHistory>> GetLogHistory(LogHistoryFilters logHistoryFilters)
        {
            var json = await GetLogHistoryJson();
            var logHistoryList = LogHistoryUtils.FilterLogHistory(LogHistoryUtils.ParseLogHistoryList(json), logHistoryFilters);
            return logHistoryList?.Select(LogHistoryMapper.ConvertLdeApiLogHistoryToClientLogHistory).ToList();
        }

        public string GetLogPath()
        {
            if (IsChildServer)
                return CallServer(ServerMethods.GetLogPath, null).GetAwaiter().GetResult();

            EnsureEngine();
            return _logHistoryApi.GetLogPath();
        }

        public Status GetStatus()
        {
            if (IsChildServer)
                return JsonConvert.DeserializeObject<Status>(CallServer(ServerMethods.GetStatus, null).GetAwaiter().GetResult());

            EnsureEngine();
            return new Status
            {
                IsLsdkUp = _lsdkApi.ApiHandler != IntPtr.Zero,
                IsModuleRunning = _isModuleRunning,
                IsExecutionRunning = _isExecutionRunning,
                IsTestRunning = _isExecutionRunning,
                IsLogHistoryRunning = _isLogHistoryRunning
            };
        }

        public async Task<List<Module>> GetModulesInfo()
        {
            if (IsChildServer)
                return JsonConvert.DeserializeObject<List<Module>>(await CallServer(ServerMethods.GetModulesInfo, null));

            return _modules;
        }

        public async Task<List<Module>> LoadModules(string[] modulesToBeLoaded)
        {
            if (IsChildServer)
                return _modules = JsonConvert.DeserializeObject<List<Module>>(await CallServer(ServerMethods.LoadModules, modulesToBeLoaded));

            EnsureEngine();
            var loaded = new List<Module>();
            var done = new TaskCompletionSource<List<Module>>();
            _moduleApi.RegisterOnLoadModule((payload, _) =>
            {
                lock (loaded) loaded.Add(JsonConvert.DeserializeObject<Module>(payload));
            }, IntPtr.Zero);
            _moduleApi.RegisterOnLoadModuleError((payload, _) =>
                _log.Error<LdeApiClient>($"{ErrorComponent.LoadModuleError}: {payload}"), IntPtr.Zero);
            _moduleApi.RegisterOnLoadModulesError((payload, _) =>
                done.TrySetException(new Exception($"{ErrorComponent.LoadModulesError}: {payload}")), IntPtr.Zero);
            _moduleApi.RegisterOnLoadModulesFinish(_ => done.TrySetResult(loaded), IntPtr.Zero);
            _isModuleRunning = true;
            try
            {
                _moduleApi.LoadModules(JsonConvert.SerializeObject(modulesToBeLoaded));
                _modules = await done.Task;
            }
            finally
            {
                _isModuleRunning = false;
            }

            return _modules;
        }

        /// <summary>
        /// Prepares the execution set with the modules, runs it once it is prepared and passes every engine
        /// event on as a Result (the payload's value in Message). True when the set finished, false on a
        /// start error.
        /// </summary>
        public async Task<bool> StartExecution(Action<Result> callback, List<Module> modulesForExecution,
            bool isToolExecution = false, bool isParallelMode = false)
        {
            var payload = new StartExecutionRequestPayload
            {
                Modules = modulesForExecution,
                isToolExecution = isToolExecution,
                isParallelMode = isParallelMode
            };
            if (IsChildServer)
            {
                var finalPayload = await CallServer(ServerMethods.StartExecution, payload,
                    partial => callback?.Invoke(JsonConvert.DeserializeObject<Result>(partial)));
                return JsonConvert.DeserializeObject<bool>(finalPayload);
            }

            EnsureEngine();
            var done = new TaskCompletionSource<bool>();
            Action<string, IntPtr> Forward(ExecutionTypes type) => (message, _) => callback?.Invoke(ToResult(type, message));
            _executionApi.RegisterOnExecutionStart(Forward(ExecutionTypes.ExecutionStart), IntPtr.Zero);
            _executionApi.RegisterOnExecutionFinish(Forward(ExecutionTypes.ExecutionFinish), IntPtr.Zero);
            _executionApi.RegisterOnDiagnosticStart(Forward(ExecutionTypes.DiagnosticStart), IntPtr.Zero);
            _executionApi.RegisterOnDiagnosticFinish(Forward(ExecutionTypes.DiagnosticFinish), IntPtr.Zero);
            _executionApi.RegisterOnTestStart(Forward(ExecutionTypes.TestStart), IntPtr.Zero);
            _executionApi.RegisterOnTestFinish(Forward(ExecutionTypes.TestFinish), IntPtr.Zero);
            _executionApi.RegisterOnTestMessage(Forward(ExecutionTypes.TestMessage), IntPtr.Zero);
            _executionApi.RegisterOnTestProgress(Forward(ExecutionTypes.TestProgress), IntPtr.Zero);
            _executionApi.RegisterOnToolGroupStart(Forward(ExecutionTypes.ToolGroupStart), IntPtr.Zero);
            _executionApi.RegisterOnToolGroupFinish(Forward(ExecutionTypes.ToolGroupFinish), IntPtr.Zero);
            _executionApi.RegisterOnToolStart(Forward(ExecutionTypes.ToolStart), IntPtr.Zero);
            _executionApi.RegisterOnToolFinish(Forward(ExecutionTypes.ToolFinish), IntPtr.Zero);
            _executionApi.RegisterOnToolMessage(Forward(ExecutionTypes.ToolMessage), IntPtr.Zero);
            _executionApi.RegisterOnToolProgress(Forward(ExecutionTypes.ToolProgress), IntPtr.Zero);
            _executionApi.RegisterOnStartError((message, _) =>
            {
                _log.Error<LdeApiClient>($"{ErrorComponent.ExecutionError}: {message}");
                done.TrySetResult(false);
            }, IntPtr.Zero);
            _executionApi.RegisterOnJsonLogFolderInsecurePath((message, _) =>
                _log.Error<LdeApiClient>($"{ErrorComponent.LogHistoryError}: {message}"), IntPtr.Zero);
            _executionApi.RegisterOnExecutionSetPrepared(_ => _executionApi.ExecuteDiagnostics(), IntPtr.Zero);
            _executionApi.RegisterOnExecutionSetFinished(_ => done.TrySetResult(true), IntPtr.Zero);
            _isExecutionRunning = true;
            // Until the set finishes, only the engine's thread holds the callbacks above, and the
            // collector does not follow native pointers: the handle keeps this client, its engine
            // wrappers and their delegates alive while the engine may still call them.
            var running = GCHandle.Alloc(this);
            try
            {
                _executionApi.PrepareExecutionSet(JsonConvert.SerializeObject(payload), isToolExecution);
                var finished = await done.Task;
                _executionApi.FinishExecutionSet();
                return finished;
            }
            finally
            {
                _isExecutionRunning = false;
                running.Free();
            }
        }

        /// <summary>
        /// Deletes the log files in the criteria's folder (the client's log folder when none is given)
        /// that were last written before FinishTime.
        /// </summary>
        public void DeleteLogFilesOlderThanFinishTime(LogDeletionCriteria logDeletionCriteria)
        {
            if (IsChildServer)
            {
                CallServer(ServerMethods.DeleteLogFilesOlderThanFinishTime, logDeletionCriteria).GetAwaiter().GetResult();
                return;
            }

            var logPath = string.IsNullOrEmpty(logDeletionCriteria.LogPath) ? _logPath : logDeletionCriteria.LogPath;
            if (!Directory.Exists(logPath))
                return;

            foreach (var file in new DirectoryInfo(logPath).GetFiles("*.json")
                         .Where(file => file.LastWriteTime < logDeletionCriteria.FinishTime))
            {
                _log.Info<LdeApiClient>($"Deleting {file.Name}");
                file.Delete();
            }
        }

        /// <summary>
        /// Sends the language and style to every loaded module, by its numeric id.
        /// </summary>
        public void UpdateWidgetsSettings(ModuleSettings settings)
        {
            if (IsChildServer)
            {
                CallServer(ServerMethods.UpdateWidgetsSettings, settings).GetAwaiter().GetResult();
                return;
            }

            EnsureEngine();
            var updateSettings = new UpdateSettings
            {
                Settings = settings,
                ModuleIdList = _modules.Select(module => int.TryParse(module.Id, out var id) ? id : -1).Where(id => id >= 0).ToArray()
            };
            _moduleApi.RegisterOnUpdateSettingsError((payload, _) =>
                _log.Error<LdeApiClient>($"{ErrorComponent.UpdateSettingsError}: {payload}"), IntPtr.Zero);
            _moduleApi.UpdateSettings(JsonConvert.SerializeObject(updateSettings));
        }

        public async Task<EstimatedTime> GetEstimatedExecutionTime(List<Module> modules)
        {
            var payload = new StartExecutionRequestPayload { Modules = modules };
            if (IsChildServer)
                return JsonConvert.DeserializeObject<EstimatedTime>(await CallServer(ServerMethods.GetEstimatedExecutionTime, payload));

            EnsureEngine();
            var done = new TaskCompletionSource<EstimatedTime>();
            _executionApi.RegisterOnGetEstimatedExecutionTime((milliseconds, _) =>
                done.TrySetResult(new EstimatedTime { TotalMilliseconds = int.Parse(milliseconds) }), IntPtr.Zero);
            _executionApi.GetEstimatedExecutionTime(JsonConvert.SerializeObject(payload));
            return await done.Task;
        }

        public void SaveLogHistory(LogConfig logConfig)
        {
            if (IsChildServer)
            {
                CallServer(ServerMethods.SaveLogHistory, logConfig).GetAwaiter().GetResult();
                return;
            }

            EnsureEngine();
            _executionApi.SaveLogHistory(logConfig.isSaveLog);
        }

        /// <summary>
        /// Ends the current server before the client is disposed: a child server is told to finalize and
        /// waited for; the in-process engine is uninitialized.
        /// </summary>
        public void ChangeServerMode()
        {
            if (IsChildServer)
            {
                if (_serverProcess == null)
                    return;
                CallServer(ServerMethods.ChangeServerMode, null).GetAwaiter().GetResult();
                if (!_serverProcess.WaitForExit(Timeout.LdeApiServerFinalization))
                    _log.Warn<LdeApiClient>("The server did not finish in time");
                return;
            }

            _lsdkApi?.Uninitialize();
        }

        public void Dispose()
        {
            _pipeReader?.Dispose();
            _pipeWriter?.Dispose();
            _pipe?.Dispose();
            _serverProcess?.Dispose();
            _executionApi?.Dispose();
            _logHistoryApi?.Dispose();
            _moduleApi?.Dispose();
            _deviceApi?.Dispose();
            _testApi?.Dispose();
            _toolApi?.Dispose();
            _configIniApi?.Dispose();
            _lsdkApi?.Dispose();
        }

        private static Result ToResult(ExecutionTypes type, string message)
        {
            var result = new Result { Execution = type, Message = message };
            try
            {
                if (message != null && JToken.Parse(message) is JObject ids)
                {
                    result.ModuleId = ids.Value<string>("module_id");
                    result.DeviceId = ids.Value<string>("device_id");
                    result.TestId = ids.Value<string>("test_id");
                    result.MessageType = ids.Value<string>("message_type");
                    result.Message = ids["value"]?.ToString() ?? message;
                    // A tool's message type names what it carries (DeviceTypes, Result, PercentageComplete...).
                    if (Enum.TryParse(result.MessageType, out ExecutionTypes named))
                        result.Execution = named;
                }
            }
            catch (JsonException)
            {
                // A plain text message carries no ids.
            }

            return result;
        }

        /// <summary>
        /// Creates the engine components, joins them to the SDK instance and initializes it, once.
        /// </summary>
        private void EnsureEngine()
        {
            lock (_lock)
            {
                if (_lsdkApi != null)
                    return;

                _log.Info<LdeApiClient>($"Starting the engine, logs:[{_logPath}]");
                var lsdkApi = LsdkApiFactory.CreateLsdkApi();
                _moduleApi = ModuleApiFactory.CreateModuleApi();
                _deviceApi = DeviceApiFactory.CreateDeviceApi();
                _testApi = TestApiFactory.CreateTestApi();
                _toolApi = ToolApiFactory.CreateToolApi();
                _configIniApi = ConfigIniApiFactory.CreateConfigIniApi();
                _configIniApi.RegisterOnParseError((payload, _) =>
                    _log.Error<LdeApiClient>($"{ErrorComponent.ConfigIniError}: {payload}"), IntPtr.Zero);
                _executionApi = ExecutionApiFactory.CreateExecutionApi(_configIniApi);
                _logHistoryApi = LogHistoryApiFactory.CreateLogHistoryApi();
                _logHistoryApi.UpdateLogPath(_logPath);
                _executionApi.SetLogHistoryApi(_logHistoryApi);

                lsdkApi.SetModuleLoader(_moduleApi);
                lsdkApi.SetDeviceScanner(_deviceApi);
                lsdkApi.SetTestVerifier(_testApi);
                lsdkApi.SetToolVerifier(_toolApi);
                lsdkApi.SetDiagnosticExecutor(_executionApi);

                var initialized = new TaskCompletionSource<bool>();
                lsdkApi.RegisterOnInitialize(_ => initialized.TrySetResult(true), IntPtr.Zero);
                lsdkApi.RegisterOnInitializeError((payload, _) =>
                    initialized.TrySetException(new Exception($"{ErrorComponent.InitializeError}: {payload}")), IntPtr.Zero);
                lsdkApi.Initialize(_hostProcessName, Assembly.GetExecutingAssembly().GetName().Version.ToString());
                if (!initialized.Task.Wait(Timeout.LsdkInitialize))
                    throw new TimeoutException($"{ErrorComponent.InitializeError}: no answer in {Timeout.LsdkInitialize} ms");

                _lsdkApi = lsdkApi;
                _uacStatusCallback?.Invoke(UacStatus.NotRequired);
            }
        }

        /// <summary>
        /// Sends one request to the child server (started on first use) and returns the payload of its
        /// final response; responses before it are partial results handed to onPartial. An Error
        /// response is thrown.
        /// </summary>
        private async Task<string> CallServer(string method, object payload, Action<string> onPartial = null)
        {
            EnsureServer();
            var request = new Request { Method = method, Payload = payload == null ? null : JsonConvert.SerializeObject(payload) };
            await _pipeWriter.WriteLineAsync(JsonConvert.SerializeObject(request));
            while (true)
            {
                var line = await _pipeReader.ReadLineAsync()
                           ?? throw new IOException($"The server closed the pipe during {method}");
                var response = JsonConvert.DeserializeObject<Response>(line);
                if (response.Type == ResponseType.Error)
                    throw new Exception($"{method}: {response.Payload}");
                if (onPartial == null || response.Payload == "true" || response.Payload == "false")
                    return response.Payload;
                onPartial(response.Payload);
            }
        }

        /// <summary>
        /// Starts the server program once: it must be signed by Evritra; elevated mode asks the user (UAC)
        /// and a refusal ends in UserElevationDeniedException.
        /// </summary>
        private void EnsureServer()
        {
            lock (_lock)
            {
                if (_pipe != null)
                    return;

                var serverPath = Path.Combine(AssemblyDirectory, ServerFileName);
                new FileSecurityUtils(_logger).ThrowIfNotSignedByEvritra(serverPath);
                var elevated = _serverInitMode == ServerInitMode.AsElevatedUser;
                var startInfo = new ProcessStartInfo(serverPath,
                    $"{(elevated ? LauncherParameters.RunAsAdmin : LauncherParameters.RunAsUser)} \"{_hostProcessName}\"")
                {
                    UseShellExecute = elevated,
                    Verb = elevated ? "runas" : string.Empty,
                    WorkingDirectory = AssemblyDirectory
                };
                if (StartServer(startInfo, elevated) != ServerStartStatus.Started)
                    throw new Exception($"{ServerFileName} could not be started");

                _pipe = new NamedPipeClientStream(".", _hostProcessName, PipeDirection.InOut);
                _pipe.Connect(Timeout.LsdkInitialize);
                _pipeReader = new StreamReader(_pipe);
                _pipeWriter = new StreamWriter(_pipe) { AutoFlush = true };
            }
        }

        private ServerStartStatus StartServer(ProcessStartInfo startInfo, bool elevated)
        {
            if (elevated)
            {
                var sinceLastPrompt = (int)(DateTime.Now - _lastUacPrompt).TotalMilliseconds;
                if (sinceLastPrompt >= 0 && sinceLastPrompt < Timeout.UacPromptMinInterval)
                    System.Threading.Thread.Sleep(Timeout.UacPromptMinInterval - sinceLastPrompt);
                _lastUacPrompt = DateTime.Now;
            }

            try
            {
                _serverProcess = Process.Start(startInfo);
                _uacStatusCallback?.Invoke(elevated ? UacStatus.AcceptedByUser : UacStatus.NotRequired);
                return _serverProcess == null ? ServerStartStatus.Error : ServerStartStatus.Started;
            }
            catch (Win32Exception e) when (e.NativeErrorCode == Win32Error.AccessDenied)
            {
                _uacStatusCallback?.Invoke(UacStatus.DeniedByUser);
                throw new UserElevationDeniedException($"{ServerFileName} was not allowed to run elevated", e);
            }
        }
    }
}
