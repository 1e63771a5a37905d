/*
 * String-keyed messages between models, view models and App. Every callback registered under a key
 * is called, on the thread that sends the message, with its payload; a key that nobody registered
 * is ignored. A callback registered again under its key (the same method on the same object) is kept
 * once. A callback may register others while it runs: they hear the next message.
 */
using System;
using System.Collections.Generic;

namespace Instalator.ViewModel.Helpers
{
    internal static class Mediator
    {
        private static readonly Dictionary<string, List<Action<object>>> _callbacks = new Dictionary<string, List<Action<object>>>();

        public static void Register(string key, Action<object> callback)
        {
            lock (_callbacks)
            {
                if (!_callbacks.TryGetValue(key, out var list))
                {
                    _callbacks[key] = list = new List<Action<object>>();
                }
                if (!list.Contains(callback))
                {
                    list.Add(callback);
                }
            }
        }

        public static void NotifyColleagues(string key, object args)
        {
            Action<object>[] callbacks;
            lock (_callbacks)
            {
                if (!_callbacks.TryGetValue(key, out var list))
                {
                    return;
                }
                callbacks = list.ToArray();
            }

            foreach (var callback in callbacks)
            {
                callback(args);
            }
        }
    }
}
