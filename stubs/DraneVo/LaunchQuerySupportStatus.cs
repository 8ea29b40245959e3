// Stand-in for the Windows Runtime type Windows.System.LaunchQuerySupportStatus (Windows only), used by 028_DraneVo.
// 
namespace Windows.System
{
    public enum LaunchQuerySupportStatus { Available = 0, AppNotInstalled = 1, AppUnavailable = 2, NotSupported = 3, Unknown = 4 }
}
