/*
 * Handles requests that span all features. It reads and writes per-scenario feature configurations
 * through LinkageManager, and resets them. It can also report the current power mode. Through
 * ToastManager, it turns onboarding prompts on or off.
 */
using System;
using System.Linq;
using CommonLogger = Evritra.VantageService.Utilities.LogUtil.Logger;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Contract;
using BrivoRix.Common;
using BrivoRix.ContractHandlers.DistractingDomains;
using BrivoRix.ContractHandlers.Eco;
using BrivoRix.ContractHandlers.FocusTime;
using BrivoRix.ContractHandlers.Shield;
using BrivoRix.ContractHandlers.SsidFencing;
using BrivoRix.PayloadTypes;
using BrivoRix.PayloadTypes.V2;

namespace BrivoRix.ContractHandlers
{
    public class FeaturesContract : BaseContract
    {
        private readonly LinkageManager _linkage;
        private readonly IPowerManager _powerManager;
        private readonly IDispatcher _dispatcher;
        private readonly ToastManager _toastManager;

        public FeaturesContract(LinkageManager linkage, IPowerManager powerManager, IDispatcher dispatcher,
            ToastManager toastManager)
            : base(SmartModesFeature.All)
        {
            _linkage = linkage;
            _powerManager = powerManager;
            _dispatcher = dispatcher;
            _toastManager = toastManager;

            Register("Get-States", GetStates);

            Register("Set-States", SetStates);

            Register("Reset-States", ResetStates);

            Register("Enable-OnBoarding", EnableOnBoarding);

            Register("Disable-OnBoarding", DisableOnBoarding);
        }

        public Response GetStates(string payload, string clientId, Action<Response> action,
            ref bool stopDefaultScan)
        {
            // Each part of the reply is filled only when asked for, so a request with no scenarios
            // and IncludePowerMode false gets back an empty ModeStates.
            var request = PayloadTypes.V2.GetStatesRequest.FromJson(payload);
            var result = new ModeStates();
            if (request.Scenarios != null)
            {
                result.Configurations = _linkage.GetConfigurations(request.Scenarios);
            }

            if (request.IncludePowerMode)
            {
                // Only one of the two mode fields is set: DispatcherMode and its two support flags
                // when the dispatcher is available, otherwise PowerMode from the power manager.
                if (_dispatcher.IsAvailable())
                {
                    result.DispatcherMode = _dispatcher.GetPowerMode();
                    result.IsCreatorSupported = _dispatcher.IsCreatorSupported();
                    result.IsAITurboSupported = _dispatcher.IsAITurboSupported();
                }
                else
                {
                    result.PowerMode = _powerManager.GetPowerMode();
                }
            }

            return new Response { Payload = result.ToJson() };
        }

        public Response SetStates(string payload, string clientId, Action<Response> action,
            ref bool stopDefaultScan)
        {
            var request = SetConfigurationRequest.FromJson(payload);
            // The scenario and its configuration are passed to LinkageManager as they arrive; the
            // reply carries no payload.
            _linkage.SetScenarioConfiguration(request.Scenario, request.Configuration);

            // If users change any switches in the widget, 
            // stop any future on boarding prompts
            _toastManager.DisableOnBoarding();

            return new Response();
        }

        public Response ResetStates(string payload, string clientId, Action<Response> action, ref bool stopDefaultScan)
        {
            // The configurations after the reset are returned, so the client can show them without
            // sending Get-States.
            var result = new ModeStates
            {
                Configurations = _linkage.ResetConfigurations()
            };

            return new Response { Payload = result.ToJson() };
        }

        /// <summary>
        /// The handler is private, but Register receives it as a delegate, so requests can still
        /// reach it by name.
        /// </summary>
        private Response DisableOnBoarding(string payload, string clientId, Action<Response> progressCallback, ref bool stopDefaultScan)
        {
            _toastManager.DisableOnBoarding();
            return new Response();
        }

        private Response EnableOnBoarding(string payload, string clientId, Action<Response> progressCallback, ref bool stopDefaultScan)
        {
            _toastManager.EnableOnBoarding();

            return new Response();
        }
    }
}
