/*
 * Reads the processor architecture once, in the static constructor through GetSystemInfo, and
 * exposes the raw wProcessorArchitecture value.
 */
using WidgetShared.Utilities;

namespace DraneVo.Utilities
{
    public class ArchitectureDetector
    {
        public static int CpuArchitecture { get; }

        static ArchitectureDetector()
        {
            var sysInfo = default(NativeMethod.SYSTEM_INFO);
            NativeMethod.GetSystemInfo(ref sysInfo);
            CpuArchitecture = sysInfo.wProcessorArchitecture;
        }
    }
}
