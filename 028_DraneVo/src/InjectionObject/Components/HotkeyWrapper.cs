/*
 * Bridges key-down notifications from script into .NET: a COM caller passes a JSON string to
 * OnKeyDown, which parses it into VantageKeyEventArgs and raises KeyDown.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using System;
using System.Runtime.InteropServices;

namespace DraneVo.InjectionObject.Components
{
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class HotkeyWrapper
    {
        public class VantageKeyEventArgs : Serialization<VantageKeyEventArgs>
        {
            public VantageKeyEventArgs() { }

            public string Key { get; set; }

            public int KeyCode { get; set; }

            public bool CtrlKey { get; set; }

            public bool AltKey { get; set; }

            public bool ShiftKey { get; set; }
        }

        public void OnKeyDown(string args)
        {
            // The null-conditional skips the whole call, FromJson included, when nothing is
            // subscribed, so the JSON is then never parsed.
            KeyDown?.Invoke(this, VantageKeyEventArgs.FromJson(args));
        }

        /// <summary>
        /// Internal, so only code in this assembly can subscribe; COM callers can only trigger it
        /// through OnKeyDown.
        /// </summary>
        internal event EventHandler<VantageKeyEventArgs> KeyDown;
    }
}
