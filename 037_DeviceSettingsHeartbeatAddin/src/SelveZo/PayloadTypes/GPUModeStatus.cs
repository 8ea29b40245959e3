
namespace SelveZo.PayloadTypes
{
    public enum GPUModeStatus
    {
        Hybrid,
        Discrete,
        UMA,
        Auto
    }
}
