/*
 * Hosts a borderless window kept off the taskbar, whose client area is filled by a WebView2
 * control showing a web UI, plus a tray icon that shows it and, in AMO mode, offers a Quit menu.
 * The constructor wires global and host-contract handlers, and OnLoad keeps the form hidden while
 * it starts WebView2 creation without waiting and records the screen position. Once CoreWebView2
 * initialization completes, the form registers VantageAPI.Intance and an RPC wrapper as script
 * host objects, injects main.js and navigates to the entry page. NavigationCompleted then shows
 * the window unless the saved status is OnButHidden. Visibility is persisted through
 * LocalSettingsManager, display and drag changes re-place the window and are reported to the page
 * through WindowManage.DispatchEvent, and serious WebView2 failures go through
 * HandleWv2CommonError, which restarts or kills the process.
 */
using DraneVo.Config;
using DraneVo.Features.Metrics.Helper;
using DraneVo.InjectionObject;
using DraneVo.InjectionObject.Components;
using DraneVo.InjectionObject.Components.RpcClients;
using DraneVo.Resources;
using DraneVo.UserControls;
using DraneVo.Utilities;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Windows.Forms;
using System.Xml.Linq;
using Windows.UI.ViewManagement;
using WidgetShared;
using WidgetShared.LocalEnum;
using WidgetShared.Model;
using WidgetShared.Utilities;
using Addin = Evritra.VantageService.Utilities.Addin;
using Clipboard = System.Windows.Forms.Clipboard;
using Timer = System.Threading.Timer;
using Win32 = WidgetShared.Utilities.NativeMethod;

namespace DraneVo
{
    /// <summary>
    /// WidgetApp.MainWnd is pointed at this instance in the constructor, and other code shows or
    /// hides the widget through that reference.
    /// </summary>
    public class WidgetForm : Form
    {
        private const int STATUS_INVALID_IMAGE_HASH = unchecked((int)0xC0000428);
        /// <summary>
        /// Built on the first config request from the page, not when the form is constructed; both
        /// OnlineConfig handlers share this one instance.
        /// </summary>
        private readonly Lazy<VantageCustomConfig> _customConfig = new Lazy<VantageCustomConfig>(() => new VantageCustomConfig(null));
        private WidgetWebView2 _webView = null;
        /// <summary>
        /// Screen coordinates of the client-area top-left corner, refreshed by RecordScreenInfo
        /// after load and after each drag ends; the display-change handler uses it to restore the
        /// position relative to the previous monitor.
        /// </summary>
        private Point _lastPtLeftUp = new Point(1, 1);
        /// <summary>
        /// Monitor the form was on at the last RecordScreenInfo call; its DeviceName tells a scale
        /// change on the same monitor apart from a move to another monitor.
        /// </summary>
        private Screen _lastScreen = null!;
        /// <summary>
        /// Scale ratio last reported to the page; the same-monitor path compares it in whole
        /// percent so tiny differences raise no event.
        /// </summary>
        private double _lastScreenScaleRatio;
        /// <summary>
        /// Bounds size, not working area, of the monitor; HandleScreenResolutionChange compares
        /// against it and overwrites it after dispatching.
        /// </summary>
        private Size _lastScreenResolution;
        /// <summary>
        /// MinValue makes the first tray hover send metrics; later hovers send at most once per 60
        /// seconds.
        /// </summary>
        private DateTime _lastHoverTime = DateTime.MinValue;
        private string _lastUiName;
        /// <summary>
        /// Chooses between the two tray-click metric labels; ReloadUI and InitializeNotifyIcon
        /// clear it.
        /// </summary>
        private bool _webUiUpdateReady = false;
        /// <summary>
        /// Set when startup restores a hidden state; ShowWidgetForm then rebuilds the WebView
        /// before the first show and clears the flag.
        /// </summary>
        private bool _hideWhenStartup = false;
        /// <summary>
        /// Handed back to ProcessUtil.RestartWidget so a restarted process gets the same start
        /// argument.
        /// </summary>
        string _startArg;
        /// <summary>
        /// Entry picks the page, MsgNotificationArgs is merged into the URL query, and the AMO
        /// hotkey check decides whether a saved hidden state is honoured.
        /// </summary>
        Options _options;

        /// <summary>
        /// Runs before the window handle exists, so it only wires state and handlers; WebView2
        /// creation waits for OnLoad.
        /// </summary>
        public WidgetForm(Options opts, string startArg)
        {
            // Set before InitializeComponent so the resource strings it reads, such as the Quit
            // text, resolve in the OS locale.
            SetUiCulture();
            _options = opts;
            _lastUiName = opts.Entry;
            _startArg = startArg;

            WindowHelper.Initialize(this);
            InitializeComponent();

            // Polulate StartupInfo. Set before any use of VantageAPI.Intance.
            VantageAPI.Intance.StartUpInfo.AppStartTime = DateTimeOffset.Now.ToUnixTimeMilliseconds();

            // Published early so code that acts through WidgetApp.MainWnd, such as the deferred
            // hide in HandleWidgetVisibility, reaches this instance.
            WidgetApp.MainWnd = this;

            // Set form background to nearly transparent to avoid flickering of white. (Only Win7)
            this.BackColor = Color.FromArgb(255, 255, 255, 254);
            // Pairs with BackColor: pixels of exactly this colour are drawn see-through, so the
            // near-white background never shows.
            TransparencyKey = Color.FromArgb(255, 255, 255, 254);

            // The first call creates the interceptor; it is then given the same entry name that
            // InitializeNavigation uses to build the start URL.
            WebView2RequestInterceptor.GetInstance();
            WebView2RequestInterceptor.GetInstance().UiName = opts.Entry;

            // Config lookups from script are routed to the lazy VantageCustomConfig, and both
            // results are wrapped as WinRT IAsyncOperation values.
            OnlineConfig.HandleGetAllConfig = () => GetAllOnlineConfigAction().AsAsyncOperation();
            OnlineConfig.HandleGetConfig = (key) => GetConfigAction(key);

            VantageAPI.Intance.Hotkey.KeyDown += Hotkey_KeyDown;
            Closing += Form1_Closing;
            VisibleChanged += Form1_VisibleChanged;
            Activated += Form1_Activated;
            Deactivate += WidgetForm_Deactivate;
            // SystemEvents is static, so this subscription lasts as long as the process; the
            // handler ignores events while the form is hidden.
            Microsoft.Win32.SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;

            // Puts the process into efficiency mode at startup; the bool result is ignored, so a
            // failure only leaves normal scheduling in place.
            SetProcessEfficiencyMode(Process.GetCurrentProcess().Handle, true);

            // Host-contract callbacks carry a string payload; the theme and messaging handlers
            // catch and log their own exceptions, but the unlock handler does not.
            WidgetHostContracthandler.Instance.RegisterVantageThemeChanagedHandler(HanldeVantageThemeChanged);
            WidgetHostContracthandler.Instance.RegisterMessagingNotificationEventHandler(HanldeMessagingNotificationEvent);
            WidgetHostContracthandler.Instance.RegisterSessionUnlockHandler(HanldeSessionUnlockEvent);

            // Runs on every launch, independent of whether the widget later stays hidden.
            new LocalSettingsManager().EnableWidgetAtStartup();
        }

        /// <summary>
        /// Reloads only when IsUiResourceOk accepts the UI named by _lastUiName. The interceptor is
        /// reloaded before the WebView, so the page's fresh requests reach the reloaded
        /// interceptor. _webView must exist already, which holds after OnLoad.
        /// </summary>
        public void ReloadUI()
        {
            if (WidgetHostUiHelper.GetInstance().IsUiResourceOk(_lastUiName))
            {
                WebView2RequestInterceptor.GetInstance().Reload();
               
                _webView.Reload();
                System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WidgetForm));
                notifyIcon1.Icon = global::DraneVo.Properties.Resources.WidgetTrayIcon;
                _webUiUpdateReady = false;
            }
            else
            {
                LogUtil.Logger.Warn("UI resource is not ready.");
            }
        }

        public Boolean IsWebUpdateReady()
        {
            return _webUiUpdateReady;
        }

        /// <summary>
        /// Does nothing when already hidden, so the metric and status are written once per hide.
        /// The saved OnButHidden status is what the next launch reads to stay hidden.
        /// </summary>
        public void HideWidget()
        {
            if (!Visible)
            {
                return;
            }

            // The Hidden click metric is sent only in AMO mode.
            if (AmoAgent.GetInstance().IsAmo)
            {
                WidgetStatusMetricsHelper.SendClickActionMetrics(WidgetActionType.Hidden.ToString());
            }
            // Setting Visible raises VisibleChanged, which trims working sets on a pool thread.
            Visible = false;

            new LocalSettingsManager().SetStatus(WidgetStatus.OnButHidden);
        }

        /// <summary>
        /// The handle exists at this point, so the window-style, screen and position calls below
        /// can run.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Stays hidden until navigation completes; the WebView control is also created
            // invisible.
            this.Visible = false;
            // async void: it returns at its first await, so the rest of OnLoad runs before
            // WebView2 is ready, and its failures are handled inside InitWebview.
            InitWebview();
            this.Text = String.Empty; ;

            InitializeNotifyIcon();
            ConfigureWindowStyle();
            HandleWidgetVisibility();
            RecordScreenInfo();
            // WindowManage is assigned only once CoreWebView2 initialization completes, so the ?.
            // covers the case where it is still null here.
            VantageAPI.Intance.WindowManage?.DispatchEvent("visibleChanged", Visible);
        }

        protected override void WndProc(ref Message m)
        {
            // Check if this is the specific message sent by another instance
            if (m.Msg == Utilities.SingleInstanceManager.WM_SHOWFIRSTINSTANCE)
            {
                LogUtil.Logger.Info("-=-=-=-=receive the WM_SHOWFIRSTINSTANCE message");
                // Outside AMO mode this message is ignored and falls through to base.WndProc.
                if (AmoAgent.GetInstance().IsAmo)
                {
                    HandleAMOVisible();
                    VantageAPI.Intance.WindowManage?.DispatchEvent("amoHotKeyPressed", null);
                }
            }
            else
            {
                switch (m.Msg)
                {
                    // Minimize, maximize and restore system commands return before base.WndProc,
                    // so the borderless widget keeps its size and state.
                    case Win32.WM_SYSCOMMAND:
                        {
                            // 0xf020 : Minimize Command SC_MINIMIZE
                            // 0xf030 : Maximize Command SC_MAXIMIZE
                            // 0xf120 : Restore Command SC_RESTORE
                            if (m.WParam.ToInt32() == Win32.SC_MINIMIZE ||
                                m.WParam.ToInt32() == 0xF030 ||
                                m.WParam.ToInt32() == Win32.SC_RESTORE)
                            {
                                return;
                            }
                            break;
                        }
                    case Win32.WM_SETTINGCHANGE:
                    {
                        // For WM_SETTINGCHANGE, lParam points at the name of the changed setting;
                        // ImmersiveColorSet is the name sent when the light/dark colour setting
                        // changes.
                        if (m.LParam != IntPtr.Zero &&
                            "ImmersiveColorSet".Equals(Marshal.PtrToStringAuto(m.LParam), StringComparison.InvariantCultureIgnoreCase))
                        {
                            HandleSystemThemeChanged();
                        }                       

                        break;
                    }
                    // Sent once when the user finishes dragging or sizing; the window is snapped
                    // back into place and the new position is recorded.
                    case Win32.WM_EXITSIZEMOVE:
                    {
                        HandleEXITSIZEMOVE();
                        break;                      
                    }
                }
            }
            // Every message except the three swallowed system commands reaches default handling,
            // including WM_SHOWFIRSTINSTANCE.
            base.WndProc(ref m);
        }
        
        /// <summary>
        /// Falls back to "en" when the OS locale is null; an unknown culture name throws, which is
        /// logged and leaves the thread culture unchanged.
        /// </summary>
        private static void SetUiCulture()
        {
            try
            {
                var uiCulture = new System.Globalization.CultureInfo(Evritra.VantageService.Utilities.DeviceInformation.Device.Os.CurrentLocale ?? "en");
                System.Threading.Thread.CurrentThread.CurrentCulture = uiCulture;
                System.Threading.Thread.CurrentThread.CurrentUICulture = uiCulture;
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("Exception while SetUiCulture. ErrMsg: " + ex.Message);
            }
        }

        /// <summary>
        /// Only AMO mode attaches the context menu holding Quit, so in normal mode a right click
        /// acts like a left click and shows the widget.
        /// </summary>
        private void InitializeNotifyIcon()
        {
            ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WidgetForm));
            notifyIcon1.Icon = global::DraneVo.Properties.Resources.WidgetTrayIcon;
            _webUiUpdateReady = false;

            if (AmoAgent.GetInstance().IsAmo)
            {
                notifyIcon1.Text = DraneVo.Resources.Resources.AMO_title;
                notifyIcon1.ContextMenuStrip = contextMenuStrip;
                // The handler rescales the menu fonts on every opening, so a changed text-size
                // setting applies without a restart.
                contextMenuStrip.Opening += ContextMenuStrip_Opening;
            }
            else
            {
                notifyIcon1.Text = DraneVo.Resources.Resources.Normal_title;
            }
        }

        private void ContextMenuStrip_Opening(object sender, CancelEventArgs e)
        {
            // TextScaleFactor is the Windows text-size setting; each item's font is the form font
            // size times it, e.g. 9 pt × 1.5 = 13.5 pt.
            var uiSettings = new UISettings();
            var systemScale = uiSettings.TextScaleFactor;
            foreach (var item in contextMenuStrip.Items)
            {
                if (item is ToolStripMenuItem menuItem)
                {
                    menuItem.Font = new Font("Segoe UI", this.Font.Size * (float)systemScale);
                }
            }
            
        }

        /// <summary>
        /// Adding WS_EX_TOOLWINDOW and clearing WS_EX_APPWINDOW keeps the window out of the taskbar
        /// and Alt+Tab; it needs the handle, so it runs from OnLoad.
        /// </summary>
        private void ConfigureWindowStyle()
        {
            int exStyle = Win32.GetWindowLong(Handle, Win32.GWL_EXSTYLE);
            exStyle |= 0x00000080; // WS_EX_TOOLWINDOW
            Win32.SetWindowLong(Handle, Win32.GWL_EXSTYLE, exStyle & ~(Win32.WS_EX_APPWINDOW));
        }

        /// <summary>
        /// Restores the hidden state from the last run. _hideWhenStartup also makes the first later
        /// ShowWidgetForm rebuild the WebView.
        /// </summary>
        private void HandleWidgetVisibility()
        {
            // This is to hide the widget if the widget was hidden last time.
            // Do not do this if launched by customer AMO key event.
            if (new LocalSettingsManager().GetStatus() == WidgetStatus.OnButHidden && 
                !CommandLineHelper.IsLaunchedByAmoHotKey(_options))
            {
                _hideWhenStartup = true;
                // Posted with BeginInvoke so the hide runs from the message loop after loading and
                // the first show have finished.
                this.BeginInvoke(new MethodInvoker(delegate
                {
                    WidgetApp.MainWnd.Visible = false;
                }));
            }
        }

        /// <summary>
        /// RouteRoot is set to the base URL, without any query NavigateToUrl may add, and the
        /// permission handler compares request hosts against it.
        /// </summary>
        private void InitializeNavigation()
        {
            var url = ConfigAgent.BaseUrlPrefix + _lastUiName + ConfigAgent.BaseUrlSuffix;
            NavigateToUrl(url);
            ConfigAgent.RouteRoot = url;
        }

        /// <summary>
        /// Three outcomes in order: reload if a UI refresh is pending; otherwise skip if an update
        /// was triggered under 24 hours ago; otherwise trigger one. The time is stored only when
        /// TriggerUpdate returns true, so a failed attempt is retried at the next unlock.
        /// </summary>
        private void HanldeSessionUnlockEvent(string payload)
        {
            if (WebUIUpdateHelper.GetInstance().NeedRefresh())
            {
                VantageAPI.Intance.WindowManage?.ReloadUI();
                return;
            }

            // A missing or unparsable stored value counts as no earlier trigger. Example:
            // triggered at 10:00, unlocked at 20:00 the same day gives 10 hours, under 24, so it
            // skips.
            if (DateTime.TryParse(Addin.AddinSetting.CurrentUser.Read(AddinConstant.LastTriggerUpdateTimeKey), out DateTime lastTriggerUpdateTime)
                 && (DateTime.Now - lastTriggerUpdateTime).TotalHours < 24)
            {
                LogUtil.Logger.Info($"Skip trigger update since last update time is within 24 hours. LastUpdateTime: {lastTriggerUpdateTime}, CurrentTime: {DateTime.Now}.");
                return;
            }

            if (WebUIUpdateHelper.GetInstance().TriggerUpdate())
            {
                LogUtil.Logger.Info("Trigger update once successfully. record update time");
                Addin.AddinSetting.CurrentUser.Write(AddinConstant.LastTriggerUpdateTimeKey, DateTime.Now.ToString());
            }
        }

        /// <summary>
        /// AMO mode follows the same path as the AMO hotkey message in WndProc; otherwise the
        /// widget is shown as a tray click would, but without the tray metric.
        /// </summary>
        private void HanldeMessagingNotificationEvent(string payload)
        {
            try
            {
                LogUtil.Logger.Info($"Receive Messaging Notification Event, payload: {payload}");

                // Only AMO prod popup
                if (AmoAgent.GetInstance().IsAmo)
                {
                    HandleAMOVisible();
                    VantageAPI.Intance.WindowManage?.DispatchEvent("amoHotKeyPressed", null);
                }
                else
                {
                    ActivateWidget();
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error($"Hanlde Messaging Notification Event, payload: {payload}, error: {ex.Message}");
            }
        }

        /// <summary>
        /// An empty payload, or JSON that deserializes to null, is ignored; otherwise Mode is
        /// mapped to dark or light and pushed to the page.
        /// </summary>
        private void HanldeVantageThemeChanged(string payload)
        {
            try
            {
                LogUtil.Logger.Info($"Receive Vantage theme changed event, payload: {payload}");
                if (string.IsNullOrEmpty(payload))
                {
                    return;
                }

                var vantageThemeParam = Evritra.VantageService.Utilities.SerializeUtil.Serialization<VantageThemeChangedParam>.FromJson(payload);
                if (vantageThemeParam == null)
                {
                    return;
                }

                DarkModeManager.NotifyUI(CovertVantageThemeMode(vantageThemeParam.Mode));
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error($"Hanlde Vantage Theme Changed, payload: {payload}, error: {ex.Message}");
            }
        }

        /// <summary>
        /// "system" follows the OS setting and "dark" gives true; any other value, including null,
        /// gives light (false).
        /// </summary>
        private bool CovertVantageThemeMode(string mode)
        {
            if (mode == "system")
            {
                return ThemeHelper.IsSystemDarkMode();
            }

            return mode == "dark" ? true : false;
        }

        /// <summary>
        /// async void called from WndProc: the await hands control back to the message loop, and
        /// nothing awaits the method, so its exceptions are caught here. Only a stored preference
        /// of System lets an OS change reach the UI.
        /// </summary>
        private async void HandleSystemThemeChanged()
        {
            try
            {
                var vantageTheme = await ThemeHelper.GetVantageThemePreference();
                if (vantageTheme == ThemeMode.System)
                {
                    DarkModeManager.NotifyUI(ThemeHelper.IsSystemDarkMode());
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("Handle System Theme Changed, error: " + ex.Message);
            }
        }

        /// <summary>
        /// The page hears about activation only while the form is visible.
        /// </summary>
        private void Form1_Activated(object? sender, EventArgs e)
        {
            if (this.Visible)
            {
                VantageAPI.Intance.WindowManage?.DispatchEvent("WidgetActived", string.Empty);
            }
        }
        /// <summary>
        /// As with activation, deactivation is reported to the page only while the form is visible.
        /// </summary>
        private void WidgetForm_Deactivate(object sender, EventArgs e)
        {
            LogUtil.Logger.Info("Widget deactivate");
            if (this.Visible)
            {
                VantageAPI.Intance.WindowManage?.DispatchEvent("WidgetDeactived", string.Empty);
            }
        }

        /// <summary>
        /// Writes PROCESS_POWER_THROTTLING_STATE, three 32-bit fields, into unmanaged memory; the
        /// execution-speed bit in the state mask turns throttling on, zero turns it off. It then
        /// sets idle or normal priority class. It returns false at the first failed call, so
        /// throttling stays on if only the priority call fails.
        /// </summary>
        private bool SetProcessEfficiencyMode(IntPtr hProcess, bool enable)
        {
            IntPtr enabled = IntPtr.Zero;
            try
            {
                uint state = enable ? (uint)1 : (uint)0;

                // Allocate memory and write the struct
                enabled = Marshal.AllocHGlobal(12);
                Marshal.WriteInt32(enabled, 1);          // Version
                Marshal.WriteInt32(enabled + 4, 1);      // ControlMask (PROCESS_POWER_THROTTLING_EXECUTION_SPEED)
                Marshal.WriteInt32(enabled + 8, (int)state); // StateMask

                if (!Win32.SetProcessInformation(hProcess, Win32.PROCESS_INFORMATION_CLASS.ProcessPowerThrottling, enabled, 12u))
                {
                    return false;
                }

                int mode = enable ? 0x40 : 0x20; // IDLE_PRIORITY_CLASS : NORMAL_PRIORITY_CLASS

                if (!Win32.SetPriorityClass(hProcess, (uint)mode))
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("SetProcessEfficiencyMode error: " + ex.Message);
                return false;
            }
            finally
            {
                // finally frees the buffer on every path, including the early false returns.
                if (enabled != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(enabled);
                }
            }
            return true;
        }

        #region Controls Event Handlers

        /// <summary>
        /// Acts only on hide; trimming runs on a pool thread so enumerating and trimming the
        /// WebView2 processes doesn't block the UI thread.
        /// </summary>
        private void Form1_VisibleChanged(object? sender, System.EventArgs e)
        {
            if (sender is Form f)
            {
                if (!f.Visible)
                {
                    Task.Run(() =>
                    {
                        FreeWidgetMemory();
                    });
                }
            }
        }

        /// <summary>
        /// EmptyWorkingSet drops resident pages, which fault back in when touched. Each WebView2
        /// process object is disposed after its trim.
        /// </summary>
        private void FreeWidgetMemory()
        {
            using (var currentProcess = Process.GetCurrentProcess())
            {
                Win32.EmptyWorkingSet(currentProcess.Handle);
            }

            foreach (var item in ProcessUtil.GetWidgetWebView2Processes())
            {
                using (item)
                {
                    Win32.EmptyWorkingSet(item.Handle);
                }
            }
        }

        /// <summary>
        /// Snapshots the monitor, the client top-left in screen coordinates, the scale ratio and
        /// the monitor size; runs after load and after each drag ends. The display-change handler
        /// updates only the ratio and size, not the monitor or point.
        /// </summary>
        private void RecordScreenInfo()
        {
            _lastScreen = Screen.FromHandle(Handle);
            Point pt = new Point(0, 0);
            _lastPtLeftUp = this.PointToScreen(pt);
            _lastScreenScaleRatio = WindowHelper.GetScreenScaleRatio();
            _lastScreenResolution.Width = _lastScreen.Bounds.Width;
            _lastScreenResolution.Height = _lastScreen.Bounds.Height;
        }

        /// <summary>
        /// Ignored while hidden, so the stored screen state is then left as it was. The resolution
        /// event is checked first, then the window is re-placed.
        /// </summary>
        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            if (!Visible)
            {
                return;
            }

            var currentScreen = Screen.FromHandle(Handle);
            HandleScreenResolutionChange(currentScreen);

            // There are two situations here：First, the display scaling ratio of multiple monitors is different; Second, the monitor status has changed.
            if (currentScreen.DeviceName.Equals(_lastScreen?.DeviceName))
            {
                // When the display using the top-left point is not changed,
                // send the scale factor changed event, and re-caculate the window width and height.
                double finalScreenRatio = WindowHelper.GetScreenScaleRatio();
                // Regression issue when back to main monitor from second monitor
                if ((int)(finalScreenRatio * 100) != (int)(_lastScreenScaleRatio * 100))
                {
                    // Here need to dispatch the scale raio changed event,
                    // for there is no rehandle drag finish event when using different scale ratio in mutli monitors. 
                    VantageAPI.Intance.WindowManage?.DispatchEvent("screenScaleFactorChanged", finalScreenRatio);
                    // Stored only when the whole-percent values differ: 1.25 and 1.254 both give
                    // 125 and raise nothing, while 1.25 to 1.5 gives 125 vs 150 and dispatches.
                    _lastScreenScaleRatio = finalScreenRatio;
                }
                // Same monitor: placement is left to AutoAdjustWindowPos(false).
                WindowHelper.AutoAdjustWindowPos(false);
            }
            else
            {
                // Get the multiple screen scale raio
                double finalScreenRatio = WindowHelper.GetScreenScaleRatio();
                // Different monitor: the ratio is dispatched even when unchanged.
                VantageAPI.Intance.WindowManage?.DispatchEvent("screenScaleFactorChanged", finalScreenRatio);
                _lastScreenScaleRatio = finalScreenRatio;

                // Finds the previous monitor by name among the current ones; if it is gone, the
                // final else only re-adjusts.
                var screen = Screen.AllScreens.FirstOrDefault(screen => screen.DeviceName.Equals(_lastScreen?.DeviceName));
                if (screen != null && _lastScreen != null)
                {
                    // Resized monitor: the old offset inside the old monitor is scaled to the new
                    // bounds, multiplying before integer division. Example: X offset 960 on a
                    // monitor that was 1920 wide and is now 2560 gives 960 * 2560 / 1920 = 1280.
                    if (screen.Bounds.Width != _lastScreen.Bounds.Width ||
                        screen.Bounds.Height != _lastScreen.Bounds.Height
                        ) // If the resolution of the monitor changes
                    {
                        // Calculate the relative left postion based on the remembered monitor record.
                        int remainLeftPos = (_lastPtLeftUp.X - _lastScreen.Bounds.X) * screen.Bounds.Width / _lastScreen.Bounds.Width;
                        int remainTopPos = (_lastPtLeftUp.Y - _lastScreen.Bounds.Y) * screen.Bounds.Height / _lastScreen.Bounds.Height;
                        Point pt = new Point(0, 0);
                        // Adds back the monitor origin, because the offsets were measured from it.
                        pt.X = remainLeftPos + screen.Bounds.X;
                        pt.Y = remainTopPos + screen.Bounds.Y;
                        this.Left = pt.X;
                        this.Top = pt.Y;

                        // Pulls the window back so its right edge fits the monitor width, or to 0
                        // when the window is wider. Example: width 1920, window 400, Left 1700
                        // gives 2100 >= 1920, so Left becomes 1520.
                        if (this.Left + WindowHelper.WindowWidth >= screen.Bounds.Width)
                        {
                            this.Left = screen.Bounds.Width - WindowHelper.WindowWidth <= 0 ?
                                0 : screen.Bounds.Width - WindowHelper.WindowWidth;
                        }
                        // Same rule for the bottom edge, using monitor and window heights.
                        if (this.Top + WindowHelper.WindowHeight >= screen.Bounds.Height)
                        {
                            this.Top = screen.Bounds.Height - WindowHelper.WindowHeight <= 0 ?
                                0 : screen.Bounds.Height - WindowHelper.WindowHeight;
                        }

                        // Receives pt, the scaled target before the edge clamps.
                        WindowHelper.AutoAdjustWindowPos(pt);
                    }
                    else //If not change, adjust window postion by the top-left postion based on current monitor.
                    {
                        // Same resolution: the offset from the monitor origin is reused as is.
                        Point pt = new Point(0, 0);
                        int remainLeftPos = (_lastPtLeftUp.X - _lastScreen.Bounds.X);
                        this.Left = remainLeftPos + screen.Bounds.X;
                        int remainTopPos = (_lastPtLeftUp.Y - _lastScreen.Bounds.Y);
                        this.Top = remainTopPos + screen.Bounds.Y;
                        WindowHelper.AutoAdjustWindowPos(pt);
                    }
                }
                else
                {
                    WindowHelper.AutoAdjustWindowPos(false);
                }
            }

        }

        /// <summary>
        /// Compares Bounds but reports WorkingArea, the monitor area minus taskbars, as JSON
        /// width/height; it runs on every visible display change.
        /// </summary>
        private void HandleScreenResolutionChange(Screen currentScreen)
        {
            if(currentScreen.Bounds.Width != _lastScreenResolution.Width ||
                currentScreen.Bounds.Height != _lastScreenResolution.Height ) // If the resolution of the monitor changes
            {
                VantageAPI.Intance.WindowManage?.DispatchEvent("screenResolutionChanged", Evritra.VantageService.Utilities.SerializeUtil.SerializeUtil.ToJson(new { width = currentScreen.WorkingArea.Width, height = currentScreen.WorkingArea.Height }));
                _lastScreenResolution.Width = currentScreen.Bounds.Width;
                _lastScreenResolution.Height = currentScreen.Bounds.Height;
            }
        }

        private void Form1_Closing(object sender, CancelEventArgs e)
        {
            WebView2RequestInterceptor.GetInstance().ResetContent();
        }

        /// <summary>
        /// Can run more than once, since ShowWidgetForm calls it after a hidden start; an existing
        /// control is unhooked, removed and disposed before a new one is built.
        /// </summary>
        private async void InitWebview()
        {
            try
            {
                if (_webView != null)
                {
                    _webView.CoreWebView2InitializationCompleted -= WebView_CoreWebView2InitializationCompleted;
                    this.Controls.Remove(_webView);
                    _webView.Dispose();
                    _webView = null;
                }

                _webView = new DraneVo.UserControls.WidgetWebView2();
                _webView.AllowExternalDrop = true;
                // Left null because EnsureWebView2Async passes an explicit environment.
                _webView.CreationProperties = null;
                _webView.DefaultBackgroundColor = Color.Transparent; // Ensure webview background transparent to avoid flickering of white.
                _webView.Dock = System.Windows.Forms.DockStyle.Fill;
                _webView.Location = new System.Drawing.Point(0, 0);
                _webView.Margin = new System.Windows.Forms.Padding(1);
                _webView.Name = "webView";
                _webView.TabIndex = 0;
                // Kept hidden until initialization has wired the bridge and started navigation.
                _webView.Visible = false;
                _webView.ZoomFactor = 1D;
                this.Controls.Add(_webView);

                // Other code reaches the current control through WidgetApp.WebView2, which is
                // replaced each time this runs.
                WidgetApp.WebView2 = _webView;

                // Subscribed before EnsureWebView2Async so the completion event cannot be missed.
                _webView.CoreWebView2InitializationCompleted += WebView_CoreWebView2InitializationCompleted;

                // Exceptions from environment creation land in the catch below; failures reported
                // by the event go to its handler instead.
                await EnsureWebView2Async();
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("Exception while InitWebView. ErrMsg: " + ex.Message);
                HandleWv2CommonError(ex.Message);
            }
        }

        /// <summary>
        /// Uses a fixed user-data folder under LocalApplicationData. The browser arguments allow
        /// autoplay without a gesture, keep GPU work in process, enable touch events, turn off two
        /// features and set a user agent built from the shell version.
        /// </summary>
        private async Task EnsureWebView2Async()
        {
            string userDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"Evritra\Vantage\AddinData\BatteryWidgetAddin\");
            var webview2Environment = await CoreWebView2Environment.CreateAsync(null, userDataFolder,
                new CoreWebView2EnvironmentOptions($"--autoplay-policy=no-user-gesture-required --in-process-gpu --touch-events --disable-features=msWebOOUI,msPdfOOUI --user-agent=GarneVel/{VantageAPI.Intance.Shell.ShellVersion}"));

            await _webView.EnsureCoreWebView2Async(webview2Environment);

            var coreWebView2 = _webView.CoreWebView2;
            if (coreWebView2 is not null)
            {
                var settings = coreWebView2.Settings;
                if (settings is not null)
                {
                    settings.IsGeneralAutofillEnabled = false;
                    settings.IsZoomControlEnabled = false;
                    settings.AreDefaultScriptDialogsEnabled = false;
                    // Page-to-host calls go through the host objects registered at initialization,
                    // not web messages.
                    settings.IsWebMessageEnabled = false; // default is true
                    settings.IsStatusBarEnabled = false;
                    settings.IsSwipeNavigationEnabled = false;
                    settings.IsPinchZoomEnabled = false;
                }
                else
                {
                    LogUtil.Logger.Error("CoreWebView2.Settings is null");
                }

                coreWebView2.PermissionRequested += WebView_PermissionRequested;
            }
        }

        /// <summary>
        /// Deny is set first, so any early return or exception leaves the request denied. Any
        /// permission is allowed from RouteRoot's host, compared case-insensitively, and
        /// geolocation alone from hosts ending in one fixed suffix; an empty RouteRoot allows
        /// nothing.
        /// </summary>
        private void WebView_PermissionRequested(object? sender, CoreWebView2PermissionRequestedEventArgs e)
        {
            try
            {
                e.State = CoreWebView2PermissionState.Deny;
                // new Uri throws on a malformed request URI; the catch logs it and the denial
                // stands.
                var sourceUrl = new Uri(e.Uri);
                var root = ConfigAgent.RouteRoot;

                if(string.IsNullOrEmpty(root))
                {
                    return;
                }

                var routeRootUrl = new Uri(root);                
                if(sourceUrl.Host.Equals(routeRootUrl.Host, StringComparison.InvariantCultureIgnoreCase))
                {
                    e.State = CoreWebView2PermissionState.Allow;
                }
                else if(sourceUrl.Host.EndsWith("support-portal.example", StringComparison.InvariantCultureIgnoreCase) 
                    && e.PermissionKind == CoreWebView2PermissionKind.Geolocation)
                {
                    e.State = CoreWebView2PermissionState.Allow;
                }                
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Warn(ex.Message);
            }
        }

        /// <summary>
        /// Startup timing, kept next to AppStartTime and NavigationStartingTime in StartUpInfo.
        /// </summary>
        private void CoreWebView2_DOMContentLoaded(object? sender, CoreWebView2DOMContentLoadedEventArgs e)
        {
            VantageAPI.Intance.StartUpInfo.DomloadedTime = DateTimeOffset.Now.ToUnixTimeMilliseconds();
        }

        /// <summary>
        /// Cancelling does not return early: the flags and timestamp below are set on every
        /// navigation attempt, even when IsTrustedDomain returns false.
        /// </summary>
        private void CoreWebView2_NavigationStarting(object? sender, CoreWebView2NavigationStartingEventArgs e)
        {
            // Cancel the navigation if the uri is not trusted.
            if (!ConfigAgent.IsTrustedDomain(e.Uri))
            {
                e.Cancel = true;
                LogUtil.Logger.Error("Cancel navigation since url(" + e.Uri + ") is not trusted.");
            }

            // Both flags are set to true at every navigation start and are not cleared here.
            WebView2RequestInterceptor.GetInstance().IsInOfflineMode = true;
            WebView2RequestInterceptor.GetInstance().UntrustedNetwork = true;
            LogUtil.Logger.Info($"Navigate. IsInOfflineMode: {WebView2RequestInterceptor.GetInstance().IsInOfflineMode}, UntrustedNetwork:{WebView2RequestInterceptor.GetInstance().UntrustedNetwork}");

            // reset the time
            VantageAPI.Intance.StartUpInfo.NavigationStartingTime = DateTimeOffset.Now.ToUnixTimeMilliseconds();
        }

        /// <summary>
        /// If initialization failed or produced no CoreWebView2, the message, or "CoreWebView2 is
        /// null", goes to HandleWv2CommonError. Otherwise events, the request filter, host objects
        /// and main.js are all registered before InitializeNavigation, so the first page's requests
        /// are intercepted and its scripts find vantageAPI.
        /// </summary>
        private void WebView_CoreWebView2InitializationCompleted(object? sender, CoreWebView2InitializationCompletedEventArgs e)
        {
            LogUtil.Logger.Info($"WebView_CoreWebView2InitializationCompleted, IsSuccess: {e.IsSuccess}");

            var coreWebView2 = _webView.CoreWebView2;
            if (!e.IsSuccess || coreWebView2 is null)
            {
                var exceptionMsg = e.IsSuccess ? "CoreWebView2 is null" : e.InitializationException?.Message;
                LogUtil.Logger.Error("WebView_CoreWebView2InitializationCompleted failed. InitializationException: " + exceptionMsg);
                HandleWv2CommonError(exceptionMsg);

                return;
            }

            try
            {
                // Events
                coreWebView2.NavigationStarting += CoreWebView2_NavigationStarting;
                coreWebView2.DOMContentLoaded += CoreWebView2_DOMContentLoaded;
                // The "*" filter across all contexts sends every request to WebResourceRequested;
                // without a filter the event never fires.
                coreWebView2.AddWebResourceRequestedFilter("*", CoreWebView2WebResourceContext.All);
                coreWebView2.WebResourceRequested += CoreWebView2_WebResourceRequested;
                coreWebView2.ContextMenuRequested += CoreWebView2_ContextMenuRequested;
                coreWebView2.NavigationCompleted += CoreWebView2_NavigationCompleted;

                // vantageApi object is the communication object between js_code and c#_code
                VantageAPI.Intance.WindowManage = new WindowManageWrapper(Handle, new VantageUiDispatcher(WidgetApp.MainWnd));
                coreWebView2.AddHostObjectToScript("vantageAPI", VantageAPI.Intance);
                // Each host object gets its own VantageUiDispatcher; both dispatchers target this
                // form, since WidgetApp.MainWnd is this instance.
                coreWebView2.AddHostObjectToScript("vantageRpcClient", new VantageRpcClientWrapper(new VantageUiDispatcher(this)));

                // Disable accelerator keys
                var settings = coreWebView2.Settings;
                if (settings is not null)
                {
                    settings.AreBrowserAcceleratorKeysEnabled = false;
                    settings.IsStatusBarEnabled = false;
                }
                else
                {
                    LogUtil.Logger.Error("CoreWebView2.Settings is null");
                }

                coreWebView2.ProcessFailed += CoreWebView2_ProcessFailed;

                // Must come before navigation: scripts added for document creation apply only to
                // documents created afterwards.
                LoadScript();

                // Captures this coreWebView2; when InitWebview rebuilds the control, the next
                // initialization replaces the delegate.
                VantageAPI.Intance.Shell.RefreshRequest = () => { coreWebView2.Reload(); };
                VantageAPI.Intance.StartUpInfo.NavigationStartingTime = DateTimeOffset.Now.ToUnixTimeMilliseconds();

                InitializeNavigation();

                // The control becomes visible now, while the form itself waits for
                // NavigationCompleted.
                _webView.Visible = true;

                // Hack: Make web content screenreader supportability.
                // But has side effect. Press tab key. It will go to the browser control. We need press tab key again move to web content.
                coreWebView2.ExecuteScriptAsync(@"
                    document.body.setAttribute('aria-live', 'polite');
                    document.body.textContent = document.body.textContent; 
                ");
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("WebView_CoreWebView2InitializationCompleted failed.  ErrMsg: " + ex.Message);
                HandleWv2CommonError(ex.Message);
            }
        }

        /// <summary>
        /// Stays hidden when the saved status is OnButHidden and the AMO hotkey did not start the
        /// process; otherwise it shows, focuses and activates the window and saves On.
        /// </summary>
        private void CoreWebView2_NavigationCompleted(object? sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            var localSettings= new LocalSettingsManager();
            var shouldNotShow = localSettings.GetStatus() == WidgetStatus.OnButHidden;
            var isNotAmoHotKeyStart = !CommandLineHelper.IsLaunchedByAmoHotKey(_options);
   
            if (shouldNotShow && isNotAmoHotKeyStart)
            {
                return;
            }

            // BeginInvoke posts the show to the message loop, so Visible, Focus and Activate run
            // together after this handler returns.
            this.BeginInvoke(new MethodInvoker(delegate
            {
                WidgetApp.MainWnd.Visible = true;
                _webView!.Focus();
                WidgetApp.MainWnd.Activate();
            }));

            // Saved right away, before the posted show has run.
            localSettings.SetStatus(WidgetStatus.On);
        }

        /// <summary>
        /// While the error dialog is open, later failures return at once. Otherwise it sends a
        /// failure metric and then either auto-restarts or shows the dialog; after the guard, every
        /// path ends with the process killed.
        /// </summary>
        private void HandleWv2CommonError(string? errorMessage)
        {
            if (WebView2ErrorDialog.IsRunning())
            {
                return;
            }

            WidgetStatusMetricsHelper.SendWebView2FailedMetrics(errorMessage);

            if (AutoRestartManager.CanAutoRestart())
            {
                LogUtil.Logger.Info("Auto restart widget process.");
                DoRestart("Auto Restart.");
                return;
            }

            // ShowDialog blocks until the user answers; any answer but Retry falls through to Kill
            // without a restart.
            using (var errorDlg = new WebView2ErrorDialog())
            {
                DialogResult result = errorDlg.ShowDialog(this);
                if (result == DialogResult.Retry)
                {
                    DoRestart(errorMessage);
                }
            }

            Process.GetCurrentProcess().Kill();
        }

        /// <summary>
        /// Unhooks ProcessFailed first so failing WebView2 processes can't re-enter the error path,
        /// then starts a new instance with the same start argument and ends this one.
        /// </summary>
        private void DoRestart(string errorMessage)
        {
            RemoveProcessFailedEventHandler();
            ProcessUtil.RestartWidget(_startArg, errorMessage);
            Process.GetCurrentProcess().Kill();
        }

        /// <summary>
        /// Exceptions are logged and swallowed so the restart still goes ahead.
        /// </summary>
        private void RemoveProcessFailedEventHandler() 
        {
            try
            {
                if (_webView.CoreWebView2 != null) 
                {
                    _webView.CoreWebView2.ProcessFailed -= CoreWebView2_ProcessFailed;
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("Exception while RemoveProcessFailedEventHandler. ErrMsg: " + ex.Message);
            }
        }

        /// <summary>
        /// Errors are logged and swallowed so the error path that follows still runs.
        /// </summary>
        private void StopNavigation()
        {
            try
            {
                // Stop navigation
                _webView.Stop();
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("Exception while StopNavigation. ErrMsg: " + ex.Message);
            }
        }

        /// <summary>
        /// Exits of the listed auxiliary process kinds are ignored. Any other kind stops navigation
        /// and passes its kind, exit code and reason to the error path, which ends the process.
        /// </summary>
        private void CoreWebView2_ProcessFailed(object? sender, CoreWebView2ProcessFailedEventArgs e)
        {
            if (e.ProcessFailedKind == CoreWebView2ProcessFailedKind.GpuProcessExited ||
                e.ProcessFailedKind == CoreWebView2ProcessFailedKind.PpapiBrokerProcessExited ||
                e.ProcessFailedKind == CoreWebView2ProcessFailedKind.PpapiPluginProcessExited ||
                e.ProcessFailedKind == CoreWebView2ProcessFailedKind.SandboxHelperProcessExited ||
                e.ProcessFailedKind == CoreWebView2ProcessFailedKind.UtilityProcessExited
                )
            {
                return;
            }

            StopNavigation();
            HandleWv2CommonError($"ProcessFailedKind: {e.ProcessFailedKind}, ExitCode: {e.ExitCode}, Reason: {e.Reason}");
        }

        /// <summary>
        /// A blank or invalid URL is logged and skipped, leaving the WebView empty. A set
        /// MsgNotificationArgs is merged into the query, and setting Source starts navigation.
        /// </summary>
        private void NavigateToUrl(string url)
        {
            if (string.IsNullOrWhiteSpace(url) || !Utility.IsValidUrl(url))
            {
                LogUtil.Logger.Error("Skip NavigateToUrl since url(" + url + ") is not valid.");
                return;
            }

            if (!string.IsNullOrEmpty(_options.MsgNotificationArgs)) 
            {
                Dictionary<string, string> parameters = new Dictionary<string, string>() { { "msgNotificationArgs", _options.MsgNotificationArgs } };
                url = AddParametersToUrl(url, parameters);
            }

            _webView.Source = new Uri(url);
        }

        /// <summary>
        /// ParseQueryString decodes the current query, assigning a key overwrites a parameter of
        /// the same name, and ToString encodes it again. Example: a query ?a=1 with value x y
        /// becomes ?a=1&amp;msgNotificationArgs=x+y.
        /// </summary>
        private string AddParametersToUrl(string url, IDictionary<string, string> parameters)
        {
            UriBuilder uriBuilder = new UriBuilder(url);
            var query = HttpUtility.ParseQueryString(uriBuilder.Query);

            foreach (var parameter in parameters) 
            {
                query[parameter.Key] = parameter.Value;
            }

            uriBuilder.Query = query.ToString();
            return uriBuilder.ToString();
        }

        /// <summary>
        /// Optional: a missing or empty main.js under the app's assets\script folder is skipped
        /// without logging. The returned task isn't awaited, so registration finishes
        /// asynchronously.
        /// </summary>
        private void LoadScript()
        {
            var path = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "assets", "script", "main.js");
            if (!File.Exists(path))
            {
                return;
            }

            var scriptContent = File.ReadAllText(path);
            if (string.IsNullOrEmpty(scriptContent))
            {
                return;
            }

            _webView.CoreWebView2?.AddScriptToExecuteOnDocumentCreatedAsync(scriptContent);
        }

        /// <summary>
        /// The event is subscribed only on a CoreWebView2, so the cast of sender holds.
        /// </summary>
        private void CoreWebView2_WebResourceRequested(object? sender, CoreWebView2WebResourceRequestedEventArgs args)
        {
            WebView2RequestInterceptor.GetInstance().OnWebResourceRequested((CoreWebView2)sender, args);
        }

        /// <summary>
        /// A right click on selected non-blank text keeps only the Copy item, matched by name
        /// case-insensitively, and the menu is emptied if there is none. Anywhere else, Handled =
        /// true suppresses the default menu.
        /// </summary>
        private void CoreWebView2_ContextMenuRequested(object? sender, CoreWebView2ContextMenuRequestedEventArgs args)
        {
            if (args.ContextMenuTarget is not null && args.ContextMenuTarget.Kind == CoreWebView2ContextMenuTargetKind.SelectedText
                && !string.IsNullOrWhiteSpace(args.ContextMenuTarget.SelectionText))
            {
                var copyMenu = args.MenuItems?.FirstOrDefault(x => x.Name.Equals("copy", StringComparison.InvariantCultureIgnoreCase));
                
                args.MenuItems?.Clear();
                if (copyMenu is not null)
                {
                    args.MenuItems?.Add(copyMenu);
                }
            }  
            else
            {
                args.Handled = true;
            }
        }

        /// <summary>
        /// Each call returns the pending lookup wrapped as a WinRT IAsyncOperation.
        /// </summary>
        private Windows.Foundation.IAsyncOperation<string?> GetConfigAction(string key) => _customConfig.Value.GetValueAsync(key).AsAsyncOperation();

        /// <summary>
        /// Folds the pairs into an ExpandoObject, so the result acts as one object with a property
        /// per key; a duplicate key makes Add throw.
        /// </summary>
        private async Task<object?> GetAllOnlineConfigAction() =>
            (await _customConfig.Value.GetAllConfigsAsync())
                .Aggregate(new ExpandoObject() as IDictionary<string, object>,
                    (a, p) => { a.Add(p.Key, p.Value); return a; });

        /// <summary>
        /// Ctrl+Shift+F12 opens DevTools and Ctrl+Shift+F5 reloads; any other key or combination
        /// does nothing, and ?. skips both until CoreWebView2 exists.
        /// </summary>
        private void Hotkey_KeyDown(object? sender, HotkeyWrapper.VantageKeyEventArgs e)
        {
            switch (e.Key)
            {
                case "F12":
                    if (e.CtrlKey && e.ShiftKey)
                    {
                        _webView.CoreWebView2?.OpenDevToolsWindow();
                    }
                    break;
                case "F5":
                    if (e.CtrlKey && e.ShiftKey)
                    {
                        _webView.CoreWebView2?.Reload();
                    }
                    break;
            }
        }

        /// <summary>
        /// When hidden, it shows the widget, re-adjusts the position, tells the page it was
        /// activated, sends the Appeared metric and saves On. The foreground call runs either way,
        /// so a repeat press on a visible widget just raises it.
        /// </summary>
        private void HandleAMOVisible()
        {
            if (!this.Visible)
            {
                ShowWidgetForm();
                WindowHelper.AutoAdjustWindowPos(false);                
                VantageAPI.Intance.WindowManage?.DispatchEvent("WidgetActived", string.Empty);
                WidgetStatusMetricsHelper.SendAmoActionMetrics(WidgetActionType.Appeared);
                new LocalSettingsManager().SetStatus(WidgetStatus.On);
                VantageAPI.Intance.WindowManage?.DispatchEvent("visibleChanged", Visible);
                LogUtil.Logger.Info("-=-=-=-=receive the WM_SHOWFIRSTINSTANCE message, and Appear");
            }
            ForceGotoForeground();
        }

        /// <summary>
        /// Adjusts first and records second, so the stored position is the adjusted one.
        /// </summary>
        private void HandleEXITSIZEMOVE()
        {
            WindowHelper.AutoAdjustWindowPos(false);
            RecordScreenInfo();
            DragEventSendHelper.SendDragEndMetrics(WindowHelper.IsInPrimaryScreen());
        }

        /// <summary>
        /// In AMO mode a right click is left to the context menu; all other clicks show or raise
        /// the widget.
        /// </summary>
        private void NotifyIcon1_MouseClick(object sender, MouseEventArgs e)
        {
            if (AmoAgent.GetInstance().IsAmo && e.Button == MouseButtons.Right)
            {
                return;
            }

            if (!Visible)
            {
                WidgetStatusMetricsHelper.SendClickActionMetrics(_webUiUpdateReady ? "Appear-from-system-tray-with-update-ready" : "Appear-from-system-tray");
            }
            
            ActivateWidget();
        }

        /// <summary>
        /// Unlike HandleAMOVisible, it neither re-adjusts the position nor sends WidgetActived.
        /// </summary>
        public void ActivateWidget()
        {
            if (!Visible)
            {
                ShowWidgetForm();
                new LocalSettingsManager().SetStatus(WidgetStatus.On);
                VantageAPI.Intance.WindowManage?.DispatchEvent("visibleChanged", Visible);
            }
            ForceGotoForeground();
        }

        /// <summary>
        /// When not already topmost, it briefly sets TopMost around Activate to lift the window
        /// above others, then restores it; a hidden form is left alone.
        /// </summary>
        private void ForceGotoForeground()
        {
            if (Visible)
            {
                if (!TopMost)
                {
                    TopMost = true;  // 暂时设置为最顶层
                    Activate();      // 激活窗口
                    TopMost = false; // 恢复非最顶层状态
                }
                else
                {
                    Activate();
                }
              
            }
        }

        /// <summary>
        /// After a hidden startup it shrinks the form to 1×1 and rebuilds the WebView, so the form
        /// shown here holds a fresh, still-loading control. The caller saves On, which lets the
        /// later NavigationCompleted show it. Otherwise it just repaints.
        /// </summary>
        private void ShowWidgetForm()
        {
            if (_hideWhenStartup)
            {
                Width = 1;
                Height = 1;
                AmoAgent.GetInstance().IsLaunchedByAmoHotKey = _options.AMO;
                InitWebview();
                _hideWhenStartup = false;
            }
            else
            {
                Refresh();
            }

            Visible = true;
            Activate();
        }

        /// <summary>
        /// Saves Off first so the next launch doesn't restore a hidden state, then stops the page,
        /// disposes the form and ends the message loop.
        /// </summary>
        private void Quit(object sender, EventArgs e)
        {

            new LocalSettingsManager().SetStatus(WidgetStatus.Off);

            _webView.Stop();
            Dispose();

            System.Windows.Forms.Application.Exit();
        }

        /// <summary>
        /// Throttled by _lastHoverTime: a hover at t = 0 s sends, hovers through t = 60 s don't,
        /// and the first one after that sends and restarts the window.
        /// </summary>
        private void notifyIcon1_MouseMove(object sender, MouseEventArgs e)
        {
            var now = DateTime.Now;
            if ((now - _lastHoverTime).TotalSeconds > 60)
            {
                WidgetStatusMetricsHelper.SendHoverMetrics();
                LogUtil.Logger.Info("Send Hover Metrics");

                _lastHoverTime = now;
            }

        }

        /// <summary>
        /// The designer container owns the tray icon and menu; the WebView is a child control and
        /// is released by base.Dispose.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the tray icon and its Quit menu, which InitializeNotifyIcon attaches only in AMO
        /// mode and where the icon image is also set. AutoScaleDimensions of 192 means the sizes
        /// here are given at 200% DPI.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            notifyIcon1 = new System.Windows.Forms.NotifyIcon(components);
            contextMenuStrip = new System.Windows.Forms.ContextMenuStrip(components);
            toolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.SuspendLayout();
            // 
            // notifyIcon1
            // 
            notifyIcon1.Text = "notifyIcon1";
            notifyIcon1.Visible = true;
            notifyIcon1.MouseClick += new System.Windows.Forms.MouseEventHandler(this.NotifyIcon1_MouseClick);
            notifyIcon1.MouseMove += new System.Windows.Forms.MouseEventHandler(this.notifyIcon1_MouseMove);
            // 
            // toolStripMenuItem1
            // 
            toolStripMenuItem1.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            toolStripMenuItem1.AutoSize = true;
            toolStripMenuItem1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            toolStripMenuItem1.Name = "toolStripMenuItem1";
            toolStripMenuItem1.Text = DraneVo.Resources.Resources.Quit;
            toolStripMenuItem1.Click += new EventHandler(Quit);
            // 
            // contextMenuStrip
            // 
            contextMenuStrip.ShowImageMargin = false;
            contextMenuStrip.RenderMode = System.Windows.Forms.ToolStripRenderMode.Professional;
            contextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            toolStripMenuItem1});
            contextMenuStrip.Name = "contextMenuStrip";
            contextMenuStrip.AutoSize = true;
            // 
            // WidgetForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(192F, 192F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            ClientSize = new System.Drawing.Size(866, 840);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            Name = "WidgetForm";
            ShowIcon = false;
            ShowInTaskbar = false;
            Text = "EvritraWidget";
            ResumeLayout(false);
        }

        /// <summary>
        /// Owns notifyIcon1 and contextMenuStrip so they are disposed together with the form.
        /// </summary>
        System.ComponentModel.IContainer components;
        NotifyIcon notifyIcon1;
        ToolStripMenuItem toolStripMenuItem1;
        ContextMenuStrip contextMenuStrip;
    }

    #endregion
}
