// Stand-in for the Windows Runtime type Windows.System.LaunchQuerySupportType (Windows only), used by 028_DraneVo.
// 
namespace Windows.System
{
    public enum LaunchQuerySupportType { Uri = 0, UriForResults = 1 }
}
