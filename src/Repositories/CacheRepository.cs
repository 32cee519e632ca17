/*
 * Reads and removes entries of the site's in-memory cache for the admin screen. GetByTerm casts
 * the injected IMemoryCache to CustomMemoryCache to get its key list, filters the keys by term,
 * looks each one up and renders its value through GetValue. Remove goes through the synchronized
 * object cache instead. Both methods log and swallow exceptions, so callers get an empty or
 * partial list rather than an error. The cast only succeeds when CustomMemoryCache is the
 * registered IMemoryCache, as AddCacheBuster sets up; otherwise the cast exception is logged and
 * an empty list is returned.
 */
using EPiServer.DataAbstraction;
using EPiServer.Framework.Cache;
using EPiServer.Logging;
using EPiServer.ServiceLocation;
using Microsoft.Extensions.Caching.Memory;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Ralmevan.CacheBuster.Models;
using Ralmevan.CacheBuster.Services;

namespace Ralmevan.CacheBuster.Repositories
{
    [ServiceConfiguration(ServiceType = typeof(ICacheRepository))]
    public class CacheRepository : ICacheRepository
    {
        private static readonly ILogger Logger = LogManager.GetLogger();

        readonly ISynchronizedObjectInstanceCache _cache;
        readonly IMemoryCache _memoryCache;
        public CacheRepository(ISynchronizedObjectInstanceCache cache,
            IMemoryCache memoryCache)
        {
            _cache = cache;
            _memoryCache = memoryCache;
        }

        public CacheRepository()
        {

        }
        
        public void Remove(string key)
        {
            try
            {
                _cache.RemoveLocal(key);
            }
            catch (Exception e)
            {
                Logger.Error(e.Message, e);
            }
        }
        public List<CacheItem> GetByTerm(string term)
        {
            var items = new List<CacheItem>();
            try
            {
                // Keys are matched as substrings ignoring case, so the term "menu" matches
                // "MainMenu_12".
                var keys = ((CustomMemoryCache)_memoryCache).GetKeys();

                if (!string.IsNullOrEmpty(term))
                {
                    keys = keys.Where(x => x.Contains(term, StringComparison.InvariantCultureIgnoreCase)).ToList();
                }

                foreach (var key in keys)
                {
                    // An entry can expire or be removed after the key list is taken; such keys are
                    // skipped.
                    if (_memoryCache.TryGetValue(key, out var cacheEntryValue))
                    {
                        var contentString = GetValue(cacheEntryValue);
                        // The type column is the runtime type's full name, for example
                        // "System.Int32", and null (shown empty) for a null value.
                        items.Add(new CacheItem(key, cacheEntryValue?.GetType().ToString(), contentString));
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error(e.Message, e);
            }
            return items;
        }

        /// <summary>
        /// Checks known types in order and returns the first match. Numbers use their default
        /// ToString, CMS definitions show their Name, and a list of property definitions named
        /// "Title" and "Body" becomes "Title | Body". Any other value is serialized as indented
        /// JSON. PageType and BlockType are tested before ContentType, from which they derive.
        /// </summary>
        public string GetValue(object obj)
        {
            if (obj is int value)
            {
                return value.ToString();
            }
            else if (obj is long valueL)
            {
                return valueL.ToString();
            }
            else if (obj is decimal valueD)
            {
                return valueD.ToString();
            }
            else if (obj is double valueDb)
            {
                return valueDb.ToString();
            }
            else if (obj is string valueS)
            {
                return valueS;
            }
            else if (obj is PropertyDefinition valuePD)
            {
                return valuePD.Name;
            }
            else if (obj is BlockType valueBT)
            {
                return valueBT.Name;
            }
            else if (obj is PageType valuePT)
            {
                return valuePT.Name;
            }
            else if (obj is ContentType valueCT)
            {
                return valueCT.Name;
            }
            else if (obj is List<PropertyDefinition> valuePDs)
            {
                return string.Join(" | ", valuePDs.Select(p => p.Name));
            }
            // Newtonsoft throws on objects it cannot serialize, such as self-referencing graphs;
            // those values are shown as an empty string.
            try
            {
                return JsonConvert.SerializeObject(obj, Formatting.Indented);
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
    }
}
