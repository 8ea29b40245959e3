/*
 * Creates a new ModuleApi on every call and returns it as an IModuleApi, with nothing cached.
 */
using Evritra.LdeApi.Marshal.Core.Interfaces;
using Evritra.LdeApi.Marshal.Lde;

namespace Evritra.LdeApi.Marshal.Factories
{
    public static class ModuleApiFactory
    {
        public static IModuleApi CreateModuleApi()
        {
            return new ModuleApi();
        }
    }
}
