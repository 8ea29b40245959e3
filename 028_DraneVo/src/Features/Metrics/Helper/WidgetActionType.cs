/*
 * Widget action kinds, numbered from zero in declaration order.
 */
namespace DraneVo.Features.Metrics.Helper
{
    public enum WidgetActionType
    {
        Enable,
        Hidden,
        Appeared,
        ToTheTop
    }
}
