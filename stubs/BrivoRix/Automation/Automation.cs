// Stand-in for System.Windows.Automation.Automation (UI Automation client, Windows only): keeps the
// property-changed handlers registered on elements. Without a desktop UI tree here, no element
// ever raises a change.
using System.Collections.Generic;

namespace System.Windows.Automation
{
    public static class Automation
    {
        private static readonly List<KeyValuePair<AutomationElement, AutomationPropertyChangedEventHandler>> Handlers =
            new List<KeyValuePair<AutomationElement, AutomationPropertyChangedEventHandler>>();

        public static void AddAutomationPropertyChangedEventHandler(AutomationElement element, TreeScope scope,
            AutomationPropertyChangedEventHandler eventHandler, params AutomationProperty[] properties)
        {
            lock (Handlers)
            {
                Handlers.Add(new KeyValuePair<AutomationElement, AutomationPropertyChangedEventHandler>(element, eventHandler));
            }
        }

        public static void RemoveAllEventHandlers()
        {
            lock (Handlers)
            {
                Handlers.Clear();
            }
        }
    }
}
