using System;

namespace RenveVel.Services
{
    /// <summary>
    /// Carries the State value before and after a change.
    /// </summary>
    public class LocationServiceStateChangedEventArgs : EventArgs
    {
        public LocationServiceStateChangedEventArgs(LocationServiceState oldValue, LocationServiceState newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public LocationServiceState OldValue { get; private set; }

        public LocationServiceState NewValue { get; private set; }
    }
}
