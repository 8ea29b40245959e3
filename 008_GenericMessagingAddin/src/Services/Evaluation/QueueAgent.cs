using System;
using System.Collections.Generic;
using System.Linq;
using GenericMessagingAddin.Model;

namespace GenericMessagingAddin.Services.Evaluation
{
    /// <summary>
    /// The requested messages waiting to be shown, counted per category by the category gate.
    /// </summary>
    public class QueueAgent
    {
        private static readonly Lazy<QueueAgent> Instance = new Lazy<QueueAgent>(() => new QueueAgent());
        private readonly List<Message> _queue = new List<Message>();

        private QueueAgent() { }

        public static QueueAgent GetInstance() => Instance.Value;

        public void Enqueue(Message message)
        {
            lock (_queue)
            {
                _queue.RemoveAll(x => x.Id == message.Id);
                _queue.Add(message);
            }
        }

        public void Remove(Guid messageId)
        {
            lock (_queue)
            {
                _queue.RemoveAll(x => x.Id == messageId);
            }
        }

        public int GetCountInQueueAndExcludeId(string categoryId, Guid messageId)
        {
            lock (_queue)
            {
                return _queue.Count(x => x.Id != messageId && string.Equals(x.Category, categoryId, StringComparison.InvariantCultureIgnoreCase));
            }
        }
    }
}
