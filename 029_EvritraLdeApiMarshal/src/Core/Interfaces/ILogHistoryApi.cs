using System;

namespace Evritra.LdeApi.Marshal.Core.Interfaces
{
    /// <summary>
    /// Managed view of the native log history store. The history itself comes back through the
    /// RegisterOnGetLogHistory callback.
    /// </summary>
    public interface ILogHistoryApi : IApiHandler, IDisposable
    {
        void UpdateLogPath(string newPath);
        string GetLogPath();
        void GetLogHistory();

        void RegisterOnGetLogHistory(Action<string, IntPtr> onGetLogHistoryDelegate, IntPtr ffiContext);
    }
}
