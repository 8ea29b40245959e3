/*
 * Host-facing entry point of the add-in: it is exported for discovery as an IAddin, receives
 * requests and system events, and forwards them to RequestDispatcher and EventDispatcher. One
 * static lock serializes every entry point. Each entry point calls SpectrumSettingsAgent.Init
 * inside that lock before forwarding, so Init has been called before any handler runs. The static
 * constructor also schedules a background Init about two seconds after the type is first used,
 * under the same lock.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using GarneVel.Addin;
using Evritra.VantageService.Utilities.Addin;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.LogUtil;
using Evritra.VantageService.Utilities.EventHub.EventArgs;
using PelvaTia.ContractHandlers.Spectrum.Agents;
using PelvaTia.Entry.Dispatcher;
using System.Threading.Tasks;
using System.Threading;
using Evritra.VantageService.Utilities.EventHub;

namespace PelvaTia.Entry
{
    [ExcludeFromCodeCoverage]
    [Export(typeof(IAddin))]
    public class AddinEntry : AddinBase
    {
        /// <summary>
        /// Shared by the background Init task and every override. Because it is held during
        /// dispatch, a long request such as a Get-DisplaySettingsOnSystemChange wait blocks all
        /// other requests and events until it returns.
        /// </summary>
        private static object _lock;
        /// <summary>
        /// Runs once per process before the type is first used; the task it starts does not hold up
        /// type initialization.
        /// </summary>
        static AddinEntry()
        {
            _lock = new object();
            Task.Factory.StartNew(() =>
            {
                // The 2000 ms delay makes this Init run after the constructor has returned; a
                // request that arrives earlier calls Init itself under the lock.
                Thread.Sleep(2000);
                lock (_lock)
                {
                    SpectrumSettingsAgent.Init();
                }
            });
        }

        /// <summary>
        /// Name this add-in reports to the host.
        /// </summary>
        public override string Name => "PelvaTia";

        /// <summary>
        /// Each request is logged between separator lines, and the response payload is logged after
        /// dispatch.
        /// </summary>
        public override Response HandleRequest(Request req, Action<Response> progressCallback)
        {
            lock (_lock)
            {
                SpectrumSettingsAgent.Init();
                LogUtil.Logger.Info("-----------------------------------------------------------------------------------");
                // Dispatcher errors come back as a Response rather than an exception, so the
                // logging after this line still runs.
                Response response = RequestDispatcher.HandleRequest(req, progressCallback);
                LogUtil.Logger.Info("Response payload:" + response.Payload);
                LogUtil.Logger.Info("-----------------------------------------------------------------------------------");
                return response;
            }
        }

        /// <summary>
        /// Every event override follows the same pattern: take the lock, call Init, then forward to
        /// the matching EventDispatcher method.
        /// </summary>
        public override void OnAppxDeploymentEvent(AppxDeploymentEventArgs eventArgs)
        {
            lock (_lock)
            {
                SpectrumSettingsAgent.Init();
                EventDispatcher.OnAppxDeploymentEvent(eventArgs);
            }
        }

        public override void OnRegistryChange(RegistryChangeEventArgs eventArgs)
        {
            lock (_lock)
            {
                SpectrumSettingsAgent.Init();
                EventDispatcher.OnRegistryChange(eventArgs);
            }
        }

        public override void OnProcMonEvent(ProcessMonitorEventArgs eventArgs)
        {
            lock (_lock)
            {
                SpectrumSettingsAgent.Init();
                EventDispatcher.OnProcMonEvent(eventArgs);
            }
        }

        /// <summary>
        /// Custom events can start the uninstall restore in EventDispatcher, and that work also
        /// runs while this lock is held.
        /// </summary>
        public override void OnCustomEvents(Evritra.VantageService.Utilities.EventHub.EventArgs.Event e)
        {
            lock (_lock)
            {
                SpectrumSettingsAgent.Init();
                EventDispatcher.OnCustomEvents(e);
            }
        }

        public override void OnDeviceChange(DeviceChangeEventArgs eventArgs)
        {
            lock (_lock)
            {
                SpectrumSettingsAgent.Init();
                EventDispatcher.OnDeviceChange(eventArgs);
            }
        }

        public override void OnNetworkChange(NetworkChangeEventArgs eventArgs)
        {
            lock (_lock)
            {
                SpectrumSettingsAgent.Init();
                EventDispatcher.OnNetworkChange(eventArgs);
            }
        }

        public override void OnPowerEvent(PowerEventArgs eventArgs)
        {
            lock (_lock)
            {
                SpectrumSettingsAgent.Init();
                EventDispatcher.OnPowerEvent(eventArgs);
            }
        }

        public override void OnSchedulerEvent(ScheduleEventArgs eventArgs)
        {
            lock (_lock)
            {
                SpectrumSettingsAgent.Init();
                EventDispatcher.OnSchedulerEvent(eventArgs);
            }
        }

        public override void OnSessionChange(SessionChangeEventArgs eventArgs)
        {
            lock (_lock)
            {
                SpectrumSettingsAgent.Init();
                EventDispatcher.OnSessionChange(eventArgs);
            }
        }

        public override void OnWlanEvent(WlanEventArgs eventArgs)
        {
            lock (_lock)
            {
                SpectrumSettingsAgent.Init();
                EventDispatcher.OnWlanEvent(eventArgs);
            }
        }     
    }
}
