/*
 * Process-wide list of named values. Add never replaces, so a key can appear twice, and Get
 * returns the first value or null when the key is absent. AddOrUpdate removes every entry for the
 * key and then adds one. Add and Remove take the lock, while Get and Contains read without it.
 */
using System.Collections.Generic;
using System.Linq;

namespace Instalator.ViewModel.Helpers
{
    internal static class ParametersBag
    {
        private static List<KeyValuePair<string, object>> Parameters = new List<KeyValuePair<string, object>>();
        private static object myLock = new object();

        public static void Add(string key, object value)
        {
            lock (myLock)
            {
                Parameters.Add(new KeyValuePair<string, object>(key, value));
            }
        }

        public static void AddOrUpdate(string key, object value)
        {
            Remove(key);
            Add(key, value);
        }

        public static object Get(string key)
        {
            return Parameters.FirstOrDefault(p => p.Key == key).Value;
        }

        public static void Remove(string key)
        {
            lock (myLock)
            {
                Parameters.RemoveAll(p => p.Key == key);
            }
        }

        public static bool Contains(string key)
        {
            return Parameters.Any(p => p.Key == key);
        }
    }
}
