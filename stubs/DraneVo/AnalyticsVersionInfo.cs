// Stand-in for the Windows Runtime type Windows.System.Profile.AnalyticsVersionInfo (Windows only), used by 028_DraneVo.
// 
namespace Windows.System.Profile
{
    public sealed class AnalyticsVersionInfo
    {
        public string DeviceFamily => "Windows.Desktop";

        public string DeviceFamilyVersion
        {
            get
            {
                var v = global::System.Environment.OSVersion.Version;
                ulong packed = ((ulong)(ushort)v.Major << 48) | ((ulong)(ushort)v.Minor << 32) | ((ulong)(ushort)v.Build << 16) | (ushort)global::System.Math.Max(v.Revision, 0);
                return packed.ToString();
            }
        }
    }
}
