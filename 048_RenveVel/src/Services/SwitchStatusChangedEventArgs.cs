using System;

namespace RenveVel.Services
{
    /// <summary>
    /// Carries the SwitchStatus value before and after a change.
    /// </summary>
    public class SwitchStatusChangedEventArgs : EventArgs
    {
        public SwitchStatusChangedEventArgs(bool oldValue, bool newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public bool OldValue { get; private set; }

        public bool NewValue { get; private set; }
    }
}
