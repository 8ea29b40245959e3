using System;
using Evritra.VantageService.Utilities.Contract;
using BrivoRix.Common;
using BrivoRix.PayloadTypes;

namespace BrivoRix.ContractHandlers.Eco
{
    /// <summary>
    /// Contract "AdaptiveModes.Eco": reads and sets the Windows power mode and, where present, the
    /// dispatcher mode.
    /// </summary>
    public class EcoContract : BaseContract
    {
        private readonly IPowerManager _powerManager;
        private readonly IDispatcher _dispatcher;

        public EcoContract(IPowerManager powerManager, IDispatcher dispatcher) : base(AdaptiveMode.Eco)
        {
            _powerManager = powerManager;
            _dispatcher = dispatcher;

            Register("Get-States", GetStates);

            Register("Set-States", SetStates);
        }

        public Response GetStates(string payload, string clientId, Action<Response> action, ref bool stopDefaultScan)
        {
            var result = new ModeStates { PowerMode = _powerManager.GetPowerMode() };
            if (_dispatcher.IsAvailable())
            {
                result.DispatcherMode = _dispatcher.GetPowerMode();
                result.IsCreatorSupported = _dispatcher.IsCreatorSupported();
                result.IsAITurboSupported = _dispatcher.IsAITurboSupported();
            }

            return new Response { Payload = result.ToJson() };
        }

        public Response SetStates(string payload, string clientId, Action<Response> action, ref bool stopDefaultScan)
        {
            var request = SetPowerModeRequest.FromJson(payload);
            var done = true;
            if (request?.PowerMode != null)
            {
                done = _powerManager.SetPowerMode(request.PowerMode.Value);
            }

            if (request?.DispatcherMode != null)
            {
                done &= _dispatcher.SetPowerMode(request.DispatcherMode.Value);
            }

            return done
                ? GetStates(payload, clientId, action, ref stopDefaultScan)
                : new Response { ErrorCode = 1, ErrorDesc = "power mode not set", Type = ResponseType.Success };
        }
    }
}
