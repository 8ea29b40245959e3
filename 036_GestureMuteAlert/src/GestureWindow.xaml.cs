/*
 * A small window that shows a muted or unmuted microphone state when the pipe sends Mute or
 * UnMute, then hides itself after three seconds. GesturePipeDataArrivedAsync queues the UI work on
 * the dispatcher without waiting for it and replies with an empty string. Show sets the automation
 * name from localized text, brings the window to the front and restarts the hide timer. The
 * timer's tick sets _isHideTrigger before hiding, so Window_Deactivated can tell a timed hide from
 * focus moving elsewhere.
 */
using GestureMuteAlert.Service;
using GestureMuteAlert.Utils;
using GestureMuteAlert.ViewModel;
using Evritra.VantageService.Utilities.LogUtil;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;

namespace GestureMuteAlert
{
    /// <summary>
    /// GestureWindow.xaml 的交互逻辑
    /// </summary>
    public partial class GestureWindow : Window
    {
        /// <summary>
        /// The interval in seconds for the hide timer.
        /// </summary>
        private const int _tmDuration = 3;

        /// <summary>
        /// Created disabled; it runs only from a Show call until its first tick.
        /// </summary>
        readonly DispatcherTimer _hideTimer;
        readonly GestureViewModel _dataModel;
        /// <summary>
        /// Set just before a timer-driven hide, and cleared by the Deactivated event that this hide
        /// raises.
        /// </summary>
        private bool _isHideTrigger;

        public GestureWindow()
        {
            Logger.Info("init gesture window");
            InitializeComponent();
            // A static-event subscription that keeps this window alive; it is removed in
            // GestureWindow_Unloaded.
            SignalHub.PipeDataArrivedAsync += GesturePipeDataArrivedAsync;
            _dataModel = new GestureViewModel();
            // Runs before any window handle exists, so the DPI branch of PositionWindow is skipped
            // here too.
            PositionWindow();
            Hide();
            this.DataContext = _dataModel;
            // DispatcherTimer ticks on the UI thread, so HideTimer_Tick can call Hide directly.
            _hideTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(_tmDuration),
                IsEnabled = false
            };
            _hideTimer.Tick += HideTimer_Tick;

            // SourceInitialized fires once the native window handle exists, on the first Show, and
            // that is when Helper.WindowSetStyle is applied.
            SourceInitialized += (s, e) =>
            {
                Helper.WindowSetStyle((Window)s);
            };
            this.Unloaded += GestureWindow_Unloaded;
        }

        /// <summary>
        /// The new modifier hides Window.Show, so only calls through a GestureWindow reference,
        /// like ShowWindow, run this version with its timer restart.
        /// </summary>
        public new void Show()
        {
            base.Show();
            var model = (GestureViewModel)this.DataContext;
            // Depends on UpdateIcon having set IsMuted before Show is called.
            var automationName = model.IsMuted ? model.Loc["Mic_Mute_Text"] : model.Loc["Mic_UnMute_Text"];
            System.Windows.Automation.AutomationProperties.SetName(this, automationName);
            Topmost = true;
            Activate();
            // Stopping before starting restarts the countdown; for example, Mute at 0 s and UnMute
            // at 2 s keep the window up until 5 s.
            _hideTimer.Stop();
            _hideTimer.Start();
        }

        public void UpdateIcon(bool isMuted)
        {
            ((GestureViewModel)this.DataContext).IsMuted = isMuted;
        }

        protected override void OnClosed(EventArgs e)
        {
            // Stops the timer so no tick reaches a closed window.
            _hideTimer.Stop();
            _hideTimer.Tick -= HideTimer_Tick;
            base.OnClosed(e);
        }

        private void GestureWindow_Unloaded(object sender, RoutedEventArgs e)
        {
            SignalHub.PipeDataArrivedAsync -= GesturePipeDataArrivedAsync;
        }

        private void HideTimer_Tick(object? sender, EventArgs e)
        {
            // The flag must be set before HideWindow, because hiding the active window raises
            // Deactivated.
            _isHideTrigger = true;
            _hideTimer.Stop();
            HideWindow();
        }

        /// <summary>
        /// Centres the window horizontally and places its bottom 50 units above the bottom of the
        /// work area; for example, a height of 1040 and a window height of 100 give Top 890.
        /// </summary>
        private void PositionWindow()
        {
            double workAreaWidth = SystemParameters.WorkArea.Width;
            double workAreaHeight = SystemParameters.WorkArea.Height;

            WindowStartupLocation = WindowStartupLocation.Manual;
            Left = (workAreaWidth - this.Width) / 2;
            Top = workAreaHeight - this.Height - 50; // 放在屏幕靠下位置

            var source = PresentationSource.FromVisual(this);
            if (source?.CompositionTarget != null)
            {
                var transformFromDevice = source.CompositionTarget.TransformFromDevice;
                Left *= transformFromDevice.M11;
                Top *= transformFromDevice.M22;               
            }
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                DragMove();
            }
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            Logger.Info("gesture Window_Activated");
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            if (_isHideTrigger)
            {
                _isHideTrigger = false;
                Logger.Info("Gesture Window_Deactivated by hide");
                return;
            }
            Logger.Info("gesture Window_Deactivated");
        }

        /// <summary>
        /// data must hold at least one byte; the first byte is the command.
        /// </summary>
        private async Task<string> GesturePipeDataArrivedAsync(byte[] data, Guid requestId)
        {
            var cmdType = (PipeInData)data[0];
            // fire and forget
            Application.Current.Dispatcher.BeginInvoke(() =>
            {
                // handle received data
                try
                {
                    // show window
                    if (cmdType == PipeInData.Mute)
                    {
                        Logger.Info($"Receive from RPC: Show mute");
                        UpdateIcon(true);
                        ShowWindow();
                    }
                    else if (cmdType == PipeInData.UnMute)
                    {
                        Logger.Info($"Receive from RPC: Show Unmute");
                        UpdateIcon(false);
                        ShowWindow();
                    }                  
                }
                catch (Exception ex)
                {
                    Logger.Error("OnDataReceived Error: " + ex.Message);
                }
            });
            Logger.Info($"gesture directly ignore command: {cmdType}");

            // The reply is always the empty string; Task.Run only wraps it so the method stays
            // asynchronous.
            return await Task.Run(() => { return string.Empty; });
        }

        private void ShowWindow()
        {
            Show();
            // Logs the border's background brush each time the window is shown or hidden.
            Logger.Info($"gesture window background brush: {gestureBorder.Background}");
        }

        private void HideWindow()
        {
            Hide();
            Logger.Info($"gesture window background brush: {gestureBorder.Background}");
        }
    }
}
