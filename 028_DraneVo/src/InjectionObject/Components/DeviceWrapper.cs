/*
 * Wraps the Windows access information for one device class as a COM-visible event source. The
 * static factory asks Windows for that information and returns null if none comes back. Otherwise
 * it builds a wrapper whose constructor subscribes to AccessChanged, so each later change reaches
 * script as an accesschanged event carrying the new status as JSON.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using WidgetShared.Utilities;
using System.Runtime.InteropServices;

using Windows.Devices.Enumeration;
using Windows.Foundation;

namespace DraneVo.InjectionObject.Components
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    public class DeviceWrapper : EventListener
    {
        private DeviceAccessInformation _deviceAccessInformation;

        internal DeviceWrapper(DeviceAccessInformation deviceAccessInformation, IVantageUiDispatcher dispatcher) : base(dispatcher)
        {
            _deviceAccessInformation = deviceAccessInformation;
            _deviceAccessInformation.AccessChanged += OnAccessChanged;
        }

        internal static DeviceWrapper CreateFromDeviceClass(int deviceClass, IVantageUiDispatcher dispatcher)
        {
            var deviceAccessInformation = DeviceAccessInformation.CreateFromDeviceClass((DeviceClass)deviceClass);
            if (deviceAccessInformation == null)
            {
                return null;
            }
            return new DeviceWrapper(deviceAccessInformation, dispatcher);
        }

        internal void OnAccessChanged(DeviceAccessInformation sender, DeviceAccessChangedEventArgs arg)
        {
            DispatchEvent("accesschanged", SerializeUtil.ToJson(new { status = arg.Status }));
        }
    }
}
