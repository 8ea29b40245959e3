/*
 * Maps command names to handlers and names the contract after a mode or feature, e.g.
 * "AdaptiveModes.All". Subclasses call Register in their constructors, and HandleCommand looks up
 * the command and forwards the call, ref flag included, to its handler.
 */
using Evritra.VantageService.Utilities.Contract;
using System;
using System.Collections.Generic;

namespace BrivoRix.ContractHandlers
{
    public abstract class BaseContract : IBaseContract
    {
        private readonly Dictionary<string, CommandHandler> _commandHandlerMap = new Dictionary<string, CommandHandler>();

        public BaseContract(Common.AdaptiveMode mode)
        {
            Name = $"AdaptiveModes.{mode}";
        }

        public BaseContract(Common.SmartModesFeature feature)
        {
            Name = $"SmartModes.{feature}";
        }

        public string Name { get; }

        public Response HandleCommand(string command, string payload, string clientId, Action<Response> progressCallback, ref bool stopDefaultScan)
        {
            // An unknown command gets ErrorCode 404, while Type is still Success.
            if (!_commandHandlerMap.ContainsKey(command))
            {
                return new Response()
                { ErrorCode = 404, ErrorDesc = command + " is not supported.", Type = ResponseType.Success };
            }

            // If a null handler was registered for the command, this returns null.
            return _commandHandlerMap[command]?.Invoke(payload, clientId, progressCallback, ref stopDefaultScan);
        }

        protected void Register(string command, CommandHandler handler)
        {
            // Dictionary.Add throws ArgumentException if the same command is registered twice.
            _commandHandlerMap.Add(command, handler);
        }
    }
}
