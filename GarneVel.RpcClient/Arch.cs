namespace GarneVel.RpcCommon
{
    /// <summary>
    /// Processor architectures of a process.
    /// </summary>
    public enum Arch
    {
        X86,
        X64,
        ARM,
        ARM64
    }
}
