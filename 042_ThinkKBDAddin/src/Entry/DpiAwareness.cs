/*
 * Three DPI awareness levels with values 0, 1 and 2, in the same order as the
 * PROCESS_DPI_AWARENESS values.
 */
namespace ThinkKBDAddin.Entry
{
    public enum DpiAwareness
    {
        None,
        SytemAware,
        PerMonitorAware
    }
}
