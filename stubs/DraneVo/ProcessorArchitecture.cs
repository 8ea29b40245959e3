// Stand-in for the Windows Runtime enum Windows.System.ProcessorArchitecture, which exists only on
// Windows: the processor architectures, numbered as SYSTEM_INFO's wProcessorArchitecture.
namespace Windows.System
{
    public enum ProcessorArchitecture
    {
        X86 = 0,
        Arm = 5,
        X64 = 9,
        Neutral = 11,
        Arm64 = 12,
        Unknown = 65535
    }
}
