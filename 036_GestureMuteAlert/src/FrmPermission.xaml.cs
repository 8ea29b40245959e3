/*
 * A camera-permission prompt that answers pipe requests arriving through SignalHub. A
 * ShowPermission request shows the window, then blocks a pool thread on a ManualResetEvent until a
 * button stores a two-byte reply in _result and sets the event. A HidePermission request hides the
 * window, clears _result and sets the event, so a blocked request falls back to the default
 * dismiss reply. The reply goes back as Base64, and other commands get an empty string. The
 * description text is rebuilt into plain and bold runs whenever the view model raises
 * BindingPropertyChanged, and the shadow depth follows window activation.
 */
using GestureMuteAlert.Service;
using GestureMuteAlert.Utils;
using GestureMuteAlert.ViewModel;
using Evritra.VantageService.Utilities.LogUtil;
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using Windows.System;

namespace GestureMuteAlert
{
    /// <summary>
    /// FrmPermission.xaml 的交互逻辑
    /// </summary>
    public partial class FrmPermission : Window
    {
        readonly PermissionType _permissionType;
        /// <summary>
        /// Its BindingPropertyChanged event drives UpdateBindingText; the handler is removed in
        /// FrmPermission_Unloaded.
        /// </summary>
        readonly PermissiomViewModel _dataModel;
        /// <summary>
        /// Written by button handlers on the UI thread and read by the pool thread waiting in
        /// PermissionPipeDataArrivedAsync; null means no choice was made, and it is then replaced
        /// by the default dismiss reply.
        /// </summary>
        private byte[] _result;
        /// <summary>
        /// Starts unsignaled; a button or a HidePermission request sets it, and each request resets
        /// it before waiting.
        /// </summary>
        ManualResetEvent _resetEvent = new ManualResetEvent(false);

        /// <summary>
        /// The chained call to this() runs all of the setup first, so _permissionType is assigned
        /// last.
        /// </summary>
        public FrmPermission(PermissionType type) : this()
        {
            _permissionType = type;
        }

        private FrmPermission()
        {
            Logger.Info("init permission alert window");
            InitializeComponent();
            // Subscribes to a static event, which keeps this window alive; the subscription is
            // removed on Unloaded.
            SignalHub.PipeDataArrivedAsync += PermissionPipeDataArrivedAsync;
            _dataModel = new PermissiomViewModel();
            _dataModel.BindingPropertyChanged += BindingPropertyChanged;
            // Runs before the window is shown, when it has no presentation source yet, so the DPI
            // scaling branch in PositionWindow does not apply at this point.
            PositionWindow();
            this.DataContext = _dataModel;
            // Builds the description once at construction; later rebuilds come through
            // BindingPropertyChanged.
            UpdateBindingText();
            this.Unloaded += FrmPermission_Unloaded;
            this.Loaded += FrmPermission_Loaded;
        }

        private void FrmPermission_Loaded(object sender, RoutedEventArgs e)
        {
            Hide();
        }

        private void BindingPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            UpdateBindingText();
        }

        /// <summary>
        /// Both strings are read on the calling thread, and the inlines are rebuilt later through
        /// BeginInvoke on the UI dispatcher.
        /// </summary>
        private void UpdateBindingText()
        {
            var formatter = _dataModel.DisplayContent;
            var replace = _dataModel.DisplayContentBold;
            Application.Current.Dispatcher.BeginInvoke(() =>
            {
                try
                {
                    txtDescription.Inlines.Clear();
                    // The capturing group keeps the placeholders in the result; for example,
                    // "Allow {0} now" gives ["Allow ", "{0}", " now"]. A null format string throws
                    // here and is caught below.
                    var parts = Regex.Split(formatter, @"(\{[0-9]+\})");

                    foreach (var part in parts)
                    {
                        // Every placeholder gets the same bold DisplayContentBold text, whatever
                        // its index; the empty pieces that Split yields around a leading or
                        // trailing placeholder become empty runs.
                        if (part.StartsWith("{") && part.EndsWith("}"))
                        {
                            var run = new Run(replace)
                            {
                                FontWeight = FontWeights.SemiBold
                            };
                            txtDescription.Inlines.Add(run);
                        }
                        else
                        {
                            var run = new Run(part);
                            txtDescription.Inlines.Add(run);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error($"cannot update binding text {ex.Message}");
                }
            });
        }

        /// <summary>
        /// Answers one pipe request: the returned Base64 string is the reply for requestId, or an
        /// empty string for commands this window does not handle.
        /// </summary>
        private async Task<string> PermissionPipeDataArrivedAsync(byte[] data, Guid requestId)
        {
            string fallback = string.Empty;
            bool interaction = true;
            // 1. prepare first
            var cmdType = (PipeInData)data[0];
            // Awaiting the dispatcher operation makes the UI-thread handling finish before
            // fallback and interaction are read below.
            await Application.Current.Dispatcher.BeginInvoke(() =>
            {
                // handle received data
                try
                {
                    // show window
                    if (cmdType == PipeInData.ShowPermission)
                    {
                        Logger.Info($"Receive from RPC: Show permission");
                        // change theme
                        var isDarkMode = false;
                        // An optional second byte selects the theme, and Helper.OnDarkLightChanged
                        // is called only when it differs from the view model's current IsDarkMode.
                        if (data.Length > 1)
                        {
                            isDarkMode = data[1] == (byte)PipeDataParam.DarkMode;
                            if (_dataModel.IsDarkMode != isDarkMode)
                            {
                                Logger.Info("permission trigger dark mode from UI");
                                Helper.OnDarkLightChanged(isDarkMode);
                            }
                        }

                        Show();
                        Activate();
                    }
                    // hide window
                    else if (cmdType == PipeInData.HidePermission)
                    {
                        Logger.Info($"Receive from RPC: hide permission");
                        Hide();
                        // This request does not wait itself; setting the event releases an earlier
                        // ShowPermission request, which then sees a null _result and sends the
                        // default reply.
                        interaction = false;
                        _result = null;
                        _resetEvent.Set();
                    }
                    else
                    {
                        // Any other command, such as Mute or UnMute, which GestureWindow handles,
                        // is only noted here so the request is answered with an empty string.
                        fallback = cmdType.ToString();
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error("OnDataReceived Error: " + ex.Message);
                }
            });

            if (fallback.Length > 0)
            {
                Logger.Info("permission ignore command: " + fallback);
                return string.Empty;
            }
            // 2. blocking thread
            _resetEvent.Reset();
            // 3. blocking for user interaction
            string returnBase64 = await Task.Run(() =>
            {
                if (interaction)
                {
                    // This waits on a pool thread until a button calls SendMessageAsync or a hide
                    // request sets the handle.
                    _resetEvent.WaitOne();
                }
                if (_result == null)
                {
                    Logger.Info("return defalut value");
                    // Default reply is two bytes: the dismiss code, then Default.
                    _result = new byte[] 
                    { 
                        (byte)PipeOutData.PermissionDismiss,
                        (byte)PipeDataParam.Default
                    };
                }
                // A two-byte reply always encodes to four characters ending in one "="; for
                // example, bytes 01 00 give "AQA=".
                return Convert.ToBase64String(_result);
            });
            Logger.Info($"{cmdType} value: {returnBase64}");
            return returnBase64;
        }

        /// <summary>
        /// After this the window no longer answers pipe requests or rebuilds its text.
        /// </summary>
        private void FrmPermission_Unloaded(object sender, RoutedEventArgs e)
        {
            Logger.Info("Unload permission form");
            _dataModel.BindingPropertyChanged -= BindingPropertyChanged;
            SignalHub.PipeDataArrivedAsync -= PermissionPipeDataArrivedAsync;
        }

        private void SendMessageAsync(PipeOutData data)
        {
            // The reply is always two bytes: the chosen action, then Default. It must be written
            // before Set so the waiting thread reads it.
            _result = new byte[] 
            { 
                (byte)data,
                (byte)PipeDataParam.Default
            };
            _resetEvent.Set();
            // The bytes are logged as two-digit hex values joined by dashes, such as "03-00".
            Logger.Info($"ready to return {data} data: {string.Join("-", _result.Select(b => b.ToString("X2")))}");
        }

        /// <summary>
        /// Centres the window in the work area; for example, a 1920×1040 area and a 400×200 window
        /// give Left 760 and Top 420. When a presentation source exists, both values are then
        /// scaled by the device-to-DIP transform.
        /// </summary>
        private void PositionWindow()
        {
            double workAreaWidth = SystemParameters.WorkArea.Width;
            double workAreaHeight = SystemParameters.WorkArea.Height;

            WindowStartupLocation = WindowStartupLocation.Manual;
            Left = (workAreaWidth - this.Width) / 2;
            Top = (workAreaHeight - this.Height) / 2;

            var source = PresentationSource.FromVisual(this);
            if (source?.CompositionTarget != null)
            {
                var transformFromDevice = source.CompositionTarget.TransformFromDevice;
                Left *= transformFromDevice.M11;
                Top *= transformFromDevice.M22;
            }
        }

        private void HideWindow()
        {
            Hide();
        }

        private void BtnLearnMore_Click(object sender, RoutedEventArgs e)
        {
            Logger.Info("learn more button click");
            // The launch task is discarded and not awaited; the window hides and the reply is
            // released straight away.
            _ = Launcher.LaunchUriAsync(new Uri("evritra-vantage3:audio?smart-meeting"));
            HideWindow();
            SendMessageAsync(PipeOutData.PermissionLearnMore);
        }

        /// <summary>
        /// Hiding first and then signalling lets the waiting pipe request return the dismiss reply.
        /// </summary>
        private void BtnDismiss_Click(object sender, RoutedEventArgs e)
        {
            Logger.Info("dismiss button click");
            HideWindow();
            SendMessageAsync(PipeOutData.PermissionDismiss);
        }

        private void Privacy_Btn_Click(object sender, RoutedEventArgs e)
        {
            Logger.Info("go to OS Setting button click");
            // The ms-settings URI opens the Windows camera privacy settings page.
            _ = Launcher.LaunchUriAsync(new Uri("ms-settings:privacy-webcam"));
            HideWindow();
            SendMessageAsync(PipeOutData.PermissionSettings);
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove must only be called while the left button is down, or it throws.
            if (e.ChangedButton == MouseButton.Left)
            {
                DragMove();
            }
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            if (!SystemParameters.HighContrast)
            {
                // The cast relies on the DataContext set in the constructor. The active shadow
                // depth is 8 with a blur of 16; the inactive one is 6 with a blur of 12. Both are
                // left unchanged in high contrast.
                var model = (PermissiomViewModel)DataContext;
                model.EffectShadowDepth = 8;
                model.EffectBlurRadius = 2 * model.EffectShadowDepth;
            }
            Logger.Info("permission Window_Activated");
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            if (!SystemParameters.HighContrast)
            {
                var model = (PermissiomViewModel)DataContext;
                model.EffectShadowDepth = 6;
                model.EffectBlurRadius = 2 * model.EffectShadowDepth;
            }
            Logger.Info("permission Window_Deactivated");
        }
    }
}
