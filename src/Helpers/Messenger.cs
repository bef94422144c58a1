using System;
using System.Collections.Generic;

namespace OnboardMemoryManager.Helpers
{
    /// <summary>
    /// In-process publish/subscribe keyed by the message type. Handlers run on the sender's thread,
    /// outside the lock, in the order they subscribed.
    /// </summary>
    public class Messenger
    {
        public static Messenger Instance { get; } = new Messenger();

        private readonly object _lock = new object();
        private readonly Dictionary<Type, List<Delegate>> _subscribers = new Dictionary<Type, List<Delegate>>();

        public void Subscribe<T>(Action<T> handler)
        {
            lock (_lock)
            {
                if (!_subscribers.TryGetValue(typeof(T), out List<Delegate> handlers))
                {
                    handlers = new List<Delegate>();
                    _subscribers[typeof(T)] = handlers;
                }
                handlers.Add(handler);
            }
        }

        /// <summary>
        /// Removes the first handler equal to the given one; a method group of the same target and
        /// method counts as equal.
        /// </summary>
        public void Unsubscribe<T>(Action<T> handler)
        {
            lock (_lock)
            {
                if (_subscribers.TryGetValue(typeof(T), out List<Delegate> handlers))
                {
                    handlers.Remove(handler);
                }
            }
        }

        public void SendToAllSubscribers<T>(T message)
        {
            Delegate[] handlers;
            lock (_lock)
            {
                if (!_subscribers.TryGetValue(typeof(T), out List<Delegate> list))
                {
                    return;
                }
                handlers = list.ToArray();
            }

            foreach (Action<T> handler in handlers)
            {
                handler(message);
            }
        }
    }
}
