/*
 * Creates a new ToolApi on every call and returns it as an IToolApi, with nothing cached.
 */
using Evritra.LdeApi.Marshal.Core.Interfaces;
using Evritra.LdeApi.Marshal.Lde;

namespace Evritra.LdeApi.Marshal.Factories
{
    public static class ToolApiFactory
    {
        public static IToolApi CreateToolApi()
        {
            return new ToolApi();
        }
    }
}
