namespace GarneVel.SystemUpdateAddin
{
    /// <summary>
    /// Whether the dock information is being written to WMI; the add-in is not unloaded meanwhile.
    /// </summary>
    public static class DockAutoUpdate
    {
        public static readonly object isDockWMILock = new object();

        public static bool isDockWMIRunning;
    }
}
