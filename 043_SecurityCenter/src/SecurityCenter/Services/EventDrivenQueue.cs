using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace SecurityCenter.Services
{
    /// <summary>
    /// A thread-safe queue whose reader blocks until an item is enqueued or the wait runs out.
    /// </summary>
    public class EventDrivenQueue<T>
    {
        private readonly ConcurrentQueue<T> queue = new ConcurrentQueue<T>();
        private readonly SemaphoreSlim itemsAvailable = new SemaphoreSlim(0);

        public void Enqueue(T item)
        {
            queue.Enqueue(item);
            itemsAvailable.Release();
        }

        /// <summary>
        /// Waits up to waitInSecond seconds for an item; false when none came in that time.
        /// </summary>
        public bool TryDequeue(out T item, int waitInSecond)
        {
            item = default(T);
            return itemsAvailable.Wait(waitInSecond * 1000) && queue.TryDequeue(out item);
        }

        /// <summary>
        /// A snapshot of the items still waiting, oldest first.
        /// </summary>
        public IEnumerable<T> GetQueue()
        {
            return queue.ToArray();
        }
    }
}
