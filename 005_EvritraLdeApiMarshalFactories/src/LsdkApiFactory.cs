/*
 * Creates a new LsdkApi on every call and returns it as an ILsdkApi, with nothing cached.
 */
using Evritra.LdeApi.Marshal.Core.Interfaces;
using Evritra.LdeApi.Marshal.Lde;

namespace Evritra.LdeApi.Marshal.Factories 
{
    public static class LsdkApiFactory
    {
        public static ILsdkApi CreateLsdkApi()
        {
            return new LsdkApi();
        }
    }
}
