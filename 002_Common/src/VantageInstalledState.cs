/*
 * Two install flags, one per package family, returned by AddinContext.
 */
namespace Common
{
    public class VantageInstalledState
    {
        public bool Consumer { get; set; }
        public bool Commercial { get; set; }
    }
}
