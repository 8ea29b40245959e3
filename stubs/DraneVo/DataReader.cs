// Stand-in for the Windows Runtime type Windows.Storage.Streams.DataReader (Windows only), used by 028_DraneVo.
// Reads strings from a buffer in the chosen encoding.
using System;
using System.Text;

namespace Windows.Storage.Streams
{
    public sealed class DataReader : IDisposable
    {
        private readonly byte[] _bytes;
        private int _position;

        private DataReader(byte[] bytes) { _bytes = bytes; }

        public UnicodeEncoding UnicodeEncoding { get; set; }

        public static DataReader FromBuffer(IBuffer buffer) => new DataReader(buffer.ToArray());

        public string ReadString(uint codeUnitCount)
        {
            Encoding encoding = UnicodeEncoding == UnicodeEncoding.Utf8 ? Encoding.UTF8
                : UnicodeEncoding == UnicodeEncoding.Utf16LE ? Encoding.Unicode : Encoding.BigEndianUnicode;
            int byteCount = UnicodeEncoding == UnicodeEncoding.Utf8 ? (int)codeUnitCount : (int)codeUnitCount * 2;
            string text = encoding.GetString(_bytes, _position, byteCount);
            _position += byteCount;
            return text;
        }

        public void Dispose() { }
    }
}
