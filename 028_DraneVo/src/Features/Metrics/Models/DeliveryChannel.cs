/*
 * Whether delivery was preloaded (0) or not (1), visible only inside this assembly.
 */
namespace DraneVo.Features.Metrics.Models
{
    internal enum DeliveryChannel
    {
        Preload = 0,
        NonPreload = 1,
    }
}
