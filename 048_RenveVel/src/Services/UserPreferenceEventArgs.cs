using System;

namespace RenveVel.Services
{
    /// <summary>
    /// Carries the UserPreference value before and after a change.
    /// </summary>
    public class UserPreferenceEventArgs : EventArgs
    {
        public UserPreferenceEventArgs(bool oldValue, bool newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public bool OldValue { get; private set; }

        public bool NewValue { get; private set; }
    }
}
