// Stand-in for the Windows Runtime type Windows.Security.Cryptography.CryptographicBuffer (Windows only), used by 028_DraneVo.
// Conversions between strings, base64, hex and buffers.
using System;
using System.Text;
using Windows.Storage.Streams;

namespace Windows.Security.Cryptography
{
    public static class CryptographicBuffer
    {
        private static Encoding Encoding(BinaryStringEncoding encoding) =>
            encoding == BinaryStringEncoding.Utf8 ? global::System.Text.Encoding.UTF8
            : encoding == BinaryStringEncoding.Utf16LE ? global::System.Text.Encoding.Unicode : global::System.Text.Encoding.BigEndianUnicode;

        public static IBuffer ConvertStringToBinary(string value, BinaryStringEncoding encoding) =>
            ByteBuffer.Create(Encoding(encoding).GetBytes(value));

        public static string ConvertBinaryToString(BinaryStringEncoding encoding, IBuffer buffer) =>
            Encoding(encoding).GetString(buffer.ToArray());

        public static IBuffer DecodeFromBase64String(string value) => ByteBuffer.Create(Convert.FromBase64String(value));

        public static string EncodeToHexString(IBuffer buffer) =>
            BitConverter.ToString(buffer.ToArray()).Replace("-", string.Empty).ToLowerInvariant();
    }
}
