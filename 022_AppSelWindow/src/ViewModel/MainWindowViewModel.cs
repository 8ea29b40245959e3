/*
 * Drives the application picker window. The constructor loads caption strings and then builds
 * child view models for a file tree and a store-app list. On load, the dialog is made owned by
 * another window, which is disabled; on closing, that window is re-enabled and the previous owner
 * is restored. OK verifies the selected file's signature or asks the user to accept an unsigned
 * one, then writes the chosen app to standard output as a Base64, pipe-separated record and shuts
 * the application down. The enabled state of the OK button follows the selected tab and the
 * selection on it.
 */
using AppSelWindow.AppSelectInterface;
using AppSelWindow.Command;
using AppSelWindow.Model;
using AppSelWindow.Model.Item;
using AppSelWindow.Utils;
using AppSelWindow.View;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using AppSelWindow.Properties;

namespace AppSelWindow.ViewModel
{
    class MainWindowViewModel : BaseViewMode
    {
        #region Private Fields

        private AppSelectTreeViewModel _appSelectTreeViewModel;
        private StoreAppListViewModel _storeAppListViewModel;

        private string _title;
        private string _strOK;
        private string _strCancel;
        private string _StandaloneAppText;
        private string _StoreApplicationText;

        private bool _okBtnIsEnabled;

        private System.Windows.Controls.TabItem _selectedItemTab;
        private Visibility _appSelStoreAppTabVisibility;
        private Visibility _DlgVisibility;

        #endregion

        #region Private Fields

        ICommand _okCommand;

        ICommand _cancelCommand;
        #endregion

        #region Public Properties

        /// <summary>
        /// Reads and writes go through MainWindows, so the result is stored on the window, and
        /// MainWindows must be set before this property is used.
        /// </summary>
        public GetAppInfo GetApplicationInfo
        {
            get => MainWindows.GetApplicationInfo;

            internal set => MainWindows.GetApplicationInfo = value;
        }


        public AppSelectTreeViewModel AppSelectTree_ViewModel
        {
            get => _appSelectTreeViewModel;
            set
            {
                _appSelectTreeViewModel = value;
                OnPropertyChanged(nameof(AppSelectTree_ViewModel));
            }
        }

        public StoreAppListViewModel StoreAppList_ViewModel
        {
            get => _storeAppListViewModel;
            set
            {
                _storeAppListViewModel = value;
                OnPropertyChanged(nameof(StoreAppList_ViewModel));
            }
        }

        public string Title
        {
            get => _title;
            set
            {
                _title = value;
                OnPropertyChanged(nameof(Title));
            }
        }
        public string OpenUAP
        {
            get => _strOK;
            set
            {
                _strOK = value;
                OnPropertyChanged(nameof(OpenUAP));
            }
        }
        public string Cancel
        {
            get => _strCancel;
            set
            {
                _strCancel = value;
                OnPropertyChanged(nameof(Cancel));
            }
        }
        public string StandaloneAppText
        {
            get => _StandaloneAppText;
            set
            {
                _StandaloneAppText = value;
                OnPropertyChanged(nameof(StandaloneAppText));
            }
        }
        public string StoreApplicationText
        {
            get => _StoreApplicationText;
            set
            {
                _StoreApplicationText = value;
                OnPropertyChanged(nameof(StoreApplicationText));
            }
        }

        public bool OkBtnIsEnabled
        {
            get => _okBtnIsEnabled;
            set
            {
                _okBtnIsEnabled = value;
                OnPropertyChanged(nameof(OkBtnIsEnabled));
            }
        }

        public System.Windows.Controls.TabItem SelectedTab
        {
            get => _selectedItemTab;
            set
            {
                _selectedItemTab = value;
                OnPropertyChanged(nameof(SelectedTab));
            }
        }
        public Visibility AppSelStoreAppTabVisibility
        {
            get => _appSelStoreAppTabVisibility;
            set
            {
                _appSelStoreAppTabVisibility = value;
                OnPropertyChanged(nameof(AppSelStoreAppTabVisibility));
            }
        }
        public Visibility DlgVisibility
        {
            get => _DlgVisibility;
            set
            {
                _DlgVisibility = value;
                OnPropertyChanged(nameof(DlgVisibility));
            }
        }

        [DllImport("user32.dll")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern bool SetForegroundWindow(IntPtr hWnd);


        [DllImport("user32.dll")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern bool EnableWindow(IntPtr hWnd, bool bEnable);


        [DllImport("user32.dll")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern IntPtr GetForegroundWindow();


        /// <summary>
        /// Each read returns a new command; the CancelEventArgs is never used, so closing is never
        /// cancelled here.
        /// </summary>
        public RelayCommand<CancelEventArgs> SelectApplicationDlg_Closing
        {
            get => new RelayCommand<CancelEventArgs>((e) =>
            {
                Closing_Event();
            });
        }

        public RelayCommand<RoutedEventArgs> SelectApplicationDlg_Loaded
        {
            get => new RelayCommand<RoutedEventArgs>((e) =>
            {
                Loaded_Event();
            });
        }

        public RelayCommand<SelectionChangedEventArgs> AppSelTabControl_SelectionChanged
        {
            get => new RelayCommand<SelectionChangedEventArgs>((e) =>
            {
                SelectionChanged(e);
            });
        }

        /// <summary>
        /// Created on first read and then cached, so the same instance is returned on every later
        /// read.
        /// </summary>
        public ICommand OKCommand => _okCommand ?? (_okCommand = new RelayCommand(OkCommand));

        public ICommand CANCELCommand => _cancelCommand ?? (_cancelCommand = new RelayCommand(CancelCommand));

        /// <summary>
        /// Handle of the window that the dialog is tied to while it is open; if it is zero,
        /// Closing_Event does nothing.
        /// </summary>
        private IntPtr windowHandle = IntPtr.Zero;

        /// <summary>
        /// Owner the dialog had before Loaded_Event replaced it; Closing_Event puts it back.
        /// </summary>
        private IntPtr _previousOwner = IntPtr.Zero;

        public MainWindow MainWindows { get; set; }

        private WindowInteropHelper _windowInteropHelper { get; set; }

        #endregion

        #region Constructor

        /// <summary>
        /// MainWindows is assigned first because the GetApplicationInfo setter writes through it;
        /// the child view models are built last and receive this instance as their parent.
        /// </summary>
        public MainWindowViewModel(MainWindow mainWindows)
        {
            MainWindows = mainWindows;
            GetApplicationInfo = new GetAppInfo();
            Initialize();
            AppSelectTree_ViewModel = new AppSelectTreeViewModel(this);
            StoreAppList_ViewModel = new StoreAppListViewModel(this);
        }
        #endregion

        #region Private Methods

        private bool Initialize()
        {
            Title = Resources.strtitle;
            StandaloneAppText = Resources.strstandaloneapp;
            StoreApplicationText = Resources.strstoreapp;
            bool ret = true;
            try
            {
                string resourceDllPath = Environment.GetFolderPath(Environment.SpecialFolder.System) + "\\" + AppSelWindow.Model.Constants.Common.WindowsResourceDllName;
                IntPtr handle = IntPtr.Zero;

                handle = NativeMethods.LoadLibrary(resourceDllPath);
                // If the DLL cannot be loaded, the handle is zero and both strings keep their
                // previous values; only an exception makes the method return false.
                if (handle != IntPtr.Zero)
                {
                    // The backing fields are assigned directly, so no change notification is
                    // raised for OpenUAP or Cancel.
                    _strOK = NativeMethods.GetStringResource(handle, 800);
                    _strCancel = NativeMethods.GetStringResource(handle, 801);
                    NativeMethods.FreeLibrary(handle);
                }
            }
            catch (Exception)
            {
                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// Acts by tab name: "item1" handles a file from the tree and "item2" a store package,
        /// while any other tab does nothing. SelectedTab must be set, or reading its Name throws.
        /// </summary>
        private void OkCommand()
        {
            if ("item1".Equals(SelectedTab.Name))
            {
                Object selectedItem = AppSelectTree_ViewModel.SelectedItem;
                // An exact type comparison, so subclasses of FileItem do not pass.
                if (selectedItem?.GetType() == typeof(FileItem))
                {
                    var fileItem = selectedItem as FileItem;
                    if (fileItem != null)
                    {
                        SecurityInfo securityInfo = new SecurityInfo();
                        string filePath = fileItem.Path;
                        // When ArgsPath is present, it is the path that gets verified, but AppPath
                        // in the result still takes Path; for example, Path "a.lnk" with ArgsPath
                        // "b.exe" checks b.exe and reports a.lnk.
                        if (!String.IsNullOrEmpty(fileItem.ArgsPath))
                        {
                            filePath = fileItem.ArgsPath;
                        }
                        // If the user declines the warning, this returns false and the dialog
                        // stays open with nothing written.
                        if (GetSecurityInfoFromFile(filePath, ref securityInfo))
                        {
                            // A fresh GetAppInfo replaces the one built in the constructor, and
                            // FullName is not set here, so the record carries whatever a new
                            // instance holds for it.
                            GetApplicationInfo = new GetAppInfo
                            {
                                DisplayName = fileItem.Name,
                                ApplicationType = fileItem.Type,
                                AppPath = fileItem.Path,
                                VerificationType = securityInfo.Type.ToString(),
                                ClientID = App.ClientId
                            };
                            MainWindows.SelectApplicationResult = SelectAppDlgResult.OK;

                            // Fields in order: display name, app path, numeric app type, full
                            // name, verification type and numeric result, joined by '|'; a '|'
                            // inside any value is written as is.
                            var consoleAppInfo = GetApplicationInfo.DisplayName + "|" +
                                                 GetApplicationInfo.AppPath + "|" +
                                                 (int)GetApplicationInfo.ApplicationType + "|" +
                                                 GetApplicationInfo.FullName + "|" +
                                                 GetApplicationInfo.VerificationType + "|" +
                                                 (int)MainWindows.SelectApplicationResult;

                            // The record is encoded as UTF-16LE bytes and then Base64, with no
                            // newline after it; for "a|b" the bytes 61 00 7C 00 62 00 become
                            // "YQB8AGIA".
                            Console.Write(Convert.ToBase64String(Encoding.Unicode.GetBytes(consoleAppInfo)));


                            // Close shuts down the whole application, not just this window.
                            Close();
                        }
                    }
                }
            }
            else if ("item2".Equals(SelectedTab.Name))
            {
                // Unlike the file case, the existing GetApplicationInfo is updated in place and no
                // signature check runs.
                if (StoreAppList_ViewModel.SelectedItem is PackageView packageView)
                {
                    GetApplicationInfo.DisplayName = packageView.DisplayName;
                    GetApplicationInfo.ApplicationType = AppType.UAP;
                    GetApplicationInfo.AppPath = packageView.AppUserModelId;
                    GetApplicationInfo.FullName = packageView.FullName;

                    MainWindows.SelectApplicationResult = SelectAppDlgResult.OK;

                    // Same six-field layout as the file case, except that the verification-type
                    // field is empty.
                    var consoleAppInfo = GetApplicationInfo.DisplayName + "|" +
                                         GetApplicationInfo.AppPath + "|" +
                                         (int)GetApplicationInfo.ApplicationType + "|" +
                                         GetApplicationInfo.FullName + "|" +
                                         "" + "|" +
                                         (int)MainWindows.SelectApplicationResult;

                    Console.Write(Convert.ToBase64String(Encoding.Unicode.GetBytes(consoleAppInfo)));
                    Close();
                }
            }
        }

        /// <summary>
        /// Only the result is set before shutdown, so nothing is written to standard output on
        /// cancel.
        /// </summary>
        private void CancelCommand()
        {
            MainWindows.SelectApplicationResult = SelectAppDlgResult.Cancel;
            Close();
        }

        private void SelectionChanged(SelectionChangedEventArgs e)
        {
            // An empty AddedItems (an item deselected in the store list, whose event bubbles up
            // here) takes the else branch.
            if (e.AddedItems.Count > 0 && e.AddedItems[0] is TabItem tabItem)
            {
                // The file tab enables OK only when the tree already holds a FileItem, so a
                // selection made earlier in each tab still counts after switching.
                if ("item1".Equals(tabItem.Name))
                {
                    if (AppSelectTree_ViewModel.SelectedItem?.GetType() == typeof(FileItem))
                    {
                        var fileItem = AppSelectTree_ViewModel.SelectedItem as FileItem;
                        OkBtnIsEnabled = fileItem != null;
                    }
                    else
                    {
                        OkBtnIsEnabled = false;
                    }
                }
                else if ("item2".Equals(tabItem.Name))
                {
                    // The store tab enables OK whenever its list holds a selected PackageView.
                    var packageView = StoreAppList_ViewModel.SelectedItem as PackageView;
                    OkBtnIsEnabled = packageView != null;
                }
                else
                {
                    OkBtnIsEnabled = false;
                }
            }
            else
            {
                OkBtnIsEnabled = false;
            }
        }

        /// <summary>
        /// Returns true with Type set to DigitalSignature when the file is trusted, and true with
        /// UserConsent when the user answers Yes to the warning. It returns false on No or on any
        /// exception. securityInfo must not be null because its Type is written.
        /// </summary>
        public bool GetSecurityInfoFromFile(string filePath, ref SecurityInfo securityInfo)
        {
            bool ret = true;
            try
            {
                if (CVlibrary(filePath))
                {
                    securityInfo.Type = SecurtityType.DigitalSignature;
                }
                else
                {
                    string msgInfo = Resources.waringinfo;
                    // One specific client ID swaps in a different warning text; the buttons and
                    // the outcome stay the same.
                    if (AppSelWindow.App.ClientId == "Baiying")
                    {
                        msgInfo = Resources.waringInfoForBY;
                    }

                    // A modal Windows Forms Yes/No box, so OkCommand waits here until the user
                    // answers.
                    var result = System.Windows.Forms.MessageBox.Show(msgInfo, Resources.strtitle, System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Exclamation);
                    if (result == System.Windows.Forms.DialogResult.Yes)
                    {
                        securityInfo.Type = SecurtityType.UserConsent;
                    }
                    else
                    {
                        ret = false;
                    }
                }
            }
            catch (Exception)
            {
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Trusts the file if its own signature is trusted. Otherwise, if it is catalog-signed, it
        /// trusts the file when any listed catalog is trusted; for example, an unsigned file with
        /// two catalogs whose second one is trusted returns true on the second pass. Any exception
        /// counts as untrusted.
        /// </summary>
        private bool CVlibrary(String filePath)
        {
            try
            {
                var trust = Evritra.CertificateValidation.FileValidator.GetTrustStatus(filePath);
                if (Evritra.CertificateValidation.TrustStatus.Trusted == trust)
                {
                    return true;
                }
                if (Evritra.CertificateValidation.FileValidator.IsCatalogSigned(filePath, out string[] securityCatalogs) && securityCatalogs != null)
                {
                    foreach (string catalog in securityCatalogs)
                    {
                        trust = Evritra.CertificateValidation.FileValidator.GetTrustStatus(catalog);
                        if (Evritra.CertificateValidation.TrustStatus.Trusted == trust)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private void Close()
        {
            System.Windows.Application.Current.Shutdown();
        }

        /// <summary>
        /// Brings the window disabled by Loaded_Event forward and re-enables it, then gives the
        /// dialog back its previous owner; without the re-enable, that window would stay unusable
        /// after the dialog closes.
        /// </summary>
        private void Closing_Event()
        {
            if (windowHandle != IntPtr.Zero)
            {
                SetForegroundWindow(windowHandle);
                EnableWindow(windowHandle, true);
                _windowInteropHelper.Owner = _previousOwner;
            }

        }

        /// <summary>
        /// Picks a parent window: the main window of the first matching process of one name,
        /// otherwise of a second name, otherwise the current foreground window. The dialog is made
        /// owned by that window, which is then disabled so that it acts as a modal parent until
        /// Closing_Event.
        /// </summary>
        private void Loaded_Event()
        {
            Func<string, bool> GetStoreWindow = (processName) =>
            {
                //check for store
                Process[] processes = Process.GetProcessesByName(processName);
                if (processes.Length > 0)
                {
                    try
                    {
                        foreach (Process proc in processes)
                        {
                            // windowHandle is overwritten on every pass, so if no process has a
                            // main window it ends at zero and the foreground-window fallback below
                            // runs.
                            windowHandle = proc.MainWindowHandle;
                            if (windowHandle != IntPtr.Zero)
                            {
                                _windowInteropHelper = new WindowInteropHelper(MainWindows);
                                _previousOwner = _windowInteropHelper.Owner;
                                _windowInteropHelper.Owner = windowHandle;
                                break;
                            }
                        }
                    }
                    catch
                    {
                        // Returning false makes the caller try the second name, even though
                        // windowHandle may already hold a value from the loop.
                        return false;
                    }
                    finally
                    {
                        // Every Process object is disposed, including the one whose handle was
                        // kept; the kept IntPtr is a window handle, which disposing the Process
                        // does not close.
                        foreach (Process p in processes)
                        {
                            p.Dispose();
                        }
                    }
                    // True means that processes with this name exist, even if none had a main
                    // window, so the second name is not tried.
                    return true;
                }
                return false;
            };

            if (!GetStoreWindow("CommercialVantage"))
            {
                GetStoreWindow("GarneVel");
            }

            if (windowHandle != IntPtr.Zero)
            {
                SetForegroundWindow(windowHandle);
                EnableWindow(windowHandle, false);
            }
            else
            {
                // If no foreground window is found either, the dialog stays unowned and no window
                // is disabled.
                windowHandle = GetForegroundWindow();
                if (windowHandle != IntPtr.Zero)
                {
                    _windowInteropHelper = new WindowInteropHelper(MainWindows);
                    _previousOwner = _windowInteropHelper.Owner;
                    _windowInteropHelper.Owner = windowHandle;

                    SetForegroundWindow(windowHandle);
                    EnableWindow(windowHandle, false);
                }
            }
        }
        #endregion

    }
}
