/*
 * Stores objects in the process-wide MemoryCache.Default with an absolute expiry in seconds, and
 * reads them back as a reference type.
 */
using System;
using System.Runtime.Caching;

namespace ThinkKBDAddin.Entry.Utils
{
    public static class MemoryCacheHelper
    {
        /// <summary>
        /// The expiry is absolute from now, ten seconds by default. Setting an existing key
        /// replaces its entry.
        /// </summary>
        public static void Set(string key, object obj, int seconds = 10)
        {
            MemoryCache memoryCache = MemoryCache.Default;
            CacheItemPolicy cip = new CacheItemPolicy
            {
                AbsoluteExpiration = DateTime.Now.AddSeconds(seconds)
            };
            memoryCache.Set(key, obj, cip);
        }

        public static T Get<T>(string key) where T : class
        {
            MemoryCache memoryCache = MemoryCache.Default;
            try
            {
                // A missing key casts to null. A wrong type throws and also returns null.
                return (T)memoryCache[key];
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
