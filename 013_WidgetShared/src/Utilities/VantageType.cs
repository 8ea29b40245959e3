/*
 * Product variant with two members, Consumer and Commercial.
 */
namespace WidgetShared.Utilities
{
    public enum VantageType
    {
        Consumer,
        Commercial
    }
}
