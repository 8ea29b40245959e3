using System;
using ThinkKBDAddin.Entry.Utils;

namespace ThinkKBDAddin.Entry.Agents
{
    /// <summary>
    /// Quick Clean: whether the driver supports it, and the lock timer, kept in the memory cache so
    /// that it lapses by itself when the lock time is over.
    /// </summary>
    internal class QuickCleanAgent
    {
        private const string LockEndCacheKey = "QuickCleanLockEnd";

        public bool IsSupport()
        {
            bool isSupport = false;
            return BaseUtilityAPI.GetIsSupportQuickClean(ref isSupport) == BaseUtilErrorCode.SUCCESS && isSupport;
        }

        public void SetLockTime(int seconds)
        {
            MemoryCacheHelper.Set(LockEndCacheKey, DateTime.Now.AddSeconds(seconds), seconds);
        }

        public bool IsLocked()
        {
            return GetTimeRemaining() > 0;
        }

        /// <summary>Whole seconds left, rounded up; 0 when not locked.</summary>
        public int GetTimeRemaining()
        {
            object lockEnd = MemoryCacheHelper.Get<object>(LockEndCacheKey);
            if (lockEnd == null)
            {
                return 0;
            }
            return Math.Max(0, (int)Math.Ceiling(((DateTime)lockEnd - DateTime.Now).TotalSeconds));
        }
    }
}
