// Stand-in for the Windows Runtime type Windows.Devices.Enumeration.Panel (Windows only), used by 028_DraneVo.
// 
namespace Windows.Devices.Enumeration
{
    public enum Panel { Unknown = 0, Front = 1, Back = 2, Top = 3, Bottom = 4, Left = 5, Right = 6 }
}
