using System;

namespace Evritra.LdeApi.Marshal.Core.Interfaces
{
    /// <summary>
    /// Managed view of the native system-info instance; it is only created, handed on by its
    /// handle and released.
    /// </summary>
    public interface ISystemInfoApi : IApiHandler, IDisposable
    {
    }
}
