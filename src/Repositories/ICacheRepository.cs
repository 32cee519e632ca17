/*
 * Cache operations used by the admin controller: list entries by key term, render a value, remove
 * a key.
 */
using System.Collections.Generic;
using Ralmevan.CacheBuster.Models;

namespace Ralmevan.CacheBuster.Repositories
{
    public interface ICacheRepository
    {
        void Remove(string key);
        string GetValue(object obj);
        List<CacheItem> GetByTerm(string term);
    }
}
