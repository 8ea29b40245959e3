/*
 * Maps an ApplicationToLaunch value to a launcher subclass whose constructor fills in what to run.
 * The launcher then takes one of two paths: a program in the Windows system folder with optional
 * arguments, or a full-path executable that starts only after Utilities.CVHelper.CheckIfTrusted
 * accepts it. Launch failures return false and leave a message that GetLaunchErrorMessage reads
 * back.
 */
using System.Diagnostics;
using System.IO;

namespace SecurityCenter.Services
{
    class LaunchApplicationAgent
    {
        /// <summary>
        /// Shared across calls. Only a failed launch writes it, so after a success it still holds
        /// whatever an earlier failure left.
        /// </summary>
        private string _errorMessage = "";
        public bool LaunchSupportedApp(ApplicationToLaunch app)
        {
            // A value with no case keeps this base launcher, whose fields are unset. Launch then
            // takes the full-path branch with a null path and fails with the
            // not-exist-or-not-trusted message.
            LaunchSupportedApplication launchApp = new LaunchSupportedApplication();
            switch (app)
            {
                case ApplicationToLaunch.QuickSetting:
                    launchApp = new QuickSettingAgent();
                    break;
                case ApplicationToLaunch.UACControl:
                    launchApp = new UACControlAgent();
                    break;
                case ApplicationToLaunch.BitLockerControl:
                    launchApp = new BitLockerControlAgent();
                    break;
            }
            return launchApp.Launch(ref _errorMessage);
        }

        public string GetLaunchErrorMessage()
        {
            return _errorMessage;
        }
    }

    /// <summary>
    /// Subclasses set the protected fields in their constructors. Launch picks its branch from
    /// isSystem32App, then reads either exeFileName and launchParam or exeFullPath.
    /// </summary>
    class LaunchSupportedApplication
    {
        protected bool isSystem32App;
        protected string exeFileName;
        protected string exeFullPath;
        protected string launchParam;

        public bool Launch(ref string errorMessage)
        {
            bool result = false;
            if (isSystem32App)
            {
                result = LaunchSystem32Application(exeFileName, launchParam, ref errorMessage);
            }
            else
            {
                result = LaunchTrustedApplication(exeFullPath, ref errorMessage);
            }
            return result;
        }

        private bool LaunchSystem32Application(string exeFileName, string param, ref string errorMessage)
        {
            bool result = false;
            try
            {
                // The file name is joined to the system folder, so only programs found there run
                // on this path. A null or empty param leaves Arguments unset.
                string exePath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.System), exeFileName);
                using (System.Diagnostics.Process exeProcess = new System.Diagnostics.Process())
                {
                    exeProcess.StartInfo.FileName = exePath;
                    if (!string.IsNullOrEmpty(param))
                    {
                        exeProcess.StartInfo.Arguments = param;
                    }
                    // Success means Start did not throw. Disposing the Process object afterwards
                    // releases its handle and does not end the started program.
                    exeProcess.Start();
                    result = true;
                }
            }
            catch (System.Exception e)
            {
                errorMessage = e.Message;
            }
            return result;
        }

        private bool LaunchTrustedApplication(string exePath, ref string errorMessage)
        {
            bool result = false;
            try
            {
                // A null, empty or missing path fails here without an exception, with the same
                // message as an untrusted file.
                if (!string.IsNullOrEmpty(exePath) && File.Exists(exePath))
                {
                    // OpenRead shares the file only for reading. The handle stays open while the
                    // trust check runs and the process starts, so the file cannot be opened for
                    // writing in between.
                    using (FileStream fs = File.OpenRead(exePath))
                    {
                        if (Utilities.CVHelper.CheckIfTrusted(exePath))
                        {
                            // Started with no arguments.
                            using (System.Diagnostics.Process exeProcess = new System.Diagnostics.Process() { StartInfo = { FileName = exePath } })
                            {
                                exeProcess.Start();
                            }
                            result = true;
                        }
                        else
                        {
                            errorMessage = $"LaunchTrustedApplication failed for exe file not exist or not trusted. exe file path: {exePath}";
                        }
                    }
                }
                else
                {
                    errorMessage = $"LaunchTrustedApplication failed for exe file not exist or not trusted. exe file path: {exePath}";
                }
            }
            catch (System.Exception e)
            {
                errorMessage = e.Message;
            }
            return result;
        }
    }
}
