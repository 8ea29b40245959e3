using System;

namespace RenveVel.Services
{
    /// <summary>
    /// Carries the Enabled value before and after a change.
    /// </summary>
    public class EnabledEventArgs : EventArgs
    {
        public EnabledEventArgs(bool oldValue, bool newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public bool OldValue { get; private set; }

        public bool NewValue { get; private set; }
    }
}
