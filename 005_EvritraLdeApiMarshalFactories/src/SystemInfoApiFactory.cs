/*
 * Returns a newly built SystemInfoApi on every call, typed as ISystemInfoApi, so calls never share
 * an instance.
 */
using Evritra.LdeApi.Marshal.Core.Interfaces;
using Evritra.LdeApi.Marshal.Lde;

namespace Evritra.LdeApi.Marshal.Factories
{
    public static class SystemInfoApiFactory
    {
        public static ISystemInfoApi CreateSystemInfoApi()
        {
            return new SystemInfoApi();
        }
    }
}
