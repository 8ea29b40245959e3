using System.Threading.Tasks;

namespace GarneVel.SystemUpdateAddin
{
    /// <summary>
    /// Waits without holding a thread.
    /// </summary>
    public static class SheepEngine
    {
        public static Task TimeSleep(int milliseconds) => Task.Delay(milliseconds);
    }
}
