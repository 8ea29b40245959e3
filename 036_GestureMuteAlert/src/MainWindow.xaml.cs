/*
 * Shows a mute alert window when a command arrives over the pipe, and turns the user's answer into
 * a reply. AlertPipeDataArrivedAsync decodes the command on the UI thread and then shows the
 * window, hides it or shuts the app down. It then waits on a thread-pool task until a result is
 * ready. The buttons, the hide timer and the Hide command each store a two-byte result through
 * SendMessageAsync, which sets _resultEvent and so releases that wait. The hide timer polls a
 * stopwatch that mouse hover pauses, so time spent under the pointer doesn't count toward the
 * limit.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

using GestureMuteAlert.Service;
using GestureMuteAlert.Utils;
using GestureMuteAlert.ViewModel;

using Evritra.VantageService.Utilities;

namespace GestureMuteAlert
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow: Window
    {
        /// <summary>
        /// Once started, the timer ticks every 100 ms. The decision to hide comes from _stopwatch,
        /// not from this interval.
        /// </summary>
        private DispatcherTimer _hideTimer;
        /// <summary>
        /// Counts seconds of unhovered visibility before the timeout. A popup command's third byte
        /// overwrites it, and the new value stays in place for later popups.
        /// </summary>
        private int _tmDuration = 5; // Hide after 5 seconds
        private Stopwatch _stopwatch;
        /// <summary>
        /// Handshake between the UI thread, which sets it once a result is stored, and the waiting
        /// task in AlertPipeDataArrivedAsync, which resets it before each wait.
        /// </summary>
        private ManualResetEvent _resultEvent = new ManualResetEvent(false);
        /// <summary>
        /// Holds two bytes: the action code, then the checkbox state. It is written on the UI
        /// thread and read by the waiting task.
        /// </summary>
        private byte[] _result;
        private MainWindowViewModel _dataModel;

        public MainWindow()
        {
            InitializeComponent();

            // Stays subscribed for the window's lifetime; MainWindow_Unloaded removes the handler.
            SignalHub.PipeDataArrivedAsync += AlertPipeDataArrivedAsync;
            _stopwatch = new Stopwatch();
            _hideTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(_tmDuration),
                IsEnabled = false
            };
            _hideTimer.Tick += HideTimer_Tick;

            _dataModel = new MainWindowViewModel();
            this.DataContext = _dataModel;

            // If the window has no presentation source yet at this point, the DPI scaling step
            // inside is skipped.
            PositionWindow();

            this.Loaded += MainWindow_Loaded;
            this.Unloaded += MainWindow_Unloaded;
        }

        protected override void OnClosed(EventArgs e)
        {
            _hideTimer.Stop();
            _hideTimer.Tick -= HideTimer_Tick;
            base.OnClosed(e);
        }

        #region Life time

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The window is hidden at load and stays invisible until a PopUp command calls
            // ShowWindow.
            Hide();
        }

        private void MainWindow_Unloaded(object sender, RoutedEventArgs e)
        {
            SignalHub.PipeDataArrivedAsync -= AlertPipeDataArrivedAsync;
        }
        #endregion

        #region Position window to the bottom of the screen
        private void PositionWindow()
        {
            double screenWidth = SystemParameters.WorkArea.Width;
            double screenHeight = SystemParameters.WorkArea.Height;

            this.WindowStartupLocation = WindowStartupLocation.Manual;
            // Centers the window horizontally and places it on the bottom edge of the work area.
            // For a 1920×1040 work area and a 400×120 window, Left = 760 and Top = 920.
            this.Left = (screenWidth - this.Width) / 2;
            this.Top = screenHeight - this.Height;

            var presentationSource = PresentationSource.FromVisual(this);
            if (presentationSource?.CompositionTarget != null)
            {
                var transformation = presentationSource.CompositionTarget.TransformFromDevice;
                // Scales the position by the device-to-DIP transform taken from the composition
                // target.
                Left *= transformation.M11;
                Top *= transformation.M22;
            }
        }
        #endregion

        #region Timer to limit show time
        private void HideTimer_Tick(object sender, EventArgs e)
        {
            // The tick fires every 100 ms, but hiding waits until the stopwatch, which is paused
            // while hovered, reaches _tmDuration. A duration of 0 hides the window on the first
            // tick.
            if (_stopwatch.Elapsed.TotalSeconds >= _tmDuration)
            {
                LogUtil.Logger.Info($"Timer finished, hiding window");
                HideWindow();
                // send timeout message
                SendMessageAsync(PipeOutData.TimeOut);
            }
        }

        /// <summary>
        /// Stops both the timer and the stopwatch, so a hidden window can't time out later.
        /// </summary>
        private void HideWindow()
        {
            Hide();
            _hideTimer.Stop();
            _stopwatch.Stop();
        }

        /// <summary>
        /// When Narrator is running no timer starts, so the window stays up until a button or a
        /// Hide command answers.
        /// </summary>
        private void ShowWindow()
        {
            // No timer for narrator
            if (!NarratorOpen())
            {
                LogUtil.Logger.Info($"alert ShowWindow, Timer will run for {_tmDuration} seconds");
                StartTimer();
            }
            Show();
            Activate();
            LogUtil.Logger.Info("alert ShowWindow done");
        }

        /// <summary>
        /// Detects Narrator by whether a named mutex can be opened. The handle is disposed at once,
        /// and any exception counts as not running.
        /// </summary>
        private bool NarratorOpen()
        {
            try
            {
                // 尝试打开命名互斥体
                using (Mutex mutex = Mutex.OpenExisting("NarratorRunning"))
                {
                    LogUtil.Logger.Info("Narrator is running");
                    return true;
                }
            }
            catch
            {
                LogUtil.Logger.Info("Narrator is not running");
                return false;
            }
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove requires the left button to be down, hence the check.
            if (e.ChangedButton == MouseButton.Left)
            {
                DragMove();
            }
        }
        #endregion

        #region Send result to RPC
        /// <summary>
        /// Returns false when DataContext is not a MainWindowViewModel; in that case nothing is
        /// stored and _resultEvent is not set.
        /// </summary>
        private bool SendMessageAsync(PipeOutData info)
        {
            MainWindowViewModel model = this.DataContext as MainWindowViewModel;
            if (model == null)
            {
                return false;
            }
            // The second byte mirrors the checkbox. Setting _resultEvent only after the array is
            // filled means the waiting task reads a complete result.
            _result = new byte[2] { (byte)info, (model.IsChecked == true) ? (byte)PipeDataParam.Checked : (byte)PipeDataParam.UnChecked };
            _resultEvent.Set();
            LogUtil.Logger.Info($"SendMessageAsync to RPC. Data = {info.GetDescription()}, isChecked= {_result[1]}");
            return true;
        }

        private void Confirm_Btn_Click(object sender, RoutedEventArgs e)
        {
            LogUtil.Logger.Info($"confirm button click");
            SendMessageAsync(PipeOutData.Confirm);
            HideWindow();
        }

        private void Cancel_Btn_Click(object sender, RoutedEventArgs e)
        {
            LogUtil.Logger.Info($"cancel button click");
            SendMessageAsync(PipeOutData.Cancel);
            HideWindow();
        }

        private void Settings_Btn_Click(object sender, RoutedEventArgs e)
        {
            LogUtil.Logger.Info($"setting button click");
            SendMessageAsync(PipeOutData.GoToSettings);
            HideWindow();
        }
        #endregion

        private void ShutDownApplication()
        {
            // Invoke runs inline here, because the pipe handler already calls this method on the
            // UI thread.
            Application.Current.Dispatcher.Invoke(() =>
            {
                LogUtil.Logger.Info("Received shutdown command, closing application");
                // Close this window.
                this.Close();

                // Shut down application.
                Application.Current.Shutdown();
            });
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            // In high contrast, the shadow values are left unchanged.
            if (!SystemParameters.HighContrast)
            {
                MainWindowViewModel viewModel = (MainWindowViewModel)DataContext;
                // The active window gets a deeper shadow (depth 8, blur 16); Window_Deactivated
                // sets 6 and 12.
                viewModel.EffectShadowDepth = 8;
                viewModel.EffectBlurRadius = 2 * viewModel.EffectShadowDepth;
            }
            LogUtil.Logger.Info("alert Window_Activated");
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            if (!SystemParameters.HighContrast)
            {
                MainWindowViewModel viewModel = (MainWindowViewModel)DataContext;
                viewModel.EffectShadowDepth = 6;
                viewModel.EffectBlurRadius = 2 * viewModel.EffectShadowDepth;
            }
            LogUtil.Logger.Info("alert Window_Deactivated");
        }

        #region hover timer 
        private void StartTimer()
        {
            // Stopping and restarting resets the tick phase. The 100 ms interval replaces the
            // seconds-based interval set in the constructor.
            _hideTimer.Stop();
            _hideTimer.Interval = TimeSpan.FromMilliseconds(100);
            // Restart zeroes the elapsed time, so each popup gets the full duration.
            _stopwatch.Restart();
            _hideTimer.Start();
        }
        /// <summary>
        /// Only the stopwatch pauses. The timer keeps ticking, but its elapsed check can't pass
        /// while the stopwatch is stopped.
        /// </summary>
        private void PauseTimer()
        {
            _stopwatch.Stop();
        }

        private void ResumeTimer()
        {
            _stopwatch.Start();
        }
        #endregion

        #region Mouse hover and place
        private void Window_MouseEnter(object sender, MouseEventArgs e)
        {
            LogUtil.Logger.Info("Mouse In, Pause Timer");
            PauseTimer();
        }

        private void Window_MouseLeave(object sender, MouseEventArgs e)
        {
            LogUtil.Logger.Info("Mouse Out, Resume Timer");
            ResumeTimer();
        }
        #endregion

        #region pipe handler 
        /// <summary>
        /// Handles each pipe message. It returns the base64 of the two-byte result (four
        /// characters), or an empty string for an unrecognised command.
        /// </summary>
        async private Task<string> AlertPipeDataArrivedAsync(byte[] data, Guid requestId)
        {
            LogUtil.Logger.Info($"alert data handler {requestId}, data: {string.Join("-", data.Select(b => b.ToString("X2")))}");
            string fallback = string.Empty;
            // Cleared for ShutDown and Hide, which answer without waiting for the user.
            bool interaction = true;
            // 在 UI 线程上处理弹窗
            await Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                // Any exception inside, including an empty data array, is logged; fallback then
                // stays empty and interaction stays true.
                try
                {
                    PipeInData info = (PipeInData)data[0];
                    if (info == PipeInData.PopUp)
                    {
                        LogUtil.Logger.Info("alert receive from RPC: PopUp");
                        bool isDarkMode = false;
                        // The optional second byte selects dark mode; without it, light mode is
                        // assumed.
                        if (data.Length > 1)
                        {
                            isDarkMode = data[1] == (byte)PipeDataParam.DarkMode;
                        }

                        // Notifies through Helper only when the requested mode differs from the
                        // view model's current one.
                        if (_dataModel.IsDarkMode != isDarkMode)
                        {
                            LogUtil.Logger.Info("trigger dark mode from UI");
                            Helper.OnDarkLightChanged(isDarkMode);
                        }

                        MainWindowViewModel model = this.DataContext as MainWindowViewModel;
                        if (model != null)
                        {
                            // The checkbox is cleared for every new popup, so an earlier choice
                            // isn't reported.
                            model.IsChecked = false;
                        }
                        LogUtil.Logger.Info($"Receive from RPC: Popup. isDarkMode = {isDarkMode}");

                        // The optional third byte sets the duration in seconds, from 0 to 255. For
                        // example, 10 gives ten unhovered seconds.
                        if (data.Length > 2)
                        {
                            _tmDuration = data[2];
                        }
                        ShowWindow();
                    }
                    else if (info == PipeInData.ShutDown)
                    {
                        interaction = false;
                        LogUtil.Logger.Info($"Receive from RPC: Shutdown App");
                        ShutDownApplication();
                    }
                    else if (info == PipeInData.Hide)
                    {
                        interaction = false;
                        LogUtil.Logger.Info("alert receive from RPC: Hide");
                        // The Cancel result is stored inside this callback. The Reset below comes
                        // later, but interaction is false, so the task returns this Cancel payload
                        // without waiting.
                        SendMessageAsync(PipeOutData.Cancel);
                        HideWindow();
                    }
                    else
                    {
                        // An unknown command yields its enum name, or its number if it is
                        // undefined, and the request is answered with an empty string.
                        fallback = info.ToString();
                    }
                }
                catch (Exception ex)
                {
                    LogUtil.Logger.Error($"OnDataReceived Error: {ex.Message}");
                }
            }));
            if (fallback.Length > 0)
            {
                LogUtil.Logger.Info("alert ignore command: "+fallback);
                return string.Empty;
            }
            // Reset runs after the UI callback, so only results set from here on release the wait.
            _resultEvent.Reset();
            return await Task.Run(() => 
            {
                // wait until got user result
                if(interaction) _resultEvent.WaitOne();
                // Falls back to the Default pair when no result has ever been stored.
                if (_result == null)
                {
                    _result = new byte[2] { (byte)PipeOutData.Default, (byte)PipeDataParam.Default };
                }
                return Convert.ToBase64String(_result);
            });
        }
        #endregion
        
    }
}
