using System.Runtime.InteropServices;

namespace ThinkKBDAddin.Entry
{
    /// <summary>
    /// One entry of the driver's VOIP app list (LFPGEVOIPSUPPORTAPPLIST); no export binds it yet.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct VoipInfo
    {
    }
}
