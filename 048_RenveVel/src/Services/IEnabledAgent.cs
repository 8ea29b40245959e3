/*
 * Contract for reading an enabled flag and observing its changes.
 */
using SecurityCenter;
using System;

namespace RenveVel.Services
{
    public interface IEnabledAgent
    {
        event EventHandler<EnabledEventArgs> EnabledChanged;

        bool GetEnabled();
    }
}
