/*
 * DPI kinds with explicit values 0 to 2, so their integer form is fixed.
 */
namespace WidgetShared.Utilities
{
    public enum DpiType
    {
        Effective = 0,
        Angular = 1,
        Raw = 2,
    }
}
