using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.LogUtil;
using Evritra.VantageService.Utilities.SerializeUtil;
using System;
using WidgetShared.Model;

namespace WidgetShared.Utilities
{
    /// <summary>
    /// Answers the requests that the widget add-in sends to the running widget host (through
    /// WidgetHostRpcHelper): host-control commands (Quit, ReloadUI) and the add-in's events
    /// (contract WidgetHost.CustomerEvent, the command being the event name), each passed to the
    /// handler the widget window registered, on the window's thread when a dispatcher is set.
    /// </summary>
    public class WidgetHostContracthandler
    {
        // Event names the add-in forwards: its messaging notification, the session unlock
        // trigger, and the Vantage theme change (payload {"mode": "system" | "dark" | "light"}).
        public const string MessagingNotificationEvent = "BatteryWidgetAddin_MessagingNotification";
        public const string SessionUnlockEvent = "SessionUnlock";
        public const string VantageThemeChangedEvent = "BatteryWidgetAddin_VantageThemeChanged";

        public static WidgetHostContracthandler Instance { get; } = new WidgetHostContracthandler();

        private Action<string> _vantageThemeChangedHandler;
        private Action<string> _messagingNotificationHandler;
        private Action<string> _sessionUnlockHandler;
        private Action _reloadUiHandler;
        private Action _quitHandler;

        private WidgetHostContracthandler()
        {
        }

        /// <summary>
        /// Runs the handlers on the widget window's thread; without it they run on the caller's.
        /// </summary>
        public IVantageUiDispatcher UiDispatcher { get; set; }

        public void RegisterVantageThemeChanagedHandler(Action<string> handler) => _vantageThemeChangedHandler = handler;

        public void RegisterMessagingNotificationEventHandler(Action<string> handler) => _messagingNotificationHandler = handler;

        public void RegisterSessionUnlockHandler(Action<string> handler) => _sessionUnlockHandler = handler;

        public void RegisterReloadUIHandler(Action handler) => _reloadUiHandler = handler;

        public void RegisterQuitHandler(Action handler) => _quitHandler = handler;

        /// <summary>
        /// ErrorCode 0 when a handler took the request; -1 for an unknown contract or command, or
        /// one that no handler is registered for.
        /// </summary>
        public Response Handle(Request request)
        {
            Action action = null;
            if(request?.Contract == AddinConstant.ContractForHostControl)
            {
                if(request.Command == AddinConstant.QuitKey && _quitHandler != null)
                {
                    action = _quitHandler;
                }
                else if(request.Command == AddinConstant.ReloadUIKey && _reloadUiHandler != null)
                {
                    action = _reloadUiHandler;
                }
            }
            else if(request?.Contract == AddinConstant.ContractForCustomerEvent)
            {
                var handler = FindEventHandler(request.Command);
                if(handler != null)
                {
                    action = () => handler(request.Payload);
                }
            }

            if(action == null)
            {
                LogUtil.Logger.Warn("Widget host has no handler for " + request?.Contract + "-" + request?.Command);
                return new Response { Type = ResponseType.Immediate, ErrorCode = -1, ErrorDesc = "Not supported" };
            }

            try
            {
                if(UiDispatcher != null)
                {
                    UiDispatcher.Run(() => action());
                }
                else
                {
                    action();
                }
            }
            catch(Exception e)
            {
                LogUtil.Logger.Error("Widget host handling " + request.Contract + "-" + request.Command + " failed: " + e.Message);
                return new Response { Type = ResponseType.Immediate, ErrorCode = -1, ErrorDesc = e.Message };
            }

            return new Response { Type = ResponseType.Immediate, ErrorCode = 0, ErrorDesc = "Succeed" };
        }

        private Action<string> FindEventHandler(string eventName)
        {
            switch(eventName)
            {
                case MessagingNotificationEvent:
                    return _messagingNotificationHandler;
                case SessionUnlockEvent:
                    return _sessionUnlockHandler;
                case VantageThemeChangedEvent:
                    // The mode is kept, so the theme preference can be read when the system
                    // theme changes later.
                    var handler = _vantageThemeChangedHandler;
                    return handler == null ? null : (Action<string>)(payload =>
                    {
                        var mode = string.IsNullOrEmpty(payload) ? null : Serialization<VantageThemeChangedParam>.FromJson(payload)?.Mode;
                        if(!string.IsNullOrEmpty(mode))
                        {
                            new LocalSettingsManager().WriteCurrentUser(AddinConstant.VantageThemeModeKey, mode);
                        }
                        handler(payload);
                    });
                default:
                    return null;
            }
        }
    }
}
