using System;

namespace Evritra.LdeApi.Marshal.Core.Interfaces
{
    /// <summary>
    /// Managed view of the native device scanner. Scan and probe take the module ids as a string
    /// and report through the registered callbacks.
    /// </summary>
    public interface IDeviceApi : IApiHandler, IDisposable
    {
        void ScanDevices(string modulesIds);
        void ProbeDevices(string modulesIds);

        void RegisterOnModuleDeviceScan(Action<string, IntPtr> onModuleDeviceScanDelegate, IntPtr ffiContext);
        void RegisterOnModuleDeviceProbeFinished(Action<string, IntPtr> onModuleDeviceProbeFinishedDelegate, IntPtr ffiContext);
        void RegisterOnProbeDevicesFinished(Action<IntPtr> onProbeDevicesFinishedDelegate, IntPtr ffiContext);
        void RegisterOnDevicesScanFinished(Action<IntPtr> onDevicesScanFinishedDelegate, IntPtr ffiContext);
    }
}
