// Stand-in for PlatformInterface.IntelInterfaceClient, the wrapper of Intel's graphics control libraries
// (IGCL, or the older CUI) that sets a display's colour temperature. No Intel graphics driver exists here:
// Initialize reports that neither library loaded, so the eye-care code treats the driver as unsupported.
namespace PlatformInterface
{
    public class IntelInterfaceClient
    {
        /// <summary>0: IGCL ready; 1: CUI ready; anything else: no Intel driver interface.</summary>
        public int Initialize()
        {
            return -1;
        }

        public void UnInitialize()
        {
        }

        /// <summary>Kelvin; -1 when it can't be read.</summary>
        public double GetColorTemperature()
        {
            return -1;
        }

        public int SetColorTemperature(int colorTemperature, int currentColorTemperature)
        {
            return -1;
        }
    }
}
