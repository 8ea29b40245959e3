/*
 * Exported through MEF as the addin's entry point. The constructor builds the object graph: one
 * shared RegistryHelper and one shared Storage, one contract per feature, a LinkageManager over
 * the features that can be linked, and a ContractsManager fronted by RequestDispatcher. The
 * overridden host callbacks route work into this graph. Requests go to the dispatcher, registry
 * changes to handlers keyed by path, and custom events to CustomEventDispatcher. WLAN connect and
 * disconnect events go to the network listeners, Vantage package uninstalls to the environment,
 * and session changes refresh the linkage.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using GarneVel.Addin;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Addin;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.EventHub.EventArgs;
using Evritra.VantageService.Utilities.LogUtil;
using Evritra.VantageService.Utilities.RegistryUtil;
using BrivoRix.Common;
using BrivoRix.ContractHandlers;
using BrivoRix.ContractHandlers.AutoPromptVPN;
using BrivoRix.ContractHandlers.DistractingDomains;
using BrivoRix.ContractHandlers.Eco;
using BrivoRix.ContractHandlers.Focus;
using BrivoRix.ContractHandlers.FocusTime;
using BrivoRix.ContractHandlers.Shield;
using BrivoRix.ContractHandlers.SsidFencing;
using BrivoRix.Entry.Dispatcher;

namespace BrivoRix.Entry
{
    /// <summary>
    ///     Adaptive Modes server addin entry.
    /// </summary>
    [Export(typeof(IAddin))]
    public class AddinEntry : AddinBase

        {
        private readonly RequestDispatcher _dispatcher;
        private readonly RegistryEventDispatcher _registryEventDispatcher;
        private readonly List<INetworkChanged> _networkChanged;

        private readonly LinkageManager _linkageManager;

        private readonly CustomEventDispatcher _customEventDispatcher;

        static AddinEntry()
        {
        }

        public AddinEntry()
        {
            // The same registry helper is given to AdaptiveModesEnvironment, VantageManager, the
            // Eco dispatcher and SmartScenarioManager.
            var registryQuery = new RegistryHelper();
            AdaptiveModesEnvironment.RegistryQuery = registryQuery;
            VantageManager.RegistryQuery = registryQuery;
            // This single Storage instance is shared by NetworkIsSafeManager, every feature
            // contract, ToastManager and LinkageManager, so they all read and write the same
            // store.
            var storage = new Storage();
            NetworkIsSafeManager.Storage = storage;
            var keepAliveManager = new KeepAliveManager();
            var powerManager = new PowerManager();
            var dispatcher = new ContractHandlers.Eco.Dispatcher(registryQuery);

            var appManager = new AppManager();
            var networkManager = new NetworkManager();
            // The browser monitor watches Edge, Chrome and Firefox, and only the
            // distracting-domains contract uses it.
            var browserMonitor = new BrowserMonitor(new List<IBrowser>
            {
                new EdgeBrowser(),
                new ChromeBrowser(),
                new FirefoxBrowser()
            });

            var smartScenarioManager = new SmartScenarioManager(registryQuery);

            // Each feature contract is created once, and the same instance appears both in the
            // linkage map and in the contracts list. Requests and linkage changes therefore act on
            // shared state.
            var distractingDomainsContract = new DistractingDomainsContract(storage, browserMonitor, keepAliveManager);
            var focusTimeContract = new FocusTimeContract(storage, keepAliveManager);
            var autoPromptVPNContract = new AutoPromptVPNContract(storage, appManager, networkManager);
            var toastManager = new ToastManager(storage);
            var ssidFencingContract = new SsidFencingContract(storage, networkManager, toastManager);
            // Only these two contracts react to Wi-Fi connect and disconnect events; adding a
            // network-aware feature requires listing it here as well.
            _networkChanged = new List<INetworkChanged>
            {
                ssidFencingContract,
                autoPromptVPNContract
            };

            // LinkageManager can toggle only these four features; the Eco contract and
            // FeaturesContract are not in the map.
            var featureRelationship = new Dictionary<SmartModesFeature, ILinkageFeature>
            {
                { SmartModesFeature.DistractingDomains, distractingDomainsContract },
                { SmartModesFeature.Focus, focusTimeContract },
                { SmartModesFeature.AutoPromptVPN, autoPromptVPNContract },
                { SmartModesFeature.SsidFencing, ssidFencingContract }
            };

            _linkageManager = new LinkageManager(storage, smartScenarioManager, featureRelationship, toastManager);
            // ContractsManager receives six contracts and chooses which one serves each request.
            var contractsManager = new ContractsManager(new List<IBaseContract>
            {
                new EcoContract(powerManager, dispatcher),
                new FeaturesContract(_linkageManager, powerManager, dispatcher, toastManager),
                distractingDomainsContract,
                focusTimeContract,
                autoPromptVPNContract,
                ssidFencingContract
            });

            _dispatcher = new RequestDispatcher(contractsManager);

            // Keys are written in upper case because RegistryEventDispatcher upper-cases the
            // incoming path before lookup; a key added in mixed case would never match. The four
            // uninstall keys share one handler.
            _registryEventDispatcher = new RegistryEventDispatcher(new Dictionary<string, Action<string>>
            {
                {
                    @"HKEY_LOCAL_MACHINE\SOFTWARE\POLICIES\EVRITRA\COMMERCIAL VANTAGE",
                    AdaptiveModesEnvironment.PolicyChanged
                },
                {
                    @"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432NODE\MICROSOFT\WINDOWS\CURRENTVERSION\UNINSTALL\{8465B8DC-186B-4A1E-BFE2-AECE1E9BB000}_IS1",
                    AdaptiveModesEnvironment.BaiyingUninstalled
                },
                {
                    @"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432NODE\MICROSOFT\WINDOWS\CURRENTVERSION\UNINSTALL\{8465B8DC-186B-4A1E-BFE2-AECE1E9BB5A9}_IS1",
                    AdaptiveModesEnvironment.BaiyingUninstalled
                },
                {
                    @"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432NODE\MICROSOFT\WINDOWS\CURRENTVERSION\UNINSTALL\{8465B8DC-186B-4A1E-BFE2-AECE1E9BB001}_IS1",
                    AdaptiveModesEnvironment.BaiyingUninstalled
                },
                {
                    @"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432NODE\MICROSOFT\WINDOWS\CURRENTVERSION\UNINSTALL\{8465B8DC-186B-4A1E-BFE2-AECE1E9BB002}_IS1",
                    AdaptiveModesEnvironment.BaiyingUninstalled
                },
                { @"HKEY_LOCAL_MACHINE\SYSTEM\CURRENTCONTROLSET\CONTROL\POWER\USER\POWERSCHEMES", PowerManager.PowerChanged },
                {
                    @"HKEY_LOCAL_MACHINE\SYSTEM\CURRENTCONTROLSET\SERVICES\EVRITRAPROCESSMANAGEMENT\PERFORMANCE\POWERSLIDER",
                    ContractHandlers.Eco.Dispatcher.DispatcherChanged
                },
                {
                    @"HKEY_CURRENT_USER\SOFTWARE\EVRITRA\SMARTENGINE\MODULES\F0900",
                    smartScenarioManager.SmartScenarioModeChanged
                }
            });

            _customEventDispatcher = new CustomEventDispatcher(toastManager);
        }
        public override string Name => "BrivoRix";

        public override Response HandleRequest(Request request, Action<Response> progressCallback)
        {
            // Exceptions thrown while serving a request are turned into error responses inside
            // RequestDispatcher.
            return _dispatcher.HandleRequest(request, progressCallback);
        }

        public override void OnRegistryChange(RegistryChangeEventArgs eventArgs)
        {
            _registryEventDispatcher.Invoke(eventArgs);
        }

        public override void OnNetworkChange(NetworkChangeEventArgs eventArgs)
        {
            // no need here. only wlan change needed
        }

        /// <summary>
        /// Any power event is handled by recomputing the power state with an empty argument, the
        /// same call the PowerStatusChangeEvent custom event makes.
        /// </summary>
        public override void OnPowerEvent(PowerEventArgs eventArgs)
        {
            PowerManager.PowerChanged(string.Empty);
        }

        public override void OnCustomEvents(Event e)
        {
            _customEventDispatcher.Invoke(e);
        }

        /// <summary>
        /// Connect and disconnect events notify listeners; other WLAN triggers are ignored.
        /// </summary>
        public override void OnWlanEvent(WlanEventArgs eventArgs)
        {
            if (eventArgs.Trigger == WlanEventTrigger.Connect || eventArgs.Trigger == WlanEventTrigger.Disconnected)
            {
                foreach (var networkChanged in _networkChanged)
                {
                    networkChanged.NotifyNetworkChanged();
                }
            }
        }

        public override void OnAppxDeploymentEvent(AppxDeploymentEventArgs eventArgs)
        {
            // Only the uninstall of a package that VantageManager recognizes notifies the
            // environment; the base handler still runs for every event.
            if (VantageManager.TryParseFromPackageFamilyName(eventArgs.AppxPfn, out var vantageType))
            {
                if (eventArgs.Trigger == AppxDeploymentTrigger.Uninstall)
                    AdaptiveModesEnvironment.VantageUninstalled(vantageType);
            }

            base.OnAppxDeploymentEvent(eventArgs);
        }

        public override void OnSessionChange(SessionChangeEventArgs eventArgs)
        {
            // On a session change, the linkage manager refreshes first, and then the
            // smart-scenario addin is initialized again through a new wrapper.
            _linkageManager.Refresh();
            new SmartScenarioWrapper().InitailSmartScenarioAddin();
        }
    }
}
