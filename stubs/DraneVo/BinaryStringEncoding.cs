// Stand-in for the Windows Runtime type Windows.Security.Cryptography.BinaryStringEncoding (Windows only), used by 028_DraneVo.
// 
namespace Windows.Security.Cryptography
{
    public enum BinaryStringEncoding { Utf8 = 0, Utf16LE = 1, Utf16BE = 2 }
}
