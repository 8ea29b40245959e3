// Stand-in for PlatformInterface.ADLInterfaceClient, the wrapper of AMD's display library (ADL) that sets a
// display's colour temperature. No AMD graphics driver exists here: Initialize fails.
namespace PlatformInterface
{
    public class ADLInterfaceClient
    {
        /// <summary>0 when ADL loaded.</summary>
        public int Initialize()
        {
            return -1;
        }

        public void UnInitialize()
        {
        }

        /// <summary>True when the driver is recent enough for colour temperature.</summary>
        public bool CheckDriverVersion()
        {
            return false;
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
