// Stand-in for the Windows Runtime type Windows.System.LauncherOptions (Windows only), used by 028_DraneVo.
// 
namespace Windows.System
{
    public sealed class LauncherOptions
    {
        public string TargetApplicationPackageFamilyName { get; set; }
    }
}
