/*
 * Widget host states; LocalSettingsManager stores and reads them by member name.
 */
namespace WidgetShared.LocalEnum
{
    public enum WidgetStatus
    {
        None,
        Off,
        On,
        OnButHidden
    }
}
