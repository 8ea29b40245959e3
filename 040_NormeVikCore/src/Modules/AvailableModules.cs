/*
 * Registry of the diagnostic modules. Each read of GetAvailableModules builds a new list holding
 * fresh instances of the sixteen modules in the order written here, so callers can reorder or
 * mutate the list without affecting other callers.
 */
using System.Collections.Generic;
using NormeVik.Core;

namespace NormeVik.Core.Modules
{
    public static class AvailableModules
    {
        public static List<BaseModule> GetAvailableModules
        {
            get { return new List<BaseModule>
            {
                new AudioControllerModule(),
                new BatteryModule(),
                new BluetoothModule(),
                new CPUModule(),
                new FanModule(),
                new WirelessModule(),
                new StorageModule(),
                new DisplayModule(),
                new DisplayInterfaceModule(),
                new VideoCardModule(),
                new WiredEthernetModule(),
                new SensorsModule(),
                new RaidModule(),
                new MotherboardModule(),
                new MemoryModule(),
                new SimCardModule()
            }; }
        }
    }
}
