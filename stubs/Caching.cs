// Stand-in for the common library's caching framework (Fenlalio.CommonLibrary.Caching), which
// cannot be had here: a cache base over a ConcurrentDictionary and the composed-key helper.
using System;
using System.Collections.Concurrent;

namespace Fenlalio.CommonLibrary.Caching
{
    public interface ICache<TKey, TValue>
    {
        TValue Get(TKey key);
    }

    public abstract class Cache<TKey, TValue> : ICache<TKey, TValue>
    {
        private readonly ConcurrentDictionary<TKey, TValue> entries = new ConcurrentDictionary<TKey, TValue>();

        /// <summary>
        /// The held value; on a miss the value from AddInternal, held unless it is null.
        /// </summary>
        public virtual TValue Get(TKey key)
        {
            TValue value;
            if (entries.TryGetValue(key, out value))
                return value;

            value = AddInternal(key);
            if (value != null)
                entries[key] = value;
            return value;
        }

        protected abstract TValue AddInternal(TKey key);

        public abstract void WarmUp();

        public virtual ConcurrentDictionary<TKey, TValue> GetAll()
        {
            return entries;
        }

        public virtual void ClearCache()
        {
            entries.Clear();
        }

        /// <summary>
        /// Adds the value, or replaces the one held under the same key.
        /// </summary>
        public void Add(TKey key, TValue value)
        {
            entries[key] = value;
        }

        public void Remove(TKey key)
        {
            TValue removed;
            entries.TryRemove(key, out removed);
        }

        public bool ContainsKey(TKey key)
        {
            return entries.ContainsKey(key);
        }

        public virtual ConcurrentDictionary<string, string> GetFullInfo()
        {
            var info = new ConcurrentDictionary<string, string>();
            foreach (var entry in GetAll())
            {
                info.TryAdd(Convert.ToString(entry.Key), Convert.ToString(entry.Value));
            }
            return info;
        }

        public virtual void RemoveSingleEntry(string key)
        {
            Remove((TKey)(object)key);
        }
    }

    /// <summary>
    /// Composed keys join code, version and norm with a separator that codes do not hold.
    /// </summary>
    public static class CacheKeyHelper
    {
        private const char Separator = '|';

        public static string GetKey(string code, string version, string norm)
        {
            return string.Join(Separator, code, version, norm);
        }

        public static bool IsComposedKey(this string key)
        {
            return key != null && key.IndexOf(Separator) >= 0;
        }

        public static void GetKeyPart(this string key, out string code, out string version, out string norm)
        {
            string[] parts = key.Split(Separator);
            code = parts[0];
            version = parts[1];
            norm = parts[2];
        }
    }
}
