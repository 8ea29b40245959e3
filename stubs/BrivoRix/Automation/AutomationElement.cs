// Stand-in for System.Windows.Automation.AutomationElement (UI Automation client, Windows only; the
// Mono runtime has no UIAutomationClient). No desktop UI tree exists here: an element made from a
// window handle has no descendants and supports no control pattern.
using System;

namespace System.Windows.Automation
{
    public sealed class AutomationElement
    {
        public static readonly AutomationProperty ControlTypeProperty = new AutomationProperty("AutomationElementIdentifiers.ControlTypeProperty");

        public static readonly AutomationProperty AutomationIdProperty = new AutomationProperty("AutomationElementIdentifiers.AutomationIdProperty");

        private AutomationElement(IntPtr handle)
        {
            NativeWindowHandle = handle;
        }

        public IntPtr NativeWindowHandle { get; }

        public static AutomationElement FromHandle(IntPtr hwnd)
        {
            if (hwnd == IntPtr.Zero)
            {
                throw new ArgumentException("hwnd");
            }

            return new AutomationElement(hwnd);
        }

        public AutomationElement FindFirst(TreeScope scope, Condition condition)
        {
            return null;
        }

        public bool TryGetCurrentPattern(AutomationPattern pattern, out object patternObject)
        {
            patternObject = null;
            return false;
        }

        public void SetFocus()
        {
        }
    }
}
