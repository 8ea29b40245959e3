// Stand-in for PlatformInterface.CVGADriverAttributes, which asks the installed graphics drivers whether a
// colour-temperature interface is available. No such driver exists here.
namespace PlatformInterface
{
    public class CVGADriverAttributes
    {
        public bool GetVGADriverAvailable()
        {
            return false;
        }
    }
}
