// Stand-in for the Windows Runtime type Windows.Security.Cryptography.Core.HashAlgorithmNames (Windows only), used by 028_DraneVo.
// 
namespace Windows.Security.Cryptography.Core
{
    public static class HashAlgorithmNames
    {
        public static string Sha256 => "SHA256";
    }
}
