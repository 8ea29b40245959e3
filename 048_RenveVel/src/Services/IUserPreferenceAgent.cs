/*
 * Contract for a boolean user preference that can be read, set and observed, plus a has-ever-used
 * flag.
 */
using System;
using RenveVel.Utilities;

namespace RenveVel.Services
{
    public interface IUserPreferenceAgent
    {
        event EventHandler<UserPreferenceEventArgs> UserPreferenceChanged;

        bool GetHasEverUsed();

        bool GetUserPreference();

        void SetUserPreference(bool preference);
    }
}
