/*
 * Lets script control and query the widget host window: dragging, sizing, top-most state,
 * visibility, reload, hide, quitting and saved small-size positions. It also answers environment
 * checks such as text scale, dark mode, narrator and launch parameters. Most members delegate to
 * WindowHelper, WidgetApp.MainWnd or singleton agents. On a system text scale change it tells
 * script, polls once a second until the window of class coverWinClassName is gone, then refreshes
 * the host window by minimizing and restoring it.
 */
using Evritra.VantageService.Utilities.LogUtil;
using DraneVo.Features.Metrics;
using DraneVo.Features.Metrics.Helper;
using DraneVo.Utilities;
using System;
using System.Diagnostics;
using System.Timers;
using Windows.Foundation;
using Windows.UI.ViewManagement;
using WidgetShared.Utilities;
using System.Runtime.InteropServices.ComTypes;
using static System.Collections.Specialized.BitVector32;

namespace DraneVo.InjectionObject.Components
{
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.ComVisible(true)]
    public class WindowManageWrapper : EventListener
    {
        /// <summary>
        /// Native handle of the window that receives the drag message.
        /// </summary>
        private readonly IntPtr target;
        private UISettings uiSettings = new UISettings();
        /// <summary>
        /// Window class name whose presence during polling means the text size change is still in
        /// progress.
        /// </summary>
        private String coverWinClassName = "CoverWindowClass";
        /// <summary>
        /// At most one polling timer is kept; it is replaced on every text scale change.
        /// </summary>
        private System.Timers.Timer _timer;
        public WindowManageWrapper(IntPtr target, IVantageUiDispatcher dispatcher) : base(dispatcher)
        {
            this.target = target;
            uiSettings.TextScaleFactorChanged += UiSettings_TextScaleFactorChanged;
        }

        public void MouseDownDrag()
        {
            // Capture is released before the message is posted to target. Drag-start metrics then
            // record whether the window is on the primary screen, and the saved small-size
            // position is removed.
            NativeMethod.ReleaseCapture();
            NativeMethod.PostMessage(target, 0xA1, 2, 0);
            DragEventSendHelper.SendDragStartMetrics(WindowHelper.IsInPrimaryScreen());
            WindowHelper.DeleteSmallSizeWindowPosition();
        }
        public double GetTextScaleFactor()
        {
            return uiSettings.TextScaleFactor;
        }
        public double GetScreenScaleFactor()
        {
            return WindowHelper.GetScreenScaleRatio();
        }

        public void Resize(int width, int height)
        {
            WindowHelper.SetWindowSize(width, height);
        }

        /// <summary>
        /// Unlike Resize, this goes through WindowHelper's variant without automatic adjustment.
        /// </summary>
        public void InitSize(int width, int height)
        {
            WindowHelper.SetWindowSizeWithoutAutoAdjust(width, height);
        }

        public int GetCurrentScreenHeight()
        {
            return WindowHelper.GetCurrentScreenHeight();
        }

        public void AdjustWindowRatio()
        {
            WindowHelper.CorrectAspectRatio();
        }

        public bool IsTopMost()
        {
            return WidgetApp.MainWnd.TopMost;
        }

        public void SetTopMost(bool value)
        {
            WidgetApp.MainWnd.TopMost = value;
        }

        public bool IsWebUpdateReady()
        {
            return WindowHelper.IsWebUpdateReady();
        }

        public bool IsNarratorRunning()
        {
            try
            {
                // Matches the process name only, without the .exe suffix; an error while listing
                // processes is logged and gives false.
                var procs = Process.GetProcessesByName("narrator");
                return procs.Length > 0;
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("IsNarratorRunning error: " + ex.Message);
            }

            return false;
        }

        public bool IsVisible()
        {
            return WidgetApp.MainWnd.Visible;
        }

        public void Quit()
        {
            // Kill ends the process at once, so no normal shutdown code runs.
            var process = Process.GetCurrentProcess();

            process.Kill();
        }

        public string GetSegment()
        {
            return SegmentAgent.GetInstance().Segment;
        }

        public bool IsDarkMode()
        {
            return DarkModeManager.IsDarkMode;
        }

        public void ReloadUI()
        {
            uiDispatcher.RunAsync(() =>
            {
                LogUtil.Logger.Info($"Reload Widget.");
                WindowHelper.Reload();
            });
        }
        public void Hide()
        {
            WindowHelper.HideWidget();
        }

        public bool IsStartWithAmoParam()
        {
            return AmoAgent.GetInstance().IsStartWithAmoParam;
        }

        public bool IsLaunchedByAmoHotKey()
        {
            return AmoAgent.GetInstance().IsLaunchedByAmoHotKey;
        }

        public void SaveSmallSizeWindowPosition()
        {
            WindowHelper.SaveSmallSizeWindowPosition();
        }

        public void RestoreSmallSizeWindowPosition()
        {
            WindowHelper.RestoreSmallSizeWindowPosition();
        }

        private void UiSettings_TextScaleFactorChanged(UISettings sender, object args)
        {
            // Script gets the new factor first. Any earlier polling timer is then removed so that
            // repeated changes leave only one, and a fresh one-second repeating timer starts.
            DispatchEvent("textScaleFactorChanged", sender.TextScaleFactor);
            LogUtil.Logger.Info($"DispatchEvent: textScaleFactorChanged, TextScaleFactor is [{sender.TextScaleFactor}]");
            StopAndDisposeTimer();
            _timer = new System.Timers.Timer(1000);
            _timer.AutoReset = true;
            _timer.Elapsed += OnTimerElapsed;
            _timer.Start();
        }

        /// <summary>
        /// System.Timers.Timer raises this on a thread-pool thread, so window changes are
        /// marshalled through a new VantageUiDispatcher. While the cover window exists, only a log
        /// line is written. Once FindWindow finds none, the main window is minimized and restored
        /// to refresh it, and polling stops.
        /// </summary>
        private void OnTimerElapsed(Object source, ElapsedEventArgs e)
        {          
            var timer = (System.Timers.Timer)source;
            try
            {
                if (NativeMethod.FindWindow(coverWinClassName, null) == IntPtr.Zero)
                {
                    var uiDispatcher = new VantageUiDispatcher(WidgetApp.MainWnd);
                    uiDispatcher.RunAsync(() =>
                    {
                        WidgetApp.MainWnd.WindowState = System.Windows.Forms.FormWindowState.Minimized;
                        WidgetApp.MainWnd.WindowState = System.Windows.Forms.FormWindowState.Normal;
                    });
                    LogUtil.Logger.Info("Text size change complete. Refreshed widget host window.");
                    timer.Stop();
                }
                else
                {
                    LogUtil.Logger.Info("Text size is changing...");
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("Timer error in UiSettings_TextScaleFactorChanged: " + ex.Message);
                // Any error also ends polling, so the timer doesn't keep failing every second.
                timer.Stop();
            }
        }

        /// <summary>
        /// Unhooks the handler before stopping and disposing, so the old timer no longer calls
        /// OnTimerElapsed. Errors are logged, not thrown.
        /// </summary>
        private void StopAndDisposeTimer()
        {
            try
            {
                if (_timer == null)
                    return;
                _timer.Elapsed -= OnTimerElapsed;
                _timer.Stop();
                _timer.Dispose();
                _timer = null;
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error("Error stopping timer: " + e.Message);
            }
        }
    }
}
