/*
 * Creates a new DeviceApi on every call, exposed to callers only through IDeviceApi.
 */
using Evritra.LdeApi.Marshal.Core.Interfaces;
using Evritra.LdeApi.Marshal.Lde;

namespace Evritra.LdeApi.Marshal.Factories
{
    public static class DeviceApiFactory
    {
        public static IDeviceApi CreateDeviceApi()
        {
            return new DeviceApi();
        }
    }
}
