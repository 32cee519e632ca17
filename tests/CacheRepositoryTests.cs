/*
 * Tests the module's registration and its cache repository, using providers built the same way as
 * the example site: AddCacheBuster, then AddCmsHost. They check three things. A second
 * AddCacheBuster call adds no duplicate cache or protected-module entry. Term search and removal
 * act on the site's IMemoryCache. GetValue turns each kind of cached value into text.
 */
using EPiServer.DataAbstraction;
using EPiServer.ServiceLocation;
using EPiServer.Shell.Modules;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Ralmevan.CacheBuster.Infrastructure;
using Ralmevan.CacheBuster.Repositories;
using Ralmevan.CacheBuster.Services;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Ralmevan.CacheBuster.Tests
{
    public class CacheRepositoryTests
    {
        /// <summary>
        /// The call order matches the example site: module registration first, then the host scan.
        /// </summary>
        private static ServiceProvider Site(ServiceCollection services) => services.AddCacheBuster().AddCmsHost().BuildServiceProvider();

        [Fact]
        public void AddCacheBusterTwiceRegistersCacheAndModuleOnce()
        {
            var services = new ServiceCollection();
            // The entry is pre-added with different letter case. The single-item assertion below
            // requires that neither AddCacheBuster call adds the module again.
            services.Configure<ProtectedModuleOptions>(o => o.Items.Add(new ModuleDetails { Name = "RALMEVAN.cachebuster" }));
            services.AddCacheBuster();
            var provider = Site(services);

            // The resolved cache must be the key-listing subclass, or the repository cannot
            // enumerate entries.
            Assert.IsType<CustomMemoryCache>(provider.GetRequiredService<IMemoryCache>());
            Assert.Single(provider.GetRequiredService<IOptions<ProtectedModuleOptions>>().Value.Items);
        }

        [Fact]
        public void GetByTermFiltersIgnoringCaseAndRemoveDeletes()
        {
            var provider = Site(new ServiceCollection());
            var cache = provider.GetRequiredService<IMemoryCache>();
            // Stores one int and one string. The term "menu" matches "MainMenu_12" ignoring case
            // but not "footer", and that item reports its type's full name and its value as text.
            // The empty term matches both entries.
            cache.Set("MainMenu_12", 5);
            cache.Set("footer", "text");
            var repository = provider.GetRequiredService<ICacheRepository>();

            var item = Assert.Single(repository.GetByTerm("menu"));
            Assert.Equal(("MainMenu_12", "System.Int32", "5"), (item.Key, item.Type, item.Value));
            Assert.Equal(2, repository.GetByTerm("").Count);

            repository.Remove("MainMenu_12");
            // Removal through the repository must affect the same IMemoryCache instance that the
            // test wrote to.
            Assert.False(cache.TryGetValue("MainMenu_12", out _));
        }

        [Fact]
        public void GetByTermIsEmptyOverAPlainMemoryCache()
        {
            var services = new ServiceCollection();
            // The later registration wins when IMemoryCache is resolved. A plain MemoryCache
            // offers no key listing, so the cached "key" is not found.
            services.AddCacheBuster().AddCmsHost().AddSingleton<IMemoryCache, MemoryCache>();
            var provider = services.BuildServiceProvider();
            provider.GetRequiredService<IMemoryCache>().Set("key", 1);

            Assert.Empty(provider.GetRequiredService<ICacheRepository>().GetByTerm("key"));
        }

        /// <summary>
        /// Used to build a self-referencing object graph for the JSON fallback.
        /// </summary>
        private class Node
        {
            public Node Next { get; set; }
        }

        [Fact]
        public void GetValueRendersEachKnownType()
        {
            // Built without the container, since GetValue only formats the value it is given.
            var repository = new CacheRepository();
            var loop = new Node();
            loop.Next = loop;

            Assert.Equal("1", repository.GetValue(1));
            Assert.Equal("2", repository.GetValue(2L));
            Assert.Equal("1.5", repository.GetValue(1.5m));
            Assert.Equal("2.5", repository.GetValue(2.5d));
            Assert.Equal("s", repository.GetValue("s"));
            Assert.Equal("Page", repository.GetValue(new PageType { Name = "Page" }));
            Assert.Equal("Block", repository.GetValue(new BlockType { Name = "Block" }));
            Assert.Equal("Content", repository.GetValue(new ContentType { Name = "Content" }));
            Assert.Equal("Title", repository.GetValue(new PropertyDefinition { Name = "Title" }));
            // A list of property definitions is rendered as their names joined by " | ".
            Assert.Equal("Title | Body", repository.GetValue(new List<PropertyDefinition> { new PropertyDefinition { Name = "Title" }, new PropertyDefinition { Name = "Body" } }));
            // An object of any other type becomes indented JSON. Carriage returns are stripped so
            // the comparison holds for either line-ending style.
            Assert.Equal("{\n  \"Next\": null\n}", repository.GetValue(new Node()).Replace("\r", ""));
            // A reference cycle yields an empty string rather than an exception escaping GetValue.
            Assert.Equal("", repository.GetValue(loop));
        }
    }
}
