using System;
using System.Collections.Generic;
using System.Linq;

namespace GarneVel.SystemUpdateAddin
{
    /// <summary>
    /// The schedule messages the host delivered and the add-in has not handled yet, by subscription.
    /// </summary>
    public class EventHubH
    {
        public static EventHubH Instance { get; } = new EventHubH();

        private readonly List<(string subscription, object message)> _messages = new List<(string, object)>();

        public void PostMessage<T>(T message, string subscriptionName)
        {
            lock (_messages)
            {
                _messages.Add((subscriptionName, message));
            }
        }

        /// <summary>
        /// Calls onMessage with the oldest message of the subscription, if there is one; the message stays.
        /// </summary>
        public void PeekMessage<T>(Action<T> onMessage, string subscriptionName)
        {
            T message;
            lock (_messages)
            {
                var found = _messages.FirstOrDefault(m => m.subscription == subscriptionName && m.message is T);
                if (found.message == null)
                {
                    return;
                }
                message = (T)found.message;
            }
            onMessage(message);
        }

        public void DeleteMessage<T>(T message)
        {
            lock (_messages)
            {
                _messages.RemoveAll(m => ReferenceEquals(m.message, message));
            }
        }
    }
}
