using System;

namespace Evritra.LdeApi.Marshal.Core.Interfaces
{
    /// <summary>
    /// Managed view of the native configuration (ini) instance; parse errors come back through the
    /// registered callback.
    /// </summary>
    public interface IConfigIniApi : IApiHandler, IDisposable
    {
        void RegisterOnParseError(Action<string, IntPtr> onError, IntPtr ffiContext);
    }
}
