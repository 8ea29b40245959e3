/*
 * Returns a new LogHistoryApi on every call, typed as ILogHistoryApi, so calls never share an
 * instance.
 */
using Evritra.LdeApi.Marshal.Core.Interfaces;
using Evritra.LdeApi.Marshal.Lde;

namespace Evritra.LdeApi.Marshal.Factories
{
    public static class LogHistoryApiFactory
    {
        public static ILogHistoryApi CreateLogHistoryApi()
        {
            return new LogHistoryApi();
        }
    }
}
