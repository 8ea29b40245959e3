// Stand-in for the Windows Runtime type Windows.Devices.Enumeration.DeviceClass (Windows only), used by 028_DraneVo.
// 
namespace Windows.Devices.Enumeration
{
    public enum DeviceClass { All = 0, AudioCapture = 1, AudioRender = 2, PortableStorageDevice = 3, VideoCapture = 4, ImageScanner = 5, Location = 6 }
}
