using Evritra.VantageService.Utilities.Impersonate;
using Evritra.VantageService.Utilities.LogUtil;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Management;

namespace WidgetShared.Utilities
{
    /// <summary>
    /// Starts, finds and stops the widget host and the processes around it.
    /// </summary>
    public static class ProcessUtil
    {
        private const int ProcessRunning = 0;
        private const int ProcessNotRunning = 1;
        private const int ProcessStatusError = -1;

        /// <summary>
        /// Starts the widget host with the entry recorded for the user (the default entry when
        /// none is), plus --AMO when the device is an AMO one. startEnv names why it starts, e.g.
        /// "--StartInSessionLogon"; trigger is only logged.
        /// </summary>
        public static bool LaunchWidget(string startEnv, string trigger)
        {
            ILocalSettingsManager localSettings = new LocalSettingsManager();
            var entry = localSettings.ReadCurrentUser(AddinConstant.WidgetCurrentEntry);
            if(string.IsNullOrEmpty(entry))
            {
                entry = AddinConstant.DefaultEntry;
            }

            var para = (string.IsNullOrEmpty(startEnv) ? string.Empty : startEnv + " ") + "--entry " + entry;
            if(AmoAgent.GetInstance().IsAmo)
            {
                para += " --AMO";
            }

            LogUtil.Logger.Info("Launch widget, trigger: " + trigger + ", para: " + para);
            return StartProcess(PathUtil.GetWidgetHostDir(), PathUtil.GetWidgetHostExePath(), para);
        }

        /// <summary>
        /// Starts the host again with the arguments it was started with, plus --Restart, which
        /// makes the new one stop the running ones.
        /// </summary>
        public static bool RestartWidget(string startArg, string errorMessage)
        {
            LogUtil.Logger.Info("Restart widget, reason: " + errorMessage);
            var para = startArg ?? string.Empty;
            if(para.IndexOf("--Restart", StringComparison.Ordinal) < 0)
            {
                para = (para + " --Restart").Trim();
            }

            return StartProcess(PathUtil.GetWidgetHostDir(), PathUtil.GetWidgetHostExePath(), para);
        }

        public static bool StartProcess(string workDir, string exePath, string para)
        {
            try
            {
                var startInfo = new ProcessStartInfo(exePath, para)
                {
                    WorkingDirectory = workDir,
                    UseShellExecute = false
                };
                // Started as the logged-on user, so that a start from the service opens the
                // widget on the user's desktop.
                using(new ImpersonateHelper())
                using(var process = Process.Start(startInfo))
                {
                    LogUtil.Logger.Info("Start process " + exePath + " " + para + ", pid: " + process?.Id);
                    return process != null;
                }
            }
            catch(Exception e)
            {
                LogUtil.Logger.Error("Start process " + exePath + " failed: " + e.Message);
            }

            return false;
        }

        /// <summary>
        /// Opens a URI such as "evritra-vantage3:power" with the program registered for its
        /// scheme.
        /// </summary>
        public static bool StartProcessByProtocol(string uri)
        {
            try
            {
                using(Process.Start(new ProcessStartInfo(uri) { UseShellExecute = true }))
                {
                    return true;
                }
            }
            catch(Exception e)
            {
                LogUtil.Logger.Error("Start protocol " + uri + " failed: " + e.Message);
            }

            return false;
        }

        /// <summary>
        /// ProcessRunning when a process of that name runs from exePath (paths compared without
        /// case), ProcessNotRunning when none does, ProcessStatusError when the processes can't
        /// be listed.
        /// </summary>
        public static int GetProcessStatusByName(string processName, string exePath)
        {
            try
            {
                foreach(var process in Process.GetProcessesByName(processName))
                {
                    using(process)
                    {
                        if(IsFromPath(process, exePath))
                        {
                            return ProcessRunning;
                        }
                    }
                }

                return ProcessNotRunning;
            }
            catch(Exception e)
            {
                LogUtil.Logger.Error("Get process status of " + processName + " failed: " + e.Message);
            }

            return ProcessStatusError;
        }

        /// <summary>
        /// Kills every process of that name that runs from exePath, and waits for each to end.
        /// </summary>
        public static void KillProcessByName(string processName, string exePath)
        {
            try
            {
                foreach(var process in Process.GetProcessesByName(processName))
                {
                    using(process)
                    {
                        try
                        {
                            if(IsFromPath(process, exePath) && !process.HasExited)
                            {
                                process.Kill();
                                process.WaitForExit();
                                LogUtil.Logger.Info("Killed process " + processName + ", pid: " + process.Id);
                            }
                        }
                        catch(Exception e)
                        {
                            LogUtil.Logger.Error("Kill process " + process.Id + " failed: " + e.Message);
                        }
                    }
                }
            }
            catch(Exception e)
            {
                LogUtil.Logger.Error("Kill process " + processName + " failed: " + e.Message);
            }
        }

        /// <summary>
        /// The web view processes of the widget: those whose command line names the widget's
        /// web view profile folder. Empty when they can't be listed.
        /// </summary>
        public static List<Process> GetWidgetWebView2Processes()
        {
            var processes = new List<Process>();
            var userDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                @"Evritra\Vantage\AddinData\BatteryWidgetAddin");
            try
            {
                using(var searcher = new ManagementObjectSearcher(
                          "SELECT ProcessId, CommandLine FROM Win32_Process WHERE Name = 'msedgewebview2.exe'"))
                using(var results = searcher.Get())
                {
                    foreach(var item in results)
                    {
                        using(item)
                        {
                            var commandLine = item["CommandLine"] as string;
                            if(commandLine == null || commandLine.IndexOf(userDataFolder, StringComparison.OrdinalIgnoreCase) < 0)
                            {
                                continue;
                            }

                            try
                            {
                                processes.Add(Process.GetProcessById(Convert.ToInt32(item["ProcessId"])));
                            }
                            catch(ArgumentException)
                            {
                                // The process ended after it was listed.
                            }
                        }
                    }
                }
            }
            catch(Exception e)
            {
                LogUtil.Logger.Error("Get widget WebView2 processes failed: " + e.Message);
            }

            return processes;
        }

        private static bool IsFromPath(Process process, string exePath)
        {
            var fileName = process.MainModule?.FileName;
            return fileName != null && string.Equals(Path.GetFullPath(fileName), Path.GetFullPath(exePath),
                StringComparison.OrdinalIgnoreCase);
        }
    }
}
