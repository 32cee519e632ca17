/*
 * Stand-in for the CMS host: its logging, its service registration and its synchronized object
 * cache, with only the members that the module calls. Not the CMS itself.
 */
using EPiServer.Framework.Cache;
using EPiServer.Shell.Navigation;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace EPiServer.Logging
{
    public interface ILogger
    {
        void Error(string message, Exception exception);
    }

    public static class LogManager
    {
        public static ILogger GetLogger() => new ConsoleLogger();

        private class ConsoleLogger : ILogger
        {
            public void Error(string message, Exception exception) => Console.Error.WriteLine($"ERROR {message}{Environment.NewLine}{exception}");
        }
    }
}

namespace EPiServer.Framework.Cache
{
    public interface ISynchronizedObjectInstanceCache
    {
        void RemoveLocal(string key);
    }

    /// <summary>The synchronized cache over the site's IMemoryCache; this host has one server only.</summary>
    public class MemoryObjectInstanceCache : ISynchronizedObjectInstanceCache
    {
        private readonly IMemoryCache _memoryCache;

        public MemoryObjectInstanceCache(IMemoryCache memoryCache) => _memoryCache = memoryCache;

        public void RemoveLocal(string key) => _memoryCache.Remove(key);
    }
}

namespace EPiServer.ServiceLocation
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ServiceConfigurationAttribute : Attribute
    {
        public Type ServiceType { get; set; }
    }

    public static class CmsHostServiceCollectionExtensions
    {
        /// <summary>
        /// Registers, from the loaded assemblies that use this host, every [ServiceConfiguration]
        /// class under its ServiceType and every [MenuProvider] class as IMenuProvider, and the
        /// synchronized object cache.
        /// </summary>
        public static IServiceCollection AddCmsHost(this IServiceCollection services)
        {
            var host = typeof(ServiceConfigurationAttribute).Assembly;
            var types = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => a == host || a.GetReferencedAssemblies().Any(r => r.FullName == host.FullName))
                .SelectMany(a => a.GetTypes());
            foreach (var type in types)
            {
                var configuration = type.GetCustomAttribute<ServiceConfigurationAttribute>();
                if (configuration != null)
                {
                    services.AddTransient(configuration.ServiceType, type);
                }
                if (type.IsDefined(typeof(MenuProviderAttribute)))
                {
                    services.AddSingleton(typeof(IMenuProvider), type);
                }
            }
            return services.AddSingleton<ISynchronizedObjectInstanceCache, MemoryObjectInstanceCache>();
        }
    }
}
