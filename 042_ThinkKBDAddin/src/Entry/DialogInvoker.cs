/*
 * Shows either a Windows Forms file-open dialog or an external application-selector process, and
 * records the user's choice in a SelectFileInfo that callers read through GetSelectedFileInfo
 * after calling Invoke. Invoke dispatches on DialogType. The file path does three things: it owns
 * the dialog by the foreground window, asks for consent when a chosen .exe, .bat or .ps1 fails the
 * CVlibrary check, and fills in the display name, path and application flag. The selector path
 * first checks the trust status of AppSelWindow.exe beside this assembly. It then runs that helper
 * with RequestDispatcher.clientID and decodes its Base64, pipe-separated output into the same
 * record.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using ThinkKBDAddin.Entry.Agents;
using Evritra.VantageService.Utilities.LogUtil;
using Evritra.CertificateValidation;

namespace ThinkKBDAddin.Entry
{
    /// <summary>
    /// Adapts a raw window handle to IWin32Window so that it can be passed as the owner to
    /// ShowDialog and MessageBox.Show.
    /// </summary>
    public class WindowWrapper : IWin32Window
    {
        private IntPtr _hwnd;
        public WindowWrapper(IntPtr handle)
        {
            _hwnd = handle;
        }

        public IntPtr Handle => _hwnd;
    }
    public class DialogInvoker
    {
        private const string FileFilter = "All files (*.*)|*.*";
        private const string FileFilterPart = "File(*.doc;*.docx;*.odt;*.pdf;*.rtf;*.tex;*.txt;*.wpd;*.ods;*.xls;*.xlsm;*.xlsx;*.csv;*.xml;*.key;*.odp;*.pps;*.ppt;*.pptx)|*.doc;*.docx;*.odt;" +
            "*.pdf;*.rtf;*.tex;*.txt;*.wpd;*.ods;*.xls;*.xlsm;*.xlsx;*.csv;*.xml;*.key;*.odp;*.pps;*.ppt;*.pptx|" +
            "Video(*.3g2;*.3gp;*.avi;*.flv;*.h264;*.m4v;*.mkv;*.mov;*.mp4;*.mpg;*.rm;*.swf;*.vob;*.webm;*.wmv)|" +
            "*.3g2;*.3gp;*.avi;*.flv;*.h264;*.m4v;*.mkv;*.mov;*.mp4;*.mpg;*.rm;*.swf;*.vob;*.webm;*.wmv|" +
            "Audio(*.aif;*.cda;*.mid;*.midi;*.mp3;*.mpa;*.ogg;*.wav;*.wma;*.wpl)|" +
            "*.aif;*.cda;*.mid;*.midi;*.mp3;*.mpa;*.ogg;*.wav;*.wma;*.wpl|" +
            "Image(*.ai;*.bmp;*.gif;*.ico;*.jpeg;*.png;*.jpg;*.ps;*.psd;*.svg;*.tif;*.tiff;*.webp)|" +
            "*.ai;*.bmp;*.gif;*.ico;*.jpeg;*.png;*.jpg;*.ps;*.psd;*.svg;*.tif;*.tiff;*.webp";
        /// <summary>
        /// Result of the last dialog run, returned by GetSelectedFileInfo. It is null until a run
        /// reaches its reset. If the selector's trust check fails, it keeps whatever it held
        /// before.
        /// </summary>
        private SelectFileInfo _selectedFileInfo;

        public DialogInvoker() { }

        /// <summary>
        /// Dialog invoker function.
        /// </summary>
        /// <param name="type">type of File selection OR Application selection</param>
        /// <returns>User Selected dialog button value. ex: Ok or cancel.</returns>
        public System.Windows.Forms.DialogResult Invoke(Entry.DialogType type)
        {
            // A DialogType other than the two handled below returns None without showing anything.
            System.Windows.Forms.DialogResult dialogResult = System.Windows.Forms.DialogResult.None;
            if (type == DialogType.CommonFileOpen)
            {
                dialogResult = InvokeFileOpenDialog();
            }
            else if (type == DialogType.AppSelector)
            {
                dialogResult = InvokeAppSelectorDialog();
            }
            return dialogResult;
        }

        /// <summary>
        /// Gets selected app/file info
        /// </summary>
        /// <returns></returns>
        public SelectFileInfo GetSelectedFileInfo()
        {
            return _selectedFileInfo;
        }

        /// <summary>
        /// Common open functon for any type of open function OR user selects to browse.
        /// </summary>
        /// <returns></returns>
        private System.Windows.Forms.DialogResult InvokeFileOpenDialog()
        {
            System.Windows.Forms.DialogResult dialogResult = System.Windows.Forms.DialogResult.None;

            using (OpenFileDialog openFileDialog = new OpenFileDialog())
            {
                // Filter pairs are label|pattern, and FilterIndex is 1-based, so index 1 makes the
                // document group the default.
                openFileDialog.Filter = FileFilterPart;
                openFileDialog.FilterIndex = 1;
                openFileDialog.RestoreDirectory = true;
                openFileDialog.Multiselect = false;
                IntPtr hwnd = IntPtr.Zero;
                // Owning the dialog by the foreground window keeps it above that window. When
                // there is no foreground window, it opens without an owner.
                hwnd = NativeMethods.GetForegroundWindow();
                if (hwnd != IntPtr.Zero)
                {
                    WindowWrapper window = new WindowWrapper(hwnd);
                    dialogResult = openFileDialog.ShowDialog(window);
                }
                else
                    dialogResult = openFileDialog.ShowDialog();
                // The record is reset before the result is checked, so a cancelled dialog leaves
                // an empty record rather than the previous selection.
                _selectedFileInfo = new SelectFileInfo();
                if (dialogResult == System.Windows.Forms.DialogResult.OK)
                {
                    System.IO.FileInfo fileInfo = new FileInfo(openFileDialog.FileName);
                    string currentExtension = Path.GetExtension(openFileDialog.FileName);
                    // Lowering the extension makes the comparison case-insensitive, so "RUN.BAT"
                    // also gets the check. Other extensions skip it entirely.
                    if (currentExtension.ToLower() == ".exe" || currentExtension.ToLower() == ".bat" || currentExtension.ToLower() == ".ps1")
                    {
                        FileSecurityAgent fileSecurity = new FileSecurityAgent();
                        // When CVlibrary returns false for the chosen path, the user must confirm
                        // with Yes before the file is accepted.
                        if (!fileSecurity.CVlibrary(openFileDialog.FileName))
                        {
                            WindowWrapper window = new WindowWrapper(hwnd);
                            Dictionary<string, string> wordsDictionary = new Dictionary<string, string>()
                            {
                                { "waringinfo", "Keyboard Companion cannot verify the digital signature of this application. " +
                                "Choose [Yes] to proceed with adding this application to your set of User defined functions or [No] to return to the Select application window." },
                                { "strtitle", "Select files" }
                            };
                            if (MessageBox.Show(window, wordsDictionary["waringinfo"], wordsDictionary["strtitle"], MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == System.Windows.Forms.DialogResult.Yes)
                            {
                                // VerificationType is set only on this consent branch. Files that
                                // pass the check keep the default value of a new SelectFileInfo.
                                _selectedFileInfo.VerificationType = SecurtityType.UserConsent.ToString();
                            }
                            else
                            {
                                // No reopens the dialog by recursion. The nested run builds its
                                // own record and its result is returned, so this run's partial
                                // record is discarded.
                                return InvokeFileOpenDialog();
                            }
                        }
                    }
                    string displayFileName = string.Empty;
                    BaseUtilityAgent baseUtilityAgent = new BaseUtilityAgent();
                    // Executables are labelled with the FileDescription from their version
                    // resource, falling back to the file name when that is empty. For example, a
                    // binary with no description shows as "tool.exe". Non-executables always use
                    // the file name.
                    if (baseUtilityAgent.IsExecutable(fileInfo.FullName))
                    {
                        displayFileName = FileVersionInfo.GetVersionInfo(fileInfo.FullName).FileDescription;
                        _selectedFileInfo.IsApplication = true;
                        if (string.IsNullOrEmpty(displayFileName))
                        {
                            displayFileName = fileInfo.Name;
                        }
                    }
                    else
                    {
                        displayFileName = fileInfo.Name;
                    }
                    _selectedFileInfo.DisplayName = displayFileName;
                    _selectedFileInfo.FilePath = fileInfo.FullName;
                    _selectedFileInfo.SelectApplicationMethod = SelectApplicationMethod.Files;
                    return dialogResult;
                }
                else
                {
                    // Cancel or any other non-OK close is reported as None, not as the dialog's
                    // own result.
                    dialogResult = System.Windows.Forms.DialogResult.None;
                    return dialogResult;
                }
            }
        }

        /// <summary>
        /// Launches Applacition Selector C# agent to select an app.
        /// </summary>
        /// <returns></returns>
        private System.Windows.Forms.DialogResult InvokeAppSelectorDialog()
        {
            Assembly executingAssembly = Assembly.GetExecutingAssembly();
            string windowFile = "";
            if (executingAssembly != null)
            {
                // The helper is expected next to this assembly. If the assembly is null, the path
                // stays empty and the trust check below decides.
                windowFile = Path.GetDirectoryName(executingAssembly.Location) + "\\AppSelWindow.exe";
            }
            // The launch is gated on the trust status. On failure the method logs and returns
            // None, leaving _selectedFileInfo untouched.
            if (FileValidator.GetTrustStatus(windowFile) != TrustStatus.Ok)
            {
                Logger.Error($"Certificate validation failed - {windowFile}");
                return System.Windows.Forms.DialogResult.None;
            }
            _selectedFileInfo = new SelectFileInfo();
            // UserDefinedKeyAgent is initialised for the selector once, tracked by its
            // InitializedForAppSelector flag, before the first launch.
            if (!UserDefinedKeyAgent.Instance.InitializedForAppSelector)
            {
                UserDefinedKeyAgent.Instance.InitForAppSelectorDlg();
            }
            string retStr = string.Empty;
            Logger.Log(Logger.Level.Information, windowFile);
            using (var p = new Process())
            {
                p.StartInfo.UseShellExecute = true;
                p.StartInfo.FileName = windowFile;
                // The client ID last stored by RequestDispatcher is the only argument.
                p.StartInfo.Arguments = QuoteArgument(RequestDispatcher.clientID);
                // This overrides the earlier true. RedirectStandardOutput requires UseShellExecute
                // to be false.
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.RedirectStandardOutput = true;
                p.Start();
                // The caller blocks until the helper exits. Its whole standard output is then read
                // as one string.
                p.WaitForExit();
                retStr = p.StandardOutput.ReadToEnd();
            }
            if (!string.IsNullOrEmpty(retStr))
            {
                // The output is Base64 of UTF-16 text with at least six '|' fields: display name,
                // path, AppType number, full name, verification type and DialogResult number. For
                // example, "A|C:\a.exe|0|A|x|1" yields Type (AppType)0 and a returned
                // DialogResult.OK, since OK is 1.
                byte[] stringBytes = Convert.FromBase64String(retStr);
                string response = System.Text.Encoding.Unicode.GetString(stringBytes);
                var result = response.Split('|');
                Logger.Log(Logger.Level.Information, response);
                _selectedFileInfo.DisplayName = result[0];
                _selectedFileInfo.FilePath = result[1];
                _selectedFileInfo.Type = (AppType)(Convert.ToInt32(result[2]));
                _selectedFileInfo.FullName = result[3];
                _selectedFileInfo.VerificationType = result[4];
                _selectedFileInfo.SelectApplicationMethod = SelectApplicationMethod.Applications;
                // IsApplication is set only for a Desktop type whose path also passes
                // IsExecutable.
                if (_selectedFileInfo.Type == AppType.Desktop && new Agents.BaseUtilityAgent().IsExecutable(_selectedFileInfo.FilePath)) //win32 applications.
                {
                    _selectedFileInfo.IsApplication = true;
                }
                return (System.Windows.Forms.DialogResult)Convert.ToInt32(result[5]);
            }
            // Empty helper output is reported as No, and the record stays freshly reset.
            return System.Windows.Forms.DialogResult.No;
        }

        /// <summary>
        /// Null becomes empty and embedded double quotes are removed. Trailing backslashes are
        /// trimmed so they cannot escape the closing quote under Windows argument parsing. For
        /// example, Com"mercial\ becomes "Commercial".
        /// </summary>
        private static string QuoteArgument(string value)
        {
            string cleaned = (value ?? string.Empty).Replace("\"", string.Empty).TrimEnd('\\');
            return "\"" + cleaned + "\"";
        }
    }
    /// <summary>
    /// Native entry points declared for P/Invoke. DefaultDllImportSearchPaths restricts the library
    /// search to this assembly's directory.
    /// </summary>
    class MethodTemplate
    {
        [System.Runtime.InteropServices.DllImport("JustTemplate.dll")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.AssemblyDirectory)]
        public static extern uint UT_IF_GetSupportedAppCount();
        [System.Runtime.InteropServices.DllImport("JustTemplate.dll")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.AssemblyDirectory)]
        public static extern uint UT_IF_GetKeyboardVersion();
        [System.Runtime.InteropServices.DllImport("JustTemplate.dll")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.AssemblyDirectory)]
        public static extern IntPtr UT_IF_GetSupportedAppList();
        [System.Runtime.InteropServices.DllImport("JustTemplate.dll")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.AssemblyDirectory)]
        public static extern uint UT_IF_GetUserSelectedApp(bool isSysPermission = false);
        [System.Runtime.InteropServices.DllImport("JustTemplate.dll")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.AssemblyDirectory)]
        public static extern bool UT_IF_SetUserSelectedApp(uint index, bool isSysPermission = false);
        [System.Runtime.InteropServices.DllImport("JustTemplate.dll")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.AssemblyDirectory)]
        public static extern IntPtr UT_IF_GetFuncReturnValues();
    }
}
