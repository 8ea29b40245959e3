// Stand-in for the Windows Runtime type Windows.Devices.Enumeration.Pnp.PnpObjectType (Windows only), used by 028_DraneVo.
// 
namespace Windows.Devices.Enumeration.Pnp
{
    public enum PnpObjectType { Unknown = 0, DeviceInterface = 1, DeviceContainer = 2, Device = 3, DeviceInterfaceClass = 4 }
}
