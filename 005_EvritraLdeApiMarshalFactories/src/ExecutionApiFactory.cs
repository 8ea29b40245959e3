/*
 * Creates an ExecutionApi on each call and passes the caller's IConfigIniApi to its constructor,
 * so the caller must have one first, such as from ConfigIniApiFactory.
 */
using Evritra.LdeApi.Marshal.Core.Interfaces;
using Evritra.LdeApi.Marshal.Lde;

namespace Evritra.LdeApi.Marshal.Factories
{
    public static class ExecutionApiFactory
    {
        public static IExecutionApi CreateExecutionApi(IConfigIniApi configIniApi)
        {
            return new ExecutionApi(configIniApi);
        }
    }
}
