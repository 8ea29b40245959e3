using System.Runtime.InteropServices;

namespace GarneVel.RpcCommon
{
    /// <summary>
    /// The processor architecture that the running process executes as.
    /// </summary>
    public static class ProcessInfo
    {
        public static Arch ProcessArchitecture
        {
            get
            {
                switch (RuntimeInformation.ProcessArchitecture)
                {
                    case Architecture.X86:
                        return Arch.X86;
                    case Architecture.Arm:
                        return Arch.ARM;
                    case Architecture.Arm64:
                        return Arch.ARM64;
                    default:
                        return Arch.X64;
                }
            }
        }
    }
}
