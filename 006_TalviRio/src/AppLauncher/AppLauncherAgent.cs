/*
 * Launches desktop programs on request in two ways: from a .lnk shortcut path, or by name from a
 * map of predefined apps read once from add-in settings. Both ways gate the launch on where the
 * target lives or who signed it. Shortcut targets must sit under one of the instance's whitelisted
 * folders or carry a signature accepted by either certificate validator. Each predefined app names
 * its own single check. Shortcuts are started through CurrentPriviligeProcessLauncher, predefined
 * apps through Process.Start with shell execution, and results return as an AppLaunchResponse
 * whose Success is the string "true" or "false".
 */
using Evritra.Modern.Utilities.Services.Validation;
using Evritra.Modern.Utilities.Services.Wrappers.Process;
using Contracts.AppLauncher;
using Evritra.VantageService.Utilities.LogUtil;
using Evritra.VantageService.Utilities.StringUtil;
using TalviRio.Utilities;
using Newtonsoft.Json;
using IWshRuntimeLibrary;
using UsageReminder.Services;
using Result = Contracts.AppLauncher.Result;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace TalviRio.AppLauncher
{
    public class AppLauncherAgent
    {
        /// <summary>
        /// Shared by every instance: maps an app name to its launch settings and, for singleton
        /// apps, the process last started. Filled once by the static constructor and replaceable
        /// through SetAppStateMap; entries are mutated under a per-name lock in
        /// LaunchPredefinedApp.
        /// </summary>
        private static Dictionary<string, PredefinedAppState> _predefinedAppStateMap;
        /// <summary>
        /// Roots under which a target counts as trusted by IsWhiteListPath; built per instance in
        /// the constructor and not changed afterwards.
        /// </summary>
        private readonly List<string> _locationWhiteList;

        static AppLauncherAgent()
        {
            // Runs once before first use of the type, so the settings are read a single time per
            // process; a failed or empty read leaves an empty map, and every LaunchPredefinedApp
            // call then returns ErrorCode 404.
            _predefinedAppStateMap = GetPredefinedApps();
        }

        public AppLauncherAgent()
        {
            _locationWhiteList = new List<string>();
            AddLocationWhiteList();
        }

        /// <summary>
        /// Replaces the whole shared map for all instances, for example with one built by
        /// GetPredefinedApps from a supplied JSON string; the reference is swapped without taking
        /// the per-app locks.
        /// </summary>
        public static void SetAppStateMap(Dictionary<string, PredefinedAppState> predefinedAppStateMap)
        {
            _predefinedAppStateMap = predefinedAppStateMap;
        }

        public AppLaunchResponse LaunchDesktopApp(DesktopAppLaunchRequest request)
        {
            // Starts as failure so every early exit, including a null request or a caught
            // exception, reports Success "false".
            var launchResponse = new AppLaunchResponse
            {
                Result = new Result { Success = "false" }
            };

            try
            {
                string targetFile = string.Empty;
                bool isValidTarget = false;
                if (request != null)
                {
                    string pathToLnkFile = request.DesktopAppLaunchDetails.PathToLnkFile.ToString();
                    // Expands a %VAR% segment before the extension check. The match is greedy and
                    // Groups[0] includes the percent signs: for "%ProgramData%\Apps\x.lnk", value
                    // is "%ProgramData%", which expands to the machine's ProgramData folder and
                    // replaces the token in place. With two tokens, the whole span from the first
                    // % to the last is expanded as one string.
                    Regex regex = new Regex("%(.*)%");
                    Match match = regex.Match(pathToLnkFile);
                    var value = string.Empty;
                    if (match.Length > 0)
                    {
                        value = match.Groups[0].ToString();
                        if (!string.IsNullOrEmpty(value))
                        {
                            targetFile = Environment.ExpandEnvironmentVariables(value);
                        }

                        pathToLnkFile = pathToLnkFile.Replace(value, targetFile);
                    }

                    // only lnk file can be accept here
                    if (Path.GetExtension(pathToLnkFile).Equals(".lnk", StringComparison.OrdinalIgnoreCase))
                    {
                        // Returns null when the file does not exist, so the next line throws and
                        // the outer catch logs it, leaving Success "false".
                        var shortcut = GetShortcutTargetFile(pathToLnkFile);
                        var path = shortcut.TargetPath;
                        // Quotes are removed so a quoted DLL path in the arguments can be split
                        // off and checked as a plain path.
                        var arguments = shortcut.Arguments.Replace("\"", string.Empty);

                        // by default, the rundll32 will be added as target for the app without .exe
                        if (path.Contains("rundll"))
                        {
                            // if rundll32 is validated, then check arguments path as target path
                            var dllPath = arguments.Split(',')[0].Trim();
                            // rundll32 targets get no signature fallback: both the host executable
                            // and the DLL must be whitelisted. For arguments
                            // "C:\Windows\System32\x.dll",Entry the DLL path checked is
                            // C:\Windows\System32\x.dll.
                            if (IsWhiteListPath(path) && IsWhiteListPath(dllPath))
                            {
                                isValidTarget = true;
                            }
                        }
                        else
                        {
                            // check if located in white list path as trusted path
                            if (IsWhiteListPath(path))
                            {
                                isValidTarget = true;
                            }
                            else
                            {
                                // check if trusted by digital certificate signature
                                var validator = new CertificateValidator();
                                // Tries the first certificate validator, then the external one; a
                                // target passing neither stays invalid and is not launched.
                                if (validator.AssertDigitalSignatureIsValid(path))
                                {
                                    isValidTarget = true;
                                }
                                else
                                {
                                    var externalValidator = new ExternalCertificateValidator();
                                    if (externalValidator.AssertDigitalSignatureIsValid(path))
                                    {
                                        isValidTarget = true;
                                    }
                                }
                            }
                        }

                        int? processId = null;
                        if (isValidTarget)
                        {
                            // the shortcut starts its validated target with the shortcut's own arguments, none from the request
                            processId = CurrentPriviligeProcessLauncher.Instance.LaunchUserProcess(pathToLnkFile, null, null, true);
                        }

                        // A null id means the target was rejected or the launcher returned none; a
                        // zero or negative id is also treated as failure.
                        if (processId != null)
                        {
                            launchResponse.Result.Success = processId > 0 ? "true" : "false";
                        }
                        else
                        {
                            launchResponse.Result.Success = "false";
                        }
                    }
                    else
                    {
                        //Throw an exception if it is a file other than .lnk.
                        throw new UnauthorizedAccessException("The file being launched is not a .lnk file!");
                    }
                }
            }
            catch (Exception ex)
            {
                // The non-.lnk rejection, a missing shortcut file and launcher errors all end
                // here; the caller only sees Success "false".
                Logger.Log(Logger.Level.Error, $"Failed to Launch Desktop application: {ex.Message}");
            }

            return launchResponse;
        }

        public AppLaunchResponse LaunchPredefinedApp(DesktopAppLaunchRequest request)
        {
            // Reads request.DesktopAppLaunchDetails outside any try, so a null request or null
            // details throws to the caller instead of returning a response.
            Logger.Log(Logger.Level.Error, "start launching : " + request.DesktopAppLaunchDetails.AppName);
            // ErrorCode tells callers why the launch failed: 404 for an unknown app name, 2 when
            // validation rejects, 1 when the start fails, 0 on success. The starting value 498 is
            // overwritten on every return path.
            var launchResponse = new AppLaunchResponse
            {
                Result = new Result { Success = "false", ErrorCode = 498 }
            };

            string appName = request.DesktopAppLaunchDetails.AppName;

            if (!_predefinedAppStateMap.ContainsKey(appName))
            {
                launchResponse.Result.ErrorCode = 404;
                return launchResponse;
            }

            // Serialises launches of the same app name, so two concurrent requests cannot both see
            // no running singleton and start two copies, or race when replacing the stored
            // Process.
            lock (StringLocker.GetLockObject(appName))
            {
                PredefinedAppState targetAppState = _predefinedAppStateMap[appName];

                // check to see if we should NOT launch the app
                if (targetAppState.Singleton)
                {
                    // A never-launched singleton has a null Process, which makes this comparison
                    // null rather than false and falls through to a fresh launch; an exited
                    // process does the same.
                    if (targetAppState.Process?.HasExited == false)
                    {
                        User32.TryBringToTop(targetAppState.Process);
                        launchResponse.Result.Success = "true";
                        launchResponse.Result.ErrorCode = 0;
                        return launchResponse;
                    }
                }

                // Uses the check named in the app's settings, not the shortcut rules; an unknown
                // validation type fails here with ErrorCode 2.
                if (!Validate(targetAppState.Validation, targetAppState.Executable))
                {
                    launchResponse.Result.ErrorCode = 2;
                    return launchResponse;
                }

                // check to see if the app launched successfully or not
                var process = LaunchProcess(targetAppState.Executable, targetAppState.Params);
                if (process != null)
                {
                    // Only singletons keep the Process object, after disposing the previous one.
                    // For other apps the handle is released at once, which does not stop the
                    // started program.
                    if (targetAppState.Singleton)
                    {
                        targetAppState.Process?.Dispose();
                        targetAppState.Process = process;
                    }
                    else
                    {
                        process.Dispose();
                    }

                    launchResponse.Result.Success = "true";
                    launchResponse.Result.ErrorCode = 0;
                }
                else
                {
                    launchResponse.Result.ErrorCode = 1;
                }
            }

            return launchResponse;
        }

        /// <summary>
        /// Maps the configured validation name to one check. Names are compared exactly, so a case
        /// difference or null falls to default and rejects. Validator exceptions are logged and
        /// count as rejection.
        /// </summary>
        private bool Validate(string validationType, string targetPath)
        {
            try
            {
                switch (validationType)
                {
                    case "evritra-signing":
                        var validator = new CertificateValidator();
                        return validator.AssertDigitalSignatureIsValid(targetPath);
                    case "cooperation-signing":
                        var externalValidator = new ExternalCertificateValidator();
                        return externalValidator.AssertDigitalSignatureIsValid(targetPath);
                    case "whitelist-folder":
                        return IsWhiteListPath(targetPath);
                    default:
                        return false;
                }
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.Level.Error, $"validate the application {targetPath}:\n {ex.Message}");
                return false;
            }
        }

        private IWshRuntimeLibrary.IWshShortcut GetShortcutTargetFile(string shortcutFilename)
        {
            IWshRuntimeLibrary.IWshShortcut shortcut = null;
            // if lnk file exists, use WSH to get target path
            if (System.IO.File.Exists(shortcutFilename))
            {
                // Instantiates the COM class for this CLSID and uses it as WshShell;
                // CreateShortcut on an existing .lnk loads it, so TargetPath and Arguments reflect
                // the file on disk.
                var shellObject = Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("72C24DD5-D70A-438B-8A42-98424B88AFB8")));
                var wshShell = (IWshRuntimeLibrary.WshShell)shellObject;
                object shellLink = wshShell.CreateShortcut(shortcutFilename);
                shortcut = shellLink as IWshShortcut;
            }

            return shortcut;
        }

        /// <summary>
        /// Trusted roots are the system directory, ProgramData\Evritra\Vantage and both Program
        /// Files folders.
        /// </summary>
        private void AddLocationWhiteList()
        {
            string folderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Evritra", "Vantage");
            _locationWhiteList.Add(Environment.SystemDirectory);
            _locationWhiteList.Add(folderPath);
            _locationWhiteList.Add(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles));
            _locationWhiteList.Add(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86));
        }

        /// <summary>
        /// Relative paths are rejected rather than resolved against the current directory.
        /// GetFullPath collapses .. segments, so C:\Program Files\..\Temp\a.exe is judged as
        /// C:\Temp\a.exe and fails. Malformed paths that make GetFullPath throw also return false.
        /// </summary>
        private bool IsWhiteListPath(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return false;
            }

            string fullPath;
            try
            {
                if (!Path.IsPathRooted(path))
                {
                    return false;
                }

                fullPath = Path.GetFullPath(path);
            }
            catch (Exception)
            {
                return false;
            }

            return _locationWhiteList.Any(x => IsUnderFolder(fullPath, x));
        }

        /// <summary>
        /// A trailing separator is added to the root before the case-insensitive prefix test, so
        /// C:\Program FilesX\a.exe does not count as under C:\Program Files. The root's own path
        /// without a trailing separator also does not match. An empty root, as GetFolderPath can
        /// return, matches nothing.
        /// </summary>
        private static bool IsUnderFolder(string fullPath, string folder)
        {
            if (string.IsNullOrWhiteSpace(folder))
            {
                return false;
            }

            try
            {
                string baseFolder = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                return fullPath.StartsWith(baseFolder, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Passing appSettings skips the add-in settings lookup, which lets a caller build a map
        /// from its own JSON. The JSON is an object keyed by app name; empty settings or a JSON
        /// null give an empty map.
        /// </summary>
        public static Dictionary<string, PredefinedAppState> GetPredefinedApps(string appSettings = null)
        {
            var predefinedAppStateMap = new Dictionary<string, PredefinedAppState>();

            try
            {
                string settings = appSettings ?? AddinSettingsAgent.GetSettings(UsageReminder.Constants.PredefinedApps);
                if (string.IsNullOrEmpty(settings))
                {
                    Logger.Log(Logger.Level.Warn, $"GetPredefinedApps: are not configured in Manifest file!");
                    return predefinedAppStateMap;
                }

                var data = JsonConvert.DeserializeObject<Dictionary<string, PredefinedAppState>>(settings);
                if (data == null)
                {
                    Logger.Log(Logger.Level.Warn, $"GetPredefinedApps: invalid config in Manifest file!");
                    return predefinedAppStateMap;
                }

                predefinedAppStateMap = data;

                // Only four lower-case tokens are replaced, case-sensitively; for example,
                // %programfiles%\App\a.exe becomes the machine's Program Files path followed by
                // \App\a.exe. Other %...% text is left as is. An entry with a null Executable
                // throws here, and the catch then returns the map as expanded so far.
                foreach (var value in predefinedAppStateMap)
                {
                    // replace variable with actual value
                    // %vantagedata%: %programdata%/Evritra/Vantage
                    if (value.Value.Executable.Contains("%"))
                    {
                        string commonAppdataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Evritra", "Vantage");
                        value.Value.Executable = value.Value.Executable.Replace("%system32%", Environment.SystemDirectory);
                        value.Value.Executable = value.Value.Executable.Replace("%programfiles%", Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles));
                        value.Value.Executable = value.Value.Executable.Replace("%programfilesx86%", Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86));
                        value.Value.Executable = value.Value.Executable.Replace("%vantagedata%", commonAppdataFolder);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.Level.Error, $"GetPredefinedApps: Error occured while deserializing settings, error message: {ex.Message}");
            }

            return predefinedAppStateMap;
        }

        /// <summary>
        /// UseShellExecute lets FileName resolve as a shell open would. Process.Start can return
        /// null when no new process is started, which the caller reports as ErrorCode 1, the same
        /// as for any exception logged here.
        /// </summary>
        private Process LaunchProcess(string filePath, string param)
        {
            try
            {
                ProcessStartInfo startInfo = new ProcessStartInfo
                {
                    UseShellExecute = true,
                    FileName = filePath,
                    Arguments = param
                };

                var process = Process.Start(startInfo);

                if (process == null)
                {
                    return null;
                }

                User32.TryBringToTop(process);

                return process;
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.Level.Error, $"LaunchProcess failed, error message: {ex.Message}");
            }

            return null;
        }
    }
}
