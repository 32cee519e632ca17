/*
 * One row of the cache listing: the entry key, its runtime type name and its value rendered as
 * text.
 */
namespace Ralmevan.CacheBuster.Models
{
    public class CacheItem
    {
        public CacheItem(string key, 
            string type, 
            string value)
        {
            Key = key;
            Type = type;
            Value = value;
        }
        public string Key { get; set; }
        public string Type { get; set; }
        public string Value { get; set; }
    }
}
