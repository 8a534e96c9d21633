/*
 * Wraps the process-wide MemoryCache.Default and prefixes every key with the domain and an
 * underscore, so several instances can share one cache under separate namespaces.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Caching;

namespace ElnoLix.BL.Managers
{
    public class MemoryCacheManager
    {
        private readonly string _domain;

        public MemoryCacheManager(string domain)
        {
            _domain = domain;
        }

        public object GetValue(string key)
        {
            MemoryCache memoryCache = MemoryCache.Default;
            return memoryCache.Get(_domain + "_" + key);
        }

        /// <summary>
        /// MemoryCache.Add does not overwrite: it returns false and keeps the existing entry when
        /// the prefixed key is already present.
        /// </summary>
        public bool Add(string key, object value, DateTimeOffset absExpiration)
        {
            MemoryCache memoryCache = MemoryCache.Default;
            return memoryCache.Add(_domain + "_" + key, value, absExpiration);
        }

        public void Delete(string key)
        {
            MemoryCache memoryCache = MemoryCache.Default;
            // Matches by substring, not equality. With domain "x" and key "1", the entries "x_1",
            // "x_10" and "yx_1" are all removed.
            var itemsToRemove = memoryCache.Where(memEntry => memEntry.Key.Contains(_domain + "_" + key));

            foreach (var cacheEntry in itemsToRemove)
            {
                memoryCache.Remove(cacheEntry.Key);
            }
        }

        public void ClearDomain()
        {
            MemoryCache memoryCache = MemoryCache.Default;
            var itemsToRemove = memoryCache.Where(memEntry => memEntry.Key.Contains(_domain));

            foreach (var cacheEntry in itemsToRemove)
            {
                memoryCache.Remove(cacheEntry.Key);
            }
        }
    }
}
