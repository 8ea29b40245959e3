/*
 * Contract to get and set a boolean switch status, with a change event.
 */
using System;

namespace RenveVel.Services
{
    public interface ISwitchStatusAgent
    {
        event EventHandler<SwitchStatusChangedEventArgs> SwitchStatusChanged;

        bool GetSwitchStatus();

        bool SetSwitchStatus(bool isEnable);
    }
}
