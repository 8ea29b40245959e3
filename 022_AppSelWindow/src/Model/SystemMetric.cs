namespace AppSelWindow.Model
{
    /// <summary>
    /// Index passed to GetSystemMetrics.
    /// </summary>
    public enum SystemMetric
    {
        SM_CXSCREEN = 0,
        SM_CYSCREEN = 1,
        SM_CXICON = 11,
        SM_CYICON = 12,
        SM_CXSMICON = 49,
        SM_CYSMICON = 50
    }
}
