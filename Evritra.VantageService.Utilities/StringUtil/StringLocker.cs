using System.Collections.Concurrent;

namespace Evritra.VantageService.Utilities.StringUtil
{
    /// <summary>
    /// One lock object per name, so that callers can lock on a string.
    /// </summary>
    public static class StringLocker
    {
        private static readonly ConcurrentDictionary<string, object> Locks = new ConcurrentDictionary<string, object>();

        public static object GetLockObject(string name)
        {
            return Locks.GetOrAdd(name, _ => new object());
        }
    }
}
