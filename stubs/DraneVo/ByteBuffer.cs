// Stand-in for the Windows Runtime type a Windows.Storage.Streams buffer (IBuffer) (Windows only), used by 028_DraneVo.
// Holds a byte array.
namespace Windows.Storage.Streams
{
    internal sealed class ByteBuffer : IBuffer
    {
        private readonly byte[] _bytes;

        public ByteBuffer(byte[] bytes) { _bytes = bytes; }

        public uint Length => (uint)_bytes.Length;

        public byte[] ToArray() => (byte[])_bytes.Clone();

        public static IBuffer Create(byte[] bytes) => new ByteBuffer(bytes);
    }
}
