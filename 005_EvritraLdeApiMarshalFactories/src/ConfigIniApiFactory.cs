/*
 * Creates a new ConfigIniApi on each call and returns it as IConfigIniApi, with nothing cached.
 */
using Evritra.LdeApi.Marshal.Core.Interfaces;
using Evritra.LdeApi.Marshal.Lde;

namespace Evritra.LdeApi.Marshal.Factories
{
    public class ConfigIniApiFactory
    {
        public static IConfigIniApi CreateConfigIniApi()
        {
            return new ConfigIniApi();
        }
    }
}
