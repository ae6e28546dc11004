/*
 * Adds a fetch-or-insert helper to any IDictionary, creating missing values with TValue's
 * parameterless constructor.
 */
using System.Collections.Generic;

namespace AlviZo.DictionaryExtensions
{
    public static class DictionaryExtensions
    {
        public static TValue GetOrCreate<TKey, TValue>(
            this IDictionary<TKey, TValue> dict, TKey key)
            where TValue : new()
        {
            TValue value;
            // On a miss the new value is stored, so later calls for that key return the same
            // object.
            if (!dict.TryGetValue(key, out value))
            {
                value = new TValue();
                dict.Add(key, value);
            }
            return value;
        }
    }
}
