using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using Evritra.VantageService.Utilities.LogUtil;
using Evritra.VantageService.Utilities.SerializeUtil;
using BrivoRix.Common;
using BrivoRix.Entry.Events;
using BrivoRix.PayloadTypes.V2;

namespace BrivoRix.ContractHandlers.FocusTime
{
    /// <summary>
    /// Contract "SmartModes.Focus": while on, a Windows focus session runs for the set number of
    /// minutes through the focus helper (MelroVoFocus.exe "start|resume" &lt;pipe handle&gt; [minutes]); turning
    /// it off sends the stop byte 1 down the pipe. Focus status changes are fired as custom events.
    /// </summary>
    public class FocusTimeContract : BaseFeatureContract<FocusTimeSettings>, IFeatureKeepAlive
    {
        private const string FocusHelper = "MelroVoFocus.exe";
        private const int DefaultTimer = 30;

        private readonly IKeepAliveManager _keepAliveManager;
        private readonly object _sync = new object();
        private Process _focusProcess;
        private AnonymousPipeServerStream _pipe;

        public FocusTimeContract(IStorage storage, IKeepAliveManager keepAliveManager) : base(SmartModesFeature.Focus, storage)
        {
            _keepAliveManager = keepAliveManager;
            _keepAliveManager.AddFeature(this);
            if (Enabled)
            {
                _keepAliveManager.Alive();
                RunFocusHelper("resume");
            }
        }

        protected override string MetricsName => "Focus Time";

        protected override void Enable(bool enable)
        {
            if (enable)
            {
                _keepAliveManager.Alive();
                RunFocusHelper("start", (Settings.Timer ?? DefaultTimer).ToString());
            }
            else
            {
                StopFocusHelper();
                _keepAliveManager.Cancel();
            }

            base.Enable(enable);
        }

        protected override FocusTimeSettings GetDefaultSettings()
        {
            return new FocusTimeSettings { Timer = DefaultTimer };
        }

        protected override bool ModifySettings(FocusTimeSettings newSettings, ref FocusTimeSettings oldSettings,
            string clientId, ref bool stopDefaultScan)
        {
            if (newSettings?.Timer == null || newSettings.Timer == oldSettings.Timer)
            {
                return false;
            }

            oldSettings.Timer = newSettings.Timer;
            return true;
        }

        protected override FocusTimeSettings SettingsDeserialize(string source)
        {
            return Serialization<FocusTimeSettings>.FromJson(source);
        }

        private void RunFocusHelper(params string[] args)
        {
            lock (_sync)
            {
                StopFocusHelper();
                try
                {
                    _pipe = new AnonymousPipeServerStream(PipeDirection.Out, HandleInheritability.Inheritable);
                    var arguments = args[0] + " " + _pipe.GetClientHandleAsString();
                    if (args.Length > 1)
                    {
                        arguments += " " + args[1];
                    }

                    var process = new Process
                    {
                        StartInfo = new ProcessStartInfo(Path.Combine(AdaptiveModesEnvironment.AssemblyDirectory.FullName, FocusHelper), arguments)
                        {
                            UseShellExecute = false,
                            CreateNoWindow = true
                        },
                        EnableRaisingEvents = true
                    };
                    process.Exited += (sender, e) =>
                    {
                        CustomEventUtil.FocusStatusChanged(false);
                        process.Dispose();
                    };
                    process.Start();
                    _pipe.DisposeLocalCopyOfClientHandle();
                    _focusProcess = process;
                    CustomEventUtil.FocusStatusChanged(true);
                }
                catch (Exception ex)
                {
                    Logger.Error("start focus session failed: " + ex.Message);
                    _pipe?.Dispose();
                    _pipe = null;
                }
            }
        }

        private void StopFocusHelper()
        {
            lock (_sync)
            {
                try
                {
                    if (_pipe != null && _focusProcess != null)
                    {
                        _pipe.WriteByte(1);
                        _pipe.Flush();
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error("stop focus session failed: " + ex.Message);
                }
                finally
                {
                    _pipe?.Dispose();
                    _pipe = null;
                    _focusProcess = null;
                }
            }
        }
    }
}
