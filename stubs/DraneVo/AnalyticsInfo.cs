// Stand-in for the Windows Runtime type Windows.System.Profile.AnalyticsInfo (Windows only), used by 028_DraneVo.
// VersionInfo.DeviceFamilyVersion packs this OS's version as Windows does (major.minor.build.revision in 16-bit fields).
namespace Windows.System.Profile
{
    public static class AnalyticsInfo
    {
        public static AnalyticsVersionInfo VersionInfo { get; } = new AnalyticsVersionInfo();
    }
}
