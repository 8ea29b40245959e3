// Stand-in for the Windows Runtime type Windows.Storage.Streams.IBuffer (Windows only), used by 028_DraneVo.
// Bytes in memory.
namespace Windows.Storage.Streams
{
    public interface IBuffer
    {
        uint Length { get; }
        byte[] ToArray();
    }
}
