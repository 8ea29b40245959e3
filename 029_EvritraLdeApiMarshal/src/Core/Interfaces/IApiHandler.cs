using System;

namespace Evritra.LdeApi.Marshal.Core.Interfaces
{
    /// <summary>
    /// A wrapper of one native engine instance. ApiHandler is the raw native handle that other
    /// wrappers pass to the engine to join instances; it reads zero once the wrapper is disposed.
    /// </summary>
    public interface IApiHandler
    {
        IntPtr ApiHandler { get; }
    }
}
