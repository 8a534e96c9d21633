using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Options;
using System;

namespace CyneTro.MemoryCacheProviders
{
    /// <summary>
    /// One cache shared by the whole process.
    /// </summary>
    public static class MemoryCacheProvider
    {
        /// <summary>
        /// private immediateley instantiated member of a reference type that will be used universally.
        /// </summary>
        private static readonly MemoryCache _cache = new MemoryCache(new MemoryCacheOptions
        {
            SizeLimit = 10000
        });



        /// <summary>
        /// Use to access the shared Cache object.
        /// </summary>
        public static MemoryCache Cache
        {
            get { return _cache; }
        }

        public static void Set<T>(string key, T value, TimeSpan? expiration = null)
        {
            var cacheOptions = new MemoryCacheEntryOptions
            {
                AbsoluteExpirationRelativeToNow = expiration ?? TimeSpan.FromMinutes(45),
                Size = 1024
            };

            // If adding this entry would pass the size limit, the cache does not store it.
            _cache.Set(key, value, cacheOptions);
        }

        public static bool TryGet<T>(string key, out T value)
        {
            // A stored value of another type counts as a miss.
            if (_cache.TryGetValue(key, out var cachedValue) && cachedValue is T typedValue)
            {
                value = typedValue;
                return true;
            }

            value = default;
            return false;
        }

        public static void Remove(string key)
        {
            _cache.Remove(key);
        }

        public static bool Contains(string key)
        {
            // True whatever the stored type, so Contains can be true while TryGet<T> is false.
            return _cache.TryGetValue(key, out _);
        }

        public static T Get<T>(string key)
        {
            if (_cache.TryGetValue(key, out var value) && value is T typedValue)
            {
                return typedValue;
            }
            return default; // Return default(T) if the value is not found or not the right type
        }
    }
}
