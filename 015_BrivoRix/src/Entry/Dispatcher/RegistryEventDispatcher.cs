/*
 * Calls the handler registered for a changed registry key, passing the key's new value, and
 * ignores keys that have no handler.
 */
using System;
using System.Collections.Generic;
using Evritra.VantageService.Utilities.EventHub.EventArgs;

namespace BrivoRix.Entry.Dispatcher
{
    public class RegistryEventDispatcher
    {
        public RegistryEventDispatcher(IDictionary<string, Action<string>> funcs)
        {
            Funcs = funcs;
        }

        private IDictionary<string, Action<string>> Funcs { get; set; }

        public void Invoke(RegistryChangeEventArgs eventArgs)
        {
            // Upper-casing the path makes the match case-insensitive, provided every key in the
            // dictionary is itself upper case.
            var keyPath = eventArgs.KeyPath.ToUpperInvariant();
            if (Funcs.ContainsKey(keyPath))
            {
                Funcs[keyPath].Invoke(eventArgs.NewValue);
            }
        }
    }
}
