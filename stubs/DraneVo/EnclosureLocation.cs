// Stand-in for the Windows Runtime type Windows.Devices.Enumeration.EnclosureLocation (Windows only), used by 028_DraneVo.
// 
namespace Windows.Devices.Enumeration
{
    public sealed class EnclosureLocation
    {
        public Panel Panel { get; set; }
    }
}
