/*
 * Raises NetworkChanged with a string argument and exposes the last known availability.
 */
using System;

namespace DraneVo.Features.Network
{
    public interface INetworkMonitorService
    {
        event EventHandler<string> NetworkChanged;
        bool LastNetworkAvailable { get; }
    }
}
