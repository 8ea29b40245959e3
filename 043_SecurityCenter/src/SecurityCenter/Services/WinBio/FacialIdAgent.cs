using SecurityCenter.WinBio;
using SecurityCenter.WinBio.WinBioWrapper.Types;

namespace SecurityCenter.Services.WinBio
{
    /// <summary>
    /// Face sign-in state of the signed-in user.
    /// </summary>
    class FacialIdAgent
    {
        public bool? GetStatus()
        {
            return WinBioAgent.IsEnrolled(WINBIO_BIOMETRIC_TYPE.WINBIO_TYPE_FACIAL_FEATURES);
        }
    }
}
