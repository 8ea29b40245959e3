using System;
using System.Runtime.InteropServices;
using System.Security;

namespace Telrevex.Util
{
    public static class SecureStringHelper
    {
        public static string ToPlainString(SecureString secure)
        {
            if (secure == null)
                return null;
            IntPtr ptr = Marshal.SecureStringToGlobalAllocUnicode(secure);
            try
            {
                return Marshal.PtrToStringUni(ptr);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(ptr);
            }
        }
    }
}
