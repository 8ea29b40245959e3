/*
 * Blocks the calling thread through the ICustomTimer interface that Ioc hands out.
 */
using System.Threading;


namespace Common.Utils
{
    public class CustomTimer : ICustomTimer
    {
        public void Sleep(int milliseconds)
        {
            Thread.Sleep(milliseconds);
        }
    }
}
