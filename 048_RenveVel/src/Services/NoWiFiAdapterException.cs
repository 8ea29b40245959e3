using System;

namespace RenveVel.Services
{
    /// <summary>
    /// Thrown by a scan when the machine reports no Wi-Fi adapter.
    /// </summary>
    public class NoWiFiAdapterException : Exception
    {
        public NoWiFiAdapterException() : base("No Wi-Fi adapter is found")
        {
        }
    }
}
