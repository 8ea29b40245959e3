using System;
using System.IO;
using Evritra.VantageService.Utilities;
using Rendavan.Environment;
using Telrevex.XmlPackageProcessor;

namespace Rendavan.Util
{
    /// <summary>
    /// Keeps the key steps of an update session (phase, step, the package being installed, the
    /// failures) in session\KeyProcess.log of the engine's data folder, so a failed session can be
    /// followed afterwards.
    /// </summary>
    public class KeyProcessLogger
    {
        private static readonly object instanceLock = new object();
        private static KeyProcessLogger instance;
        private readonly object fileLock = new object();

        private KeyProcessLogger()
        {
        }

        public static KeyProcessLogger Instance
        {
            get
            {
                lock (instanceLock)
                {
                    if (instance == null)
                    {
                        instance = new KeyProcessLogger();
                    }
                    return instance;
                }
            }
        }

        public string LogFilePath
        {
            get { return Path.Combine(EnvironmentManager.GetAppDataFolder(), "session", "KeyProcess.log"); }
        }

        public UpdatePhase CurrentUpdatePhase { get; private set; }

        public UpdateSubPhase CurrentUpdateSubPhase { get; private set; }

        public string CurrentPackageId { get; private set; }

        public void SetCurrentUpdatePhase(UpdatePhase phase)
        {
            CurrentUpdatePhase = phase;
            Write("Phase: " + phase);
        }

        public void SetCurrentUpdateSubPhase(UpdateSubPhase subPhase)
        {
            CurrentUpdateSubPhase = subPhase;
            Write("Step: " + subPhase);
        }

        public void SetCurrentInstallingPackageInfo(string packageId, string source, RebootType rebootType, string version, string title)
        {
            CurrentPackageId = packageId;
            Write(string.Format("Installing package: {0} version {1} ({2}), reboot type {3}, from {4}", packageId, version, title, rebootType, source));
        }

        public void SetCurrentInstallingPackageReturnCode(string returnCode)
        {
            Write("Package " + CurrentPackageId + " return code: " + returnCode);
        }

        public void LogFailInfo(string failInfo, string returnCode = null)
        {
            Write("Fail in " + CurrentUpdateSubPhase + ": " + failInfo + (string.IsNullOrEmpty(returnCode) ? string.Empty : ", return code " + returnCode));
        }

        /// <summary>
        /// The result of the current phase (a ProgressThread.ResultStatus).
        /// </summary>
        public void LogPhaseInfo(Enum result, string exceptionMessage = null)
        {
            Write("Phase " + CurrentUpdatePhase + " result: " + result + (string.IsNullOrEmpty(exceptionMessage) ? string.Empty : ", " + exceptionMessage));
        }

        private void Write(string text)
        {
            LogUtil.Logger.Info("KeyProcess: " + text);
            try
            {
                lock (fileLock)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(LogFilePath));
                    File.AppendAllText(LogFilePath, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + text + System.Environment.NewLine);
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("Failed to write the key process log: " + ex.Message);
            }
        }
    }
}
