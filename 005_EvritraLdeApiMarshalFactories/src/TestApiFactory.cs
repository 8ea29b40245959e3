/*
 * Creates a new TestApi on every call and returns it as an ITestApi, with nothing cached.
 */
using Evritra.LdeApi.Marshal.Core.Interfaces;
using Evritra.LdeApi.Marshal.Lde;

namespace Evritra.LdeApi.Marshal.Factories
{
    public static class TestApiFactory
    {
        public static ITestApi CreateTestApi()
        {
            return new TestApi();
        }
    }
}
