/*
 * Contract for reading and observing location service state, and for checking an OS requirement.
 */
using System;

namespace RenveVel.Services
{
    public interface ILocationServiceStateAgent
    {
        event EventHandler<LocationServiceStateChangedEventArgs> LocationServiceStateChanged;

        LocationServiceState GetLocationServiceState();

        bool IsWindowsOSRequired();
    }
}
