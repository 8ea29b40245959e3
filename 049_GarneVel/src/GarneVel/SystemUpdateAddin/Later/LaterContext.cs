namespace GarneVel.SystemUpdateAddin
{
    /// <summary>
    /// How many times the user chose "later" on the reboot dialog since the last other answer;
    /// reported with the reboot dialog metric.
    /// </summary>
    public class LaterContext
    {
        private static readonly LaterContext _instance = new LaterContext();

        public static LaterContext Instance() => _instance;

        public int ClickedLaterCount { get; private set; }

        public void IncClickedLaterCount() => ClickedLaterCount++;

        public void ResetClickedLaterCount() => ClickedLaterCount = 0;
    }
}
