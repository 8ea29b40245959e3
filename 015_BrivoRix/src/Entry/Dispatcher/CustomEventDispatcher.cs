/*
 * Routes custom host events by name to handlers. A power-status change triggers a power recompute,
 * and a messaging notification is deserialized from JSON and passed to ToastManager. Events with
 * any other name are logged and dropped.
 */
using System;
using System.Collections.Generic;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.EventHub.EventArgs;
using Evritra.VantageService.Utilities.LogUtil;
using BrivoRix.Common;
using BrivoRix.ContractHandlers.Eco;
using BrivoRix.PayloadTypes.V2;
using SerializationExtension = Evritra.VantageService.Utilities.SerializeUtil.Serialization<BrivoRix.PayloadTypes.V2.MessagingNotification>;

namespace BrivoRix.Entry.Dispatcher
{
    public class CustomEventDispatcher
    {
        public CustomEventDispatcher(ToastManager toastManager)
        {
            _toastManager = toastManager;

            _executors = new Dictionary<string, Action<string>>
            {
                { "PowerStatusChangeEvent", OnPowerStatusChange },
                { "BrivoRix_MessagingNotification", OnMessagingNotification }
            };
        }

        public void Invoke(Event customEvent)
        {
            // The lookup uses the dictionary's default, case-sensitive comparer, so event names
            // must match exactly.
            if (!_executors.ContainsKey(customEvent.Name))
            {
                Logger.Info(customEvent.Name + " is not supported.");
                return;
            }

            _executors[customEvent.Name].Invoke(customEvent.EventArgs);
        }

        private void OnPowerStatusChange(string args)
        {
            // The event arguments are ignored.
            PowerManager.PowerChanged(string.Empty);
        }

        private void OnMessagingNotification(string args)
        {
            var messagingNotification = SerializationExtension.FromJson(args);
            
            _toastManager.Process(messagingNotification);
        }

        private readonly Dictionary<string, Action<string>> _executors;

        private readonly ToastManager _toastManager;
    }
}
