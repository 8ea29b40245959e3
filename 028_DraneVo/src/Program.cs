/*
 * Entry point of the widget host. It logs startup, parses the command line into Options and allows
 * one instance per Windows session through a named mutex before WinForms starts. A second instance
 * either calls SingleInstanceManager.ShowFirstInstance (hotkey launch) or just exits. A first
 * instance validates the options and UI resources, sets up dark mode, DPI and visual styles,
 * starts background registration, RPC and update work, and runs WidgetForm. When that message loop
 * ends, settings are cleared and the process kills itself, while unhandled exceptions from the
 * AppDomain, task scheduler and UI thread are only logged.
 */
using CommandLine;
using DraneVo.Features.Metrics.Helper;
using DraneVo.Utilities;
using WidgetShared;
using global::WidgetShared.Utilities;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Addin;
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace DraneVo
{
    static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            // Stopped just before Application.Run, so the logged figure covers the whole startup
            // path.
            Stopwatch sw = Stopwatch.StartNew();

            // Registered first so that all later startup code is covered by the exception logging.
            SetupUnhandledExceptionHandling();

            LogUtil.Logger.Setup("DraneVo");
            LogUtil.Logger.Info("DraneVo Start. version: " + Assembly.GetExecutingAssembly()?.GetName()?.Version?.ToString());

            string cmdPara = string.Join(" ", args);
            LogUtil.Logger.Info("DraneVo Start para: " + cmdPara);
            // cmdPara is logged from the raw args, but parsing uses trimmed copies so that
            // switches with stray surrounding spaces still match their names.
            args = args.Select(arg => arg.Trim()).ToArray();
            // When parsing fails, Value can be null, which is why every later read goes through ?.
            // and ?? false.
            var optionResult = Parser.Default.ParseArguments<Options>(args);

            // Computed before the mutex check because a second instance needs it to choose between
            // ShowFirstInstance and a plain exit.
            AmoAgent.GetInstance().IsLaunchedByAmoHotKey = CommandLineHelper.IsLaunchedByAmoHotKey(optionResult.Value);

            // --Restart stops running instances before the mutex is tried, so this process can
            // become the session's single instance.
            if (optionResult.Value?.Restart ?? false)
            {
                LogUtil.Logger.Info("Restart widget, and close exist instances");
                SingleInstanceManager.StopExistInstances();
            }
            // The lock name holds the session id, so the lock is per session.
            var sessionId = GetCurrentSessionId();
            var lockSessionName = "Local\\BatteryWidgetHost_" + sessionId;
            // initiallyOwned is true, so the creating process holds the mutex for the whole using
            // block, which spans Application.Run. The Local\ prefix scopes the name to the session
            // namespace.
            using (new Mutex(true, lockSessionName, out var isCreatedNewAppInstance))
            {
                if (!isCreatedNewAppInstance)// if new AppInstance creation failed, it means one instance already existed
                {
                    if (AmoAgent.GetInstance().IsLaunchedByAmoHotKey)
                    {
                        SingleInstanceManager.ShowFirstInstance();
                        LogUtil.Logger.Info("-=-=-=sent message to first instance when find --AMO. and then quit");
                    }
                    else
                    {
                        LogUtil.Logger.Info("Find app already running, and then quit");
                    }

                    // This is the same exit path used for failed validation below: stop
                    // ContractPerformance, then kill the process instead of returning normally.
                    ContractPerformance.Stop();
                    Process.GetCurrentProcess().Kill();
                    return;
                }

                // Validation runs only once this process holds the session mutex.
                if (!AreConditionsSatisfied(optionResult))
                {
                    ContractPerformance.Stop();
                    Process.GetCurrentProcess().Kill();
                    return;
                }

                // Runs before WidgetForm is created, so IsDarkMode already holds the system theme
                // value when the form starts.
                DarkModeManager.InitDarkMode();

                Application.ApplicationExit += Application_ApplicationExit;
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                // Windows applies a process DPI awareness setting only if it is made before any
                // window exists, so this comes before form creation.
                NativeMethod.SetProcessDpiAwareness(NativeMethod.PROCESS_DPI_AWARENESS.PROCESS_PER_MONITOR_DPI_AWARE);
                // Queues background work on the thread pool and returns at once; the form does not
                // wait for the RPC server or the update.
                PartialInitialize(optionResult);

                sw.Stop();

                LogUtil.Logger.Info($"-=-=-= before run form. consume: {sw.ElapsedMilliseconds}ms");

                // Blocks until the form's message loop ends. CleanupAndQuit then kills the process
                // while still inside the using block, so the mutex is released by process exit,
                // not Dispose.
                Application.Run(new WidgetForm(optionResult.Value, cmdPara));
                CleanupAndQuit();
            }
        }

        /// <summary>
        /// Returns false, and Main then kills the process, when --AMO was given but AmoAgent
        /// reports IsAmo false, when Entry is missing (each parse error is logged), or when
        /// IsUiResourceOk rejects the entry. A valid --AMO also sets IsStartWithAmoParam before the
        /// later checks run.
        /// </summary>
        private static bool AreConditionsSatisfied(ParserResult<Options> optionResult)
        {
            if ((optionResult.Value?.AMO ?? false) && !AmoAgent.GetInstance().IsAmo)
            {
                LogUtil.Logger.Info("AMO is in command line but Amo hypythesis is false. so quit");
                return false;
            }

            if (optionResult.Value?.AMO ?? false)
            {
                AmoAgent.GetInstance().IsStartWithAmoParam = true;
            }

            // A null or empty Entry covers both a failed parse (Value null) and an explicitly
            // empty value.
            if (String.IsNullOrEmpty(optionResult.Value?.Entry))
            {
                foreach (var optionResultError in optionResult.Errors)
                {
                    LogUtil.Logger.Error("Parameter is not correct. Error: " + optionResultError.ToString());
                }
                return false;
            }

            if (!WidgetHostUiHelper.GetInstance().IsUiResourceOk(optionResult.Value?.Entry))
            {
                LogUtil.Logger.Error("Local UI resource is not completed. Entry: " + optionResult.Value?.Entry);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Steps in the task run in order: event registration, recording the entry, starting the
        /// RPC server, the AMO enable metric, then the web UI update. The task is never awaited, so
        /// an exception skips the remaining steps and reaches only the UnobservedTaskException
        /// handler.
        /// </summary>
        private static void PartialInitialize(ParserResult<Options> optionResult)
        {
            Task.Run(() =>
            {
                TriggerRegisterSpecificEventHelper.TriggerRegister();
                ((ILocalSettingsManager)new LocalSettingsManager()).RecordEntry(optionResult.Value?.Entry);
                WidgetHostRpcHelper.Instance
                    .StartRpcServer();

                if (optionResult.Value?.AMO ?? false)
                {
                    WidgetStatusMetricsHelper.SendAmoActionMetrics(WidgetActionType.Enable);
                }

                if (WebUIUpdateHelper.GetInstance().TriggerUpdate())
                {
                    LogUtil.Logger.Info("Trigger update once successfully. record update time");
                    // The update time is written only when TriggerUpdate returns true, using
                    // DateTime.Now.ToString(), whose format follows the current culture.
                    AddinSetting.CurrentUser.Write(AddinConstant.LastTriggerUpdateTimeKey, DateTime.Now.ToString());
                }

            });
        }

        /// <summary>
        /// Runs after Application.Run returns. It disables startup and clears current-user
        /// settings, then kills the process after a 300 ms pause.
        /// </summary>
        private static void CleanupAndQuit()
        {
            ContractPerformance.Stop();
            ILocalSettingsManager localSettingsManager = new LocalSettingsManager();
            localSettingsManager.DisableWidgetAtStartup();
            localSettingsManager.ClearAllCurrentUserSettings();
            Thread.Sleep(300);
            Process.GetCurrentProcess().Kill();
        }

        /// <summary>
        /// The session id of this process, used to build the per-session mutex name.
        /// </summary>
        private static string GetCurrentSessionId()
        {
            return Process.GetCurrentProcess().SessionId.ToString();
        }

        /// <summary>
        /// Publishes shutdown through the static WidgetApp.IsShuttingDown flag when WinForms raises
        /// ApplicationExit.
        /// </summary>
        private static void Application_ApplicationExit(object sender, EventArgs e)
        {
            WidgetApp.IsShuttingDown = true;
        }

        #region SetupUnhandledExceptionHandling

        private static void SetupUnhandledExceptionHandling()
        {
            // Catch exceptions from all threads in the AppDomain.
            AppDomain.CurrentDomain.UnhandledException += (sender, args) =>
                RecordUnhandledException(args.ExceptionObject as Exception, "AppDomain.CurrentDomain.UnhandledException");

            // Catch exceptions from each AppDomain that uses a task scheduler for async operations.
            System.Threading.Tasks.TaskScheduler.UnobservedTaskException += (sender, args) =>
                RecordUnhandledException(args.Exception, "TaskScheduler.UnobservedTaskException");

            // Catch exceptions from a single specific UI dispatcher thread.
            Application.ThreadException += (sender, e) =>
                RecordUnhandledException(e.Exception, "Application.ThreadException");
        }

        #endregion SetupUnhandledExceptionHandling

        #region RecordUnhandledException

        /// <summary>
        /// Logs only the message text, not the stack trace or exception type. A null exception, or
        /// a non-Exception object from the AppDomain, leaves the message empty.
        /// </summary>
        private static void RecordUnhandledException(Exception e, string unhandledExceptionType)
        {
            LogUtil.Logger.Error(
                    $"Unexpected Error Occurred: {unhandledExceptionType}" +
                    $", The following exception occurred:\n\n{e?.Message}");
        }

        #endregion RecordUnhandledException
    }
}
