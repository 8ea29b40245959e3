using System;

namespace RenveVel.Services
{
    /// <summary>
    /// Carries the Policy value before and after a change.
    /// </summary>
    public class PolicyEventArgs : EventArgs
    {
        public PolicyEventArgs(bool oldValue, bool newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public bool OldValue { get; private set; }

        public bool NewValue { get; private set; }
    }
}
