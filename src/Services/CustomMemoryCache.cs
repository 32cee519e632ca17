/*
 * The site's IMemoryCache, as AddCacheBuster registers it: a MemoryCache that can also list the
 * keys it holds, so the admin screen can enumerate the entries.
 */
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Options;
using System.Collections.Generic;
using System.Linq;

namespace Ralmevan.CacheBuster.Services
{
    public class CustomMemoryCache : MemoryCache
    {
        public CustomMemoryCache(IOptions<MemoryCacheOptions> optionsAccessor) : base(optionsAccessor)
        {
        }

        public List<string> GetKeys()
        {
            return Keys.Select(k => k.ToString()).ToList();
        }
    }
}
