/*
 * Declares WMI function IDs and the GPU mode and discrete-GPU status values, where -1 means the
 * status is unknown.
 */
namespace SelveZo.WMI
{
    public enum FunctionID : uint
    {
        FnCtrlSwap = 1,
        SuperBoost = 2,
        GPUMode = 3
    }

    public enum GPUModeStatus
    {
        UnKnown = -1,
        HybirdMode,
        IGPUOnlyMode,
        AutoMode,
        DGPUMode,
    }

    public enum DGPUStatus
    {
        Unknown = -1,
        DGPUInstalled = 0,
        DGPUUnInstalled,
    }
}
