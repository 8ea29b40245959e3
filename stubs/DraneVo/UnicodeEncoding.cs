// Stand-in for the Windows Runtime type Windows.Storage.Streams.UnicodeEncoding (Windows only), used by 028_DraneVo.
// 
namespace Windows.Storage.Streams
{
    public enum UnicodeEncoding { Utf8 = 0, Utf16LE = 1, Utf16BE = 2 }
}
