/*
 * Starts, checks and stops a remote-support session process, and is run from the command line
 * through Main, which picks one of three Rescue methods by its first argument. The exit code is an
 * int that is either an ErrorCode value or, on success, a process id. StartSession keeps a fixed
 * order: it validates the PIN, sets the registry session value, clears earlier downloads, then
 * downloads, verifies and launches the applet. After that it polls GetCurrentSession until a live
 * process with the watched name appears.
 */
using System;
using System.Diagnostics;
using System.Threading;
using GarneVel.VirtualExpertAddin.Common;
using GarneVel.VirtualExpertAddin.RemoteDesktop.Utils;
using Evritra.VantageService.Utilities;

namespace GarneVel.VirtualExpertAddin.RemoteDesktop
{
    public class Rescue
    {
        /// <summary>
        /// Passed to GetProcessesByName, which takes a name without ".exe". It differs from the
        /// downloaded file's name, so a session counts only once a process of this name is running.
        /// </summary>
        private const string RescueProcessName = "LMI_Rescue";

        /// <summary>
        /// Returns the session's process id or an ErrorCode as int. The token is checked only
        /// between steps here, while the download itself receives it directly.
        /// </summary>
        public int StartSession(string pin, CancellationToken cancellationToken)
        {
            LogUtil.Logger.Trace("Rescue.StartSession");
            var result = PinCodeValidator.ValidatePin(pin);
            if (result != ErrorCode.WrapperSuccess)
            {
                return (int)result;
            }

            if (!RescueRegistryManager.EnsureRescueRegistry())
            {
                return (int)ErrorCode.RescueRegistryException;
            }

            // Removes applets left by earlier runs before a new GUID folder is created for this
            // one.
            RescueLauncher.ClearDownloadFiles();
            if (cancellationToken.IsCancellationRequested)
            {
                return (int)ErrorCode.OperationCancelled;
            }

            var ret = RescueLauncher.DownloadAndLaunchRescue(pin, cancellationToken);
            if (ret != ErrorCode.WrapperSuccess)
            {
                return (int)ret;
            }
            // Up to 10 polls one second apart, so about ten seconds after launch without a live
            // process gives FailedStartRescueProcess; cancellation is checked before each poll.
            for (int i = 0; i < 10; i++)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    return (int)ErrorCode.OperationCancelled;
                }
                var session = GetCurrentSession();
                // A positive value is taken as a process id (e.g. 4321) and returned as the
                // session.
                if (session > 0)
                {
                    return session;
                }
                Thread.Sleep(1000);
            }
            return (int)ErrorCode.FailedStartRescueProcess;
        }

        /// <summary>
        /// Returns the id of the first process with the watched name that has not exited. A process
        /// whose HasExited throws Win32Exception is logged and skipped, and the next one is tried.
        /// </summary>
        public int GetCurrentSession()
        {
            LogUtil.Logger.Trace("Rescue.GetCurrentSession");
            Process[] processes = Process.GetProcessesByName(RescueProcessName);
            if (processes.Length == 0)
            {
                return (int)ErrorCode.RescueProcessNotExist;
            }
            foreach (var process in processes)
            {
                try
                {
                    if (!process.HasExited)
                    {
                        return process.Id;
                    }
                }
                catch (System.ComponentModel.Win32Exception ex)
                {
                    LogUtil.Logger.Warn("Rescue.GetCurrentSession failed " + ex.Message);
                }
            }
            return (int)ErrorCode.RescueProcessNotExist;
        }

        /// <summary>
        /// Asks each live process to close its main window instead of killing it, then clears
        /// downloads. It reports WrapperSuccess whether or not any process was found.
        /// </summary>
        public int StopSession()
        {
            LogUtil.Logger.Trace("Rescue.StopSession");
            Process[] processes = Process.GetProcessesByName(RescueProcessName);
            foreach (var process in processes)
            {
                try
                {
                    if (!process.HasExited)
                    {
                        process.CloseMainWindow();
                    }
                }
                catch (System.ComponentModel.Win32Exception ex)
                {
                    LogUtil.Logger.Warn("Rescue.StopSession failed " + ex.Message);
                }
            }
            // Runs after the close requests, so files of an applet still running may fail to
            // delete; ClearDownloadFiles logs that and goes on.
            RescueLauncher.ClearDownloadFiles();
            return (int)ErrorCode.WrapperSuccess;
        }

    }

    internal class Wrapper
    {
        /// <summary>
        /// A missing args[0], or a missing args[1] for StartSession, throws
        /// IndexOutOfRangeException, which the catch turns into WrapperException. For example,
        /// "StartSession 123456789" yields a process id or an error code.
        /// </summary>
        private static int Main(string[] args)
        {
            LogUtil.Logger.Setup("RemoteDesktop");
            LogUtil.Logger.Info("Main()");
            var rescue = new Rescue();
            var cts = new CancellationTokenSource();

            int ret;
            try
            {
                switch (args[0])
                {
                    case "StartSession":
                        ret = rescue.StartSession(args[1], cts.Token);
                        break;
                    case "StopSession":
                        ret = rescue.StopSession();
                        break;
                    case "GetCurrentSession":
                        ret = rescue.GetCurrentSession();
                        break;
                    default:
                        ret = (int)ErrorCode.FunctionNameError;
                        break;
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error(e.Message);
                ret = (int)ErrorCode.WrapperException;
            }
            finally
            {
                // Disposed in finally so the token source is released on every path, including an
                // exception.
                cts.Dispose();
            }
            return ret;
        }
    }
}
