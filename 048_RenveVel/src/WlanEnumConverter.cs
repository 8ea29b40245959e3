/*
 * Converts raw WLAN uint codes into the payload enums AuthenticationAlgorithm and CipherAlgorithm.
 */
using System;
using RenveVel.PayloadTypes;

namespace RenveVel
{
    public static class WlanEnumConverter
    {
        public static AuthenticationAlgorithm ToAuthenticationAlgorithm(this uint authenticationAlgorithm)
        {
            // 0x80000000 and uint.MaxValue would turn negative as int, so they are mapped by name
            // first.
            if (authenticationAlgorithm == 0x80000000u)
            {
                return AuthenticationAlgorithm.IHV_START;
            }

            if (authenticationAlgorithm == uint.MaxValue)
            {
                return AuthenticationAlgorithm.IHV_END;
            }

            try {
                // The enum cast does not check its value, so 7 becomes whichever member has the
                // value 7, and an unnamed number stays as it is. If the conversion throws, the
                // error is logged and Unknown is returned.
                return (AuthenticationAlgorithm)((int)authenticationAlgorithm);
            }
            catch(Exception e)  {
                Evritra.VantageService.Utilities.LogUtil.Logger.Error(e.Message);
                return AuthenticationAlgorithm.Unknown;
            }
        }

        public static CipherAlgorithm ToCipherAlgorithm(this uint cipherAlgorithm)
        {
            if (cipherAlgorithm == 0x80000000u)
            {
                return CipherAlgorithm.IHV_START;
            }

            if (cipherAlgorithm == uint.MaxValue)
            {
                return CipherAlgorithm.IHV_END;
            }

            try {
                // Same rules as above, except that a failure returns None.
                return (CipherAlgorithm)((int)cipherAlgorithm);
            }
            catch(Exception e)  {
                Evritra.VantageService.Utilities.LogUtil.Logger.Error(e.Message);
                return CipherAlgorithm.None;
            }
        }
    }
}
