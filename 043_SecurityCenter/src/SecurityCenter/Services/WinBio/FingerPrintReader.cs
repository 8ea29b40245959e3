using SecurityCenter.WinBio;
using SecurityCenter.WinBio.WinBioWrapper.Types;

namespace SecurityCenter.Services.WinBio
{
    /// <summary>
    /// Fingerprint sign-in state of the signed-in user.
    /// </summary>
    class FingerPrintReader
    {
        public bool? GetStatus()
        {
            return WinBioAgent.IsEnrolled(WINBIO_BIOMETRIC_TYPE.WINBIO_TYPE_FINGERPRINT);
        }
    }
}
