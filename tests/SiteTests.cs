/*
 * Runs the example site in memory and drives the admin screen over HTTP. A client signs in through
 * /login with a chosen role, fills the cache through /cache/set, and reads /CacheBuster/Index as
 * HTML. The tests cover listing, case-insensitive filtering, paging, token-protected removal, and
 * limiting both the screen and its menu link to Administrators.
 */
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.DependencyInjection;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

namespace Ralmevan.CacheBuster.Tests
{
    public class SiteTests
    {
        /// <summary>
        /// Each call starts a fresh site with its own cache, and the client keeps the sign-in
        /// cookie for later requests. Redirects are not followed so that tests can inspect status
        /// codes and Location headers.
        /// </summary>
        private static async Task<(WebApplicationFactory<Program>, HttpClient)> SignIn(string role)
        {
            var site = new WebApplicationFactory<Program>();
            var client = site.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });
            await client.GetAsync($"/login?name=user&role={role}");
            return (site, client);
        }

        /// <summary>
        /// Subtracts one for the table's header row. For example, a header plus one entry gives 1.
        /// </summary>
        private static int Rows(string html) => Regex.Matches(html, "<tr>").Count - 1;

        [Fact]
        public async Task ScreenListsFiltersAndPagesCachedKeys()
        {
            var (site, client) = await SignIn("Administrators");
            await client.GetAsync("/cache/set?key=MainMenu_12&value=12");
            // %3Cb%3E decodes to "<b>". It is stored as a string and must appear HTML-encoded
            // inside the pre element.
            await client.GetAsync("/cache/set?key=footer&value=%3Cb%3E");

            var all = await client.GetStringAsync("/CacheBuster/Index");
            Assert.Contains("<td>MainMenu_12</td>", all);
            Assert.Contains("<td>System.Int32</td>", all);
            Assert.Contains("<pre>&lt;b&gt;</pre>", all);
            // The uppercase term still matches "MainMenu_12".
            var filtered = await client.GetStringAsync("/CacheBuster/Index?q=MENU");
            Assert.Equal(1, Rows(filtered));
            Assert.DoesNotContain("footer", filtered);

            var cache = site.Services.GetRequiredService<IMemoryCache>();
            foreach (var i in Enumerable.Range(0, 25))
            {
                cache.Set($"page_{i}", i);
            }
            // "a" matches all 25 page_ keys plus "MainMenu_12", 26 in all. Page 1 shows the first
            // 25 and links to page 2.
            var first = await client.GetStringAsync("/CacheBuster/Index?q=a");
            Assert.Equal(25, Rows(first));
            // The ampersand in the link is HTML-encoded in the markup.
            Assert.Contains("href=\"/CacheBuster/Index?q=a&amp;pageIndex=2\">Load more", first);
            // Page n shows the first 25·n matches, so page 2 lists all 26, and page 0 lists none.
            Assert.Equal(26, Rows(await client.GetStringAsync("/CacheBuster/Index?q=a&pageIndex=2")));
            Assert.Equal(0, Rows(await client.GetStringAsync("/CacheBuster/Index?q=a&pageIndex=0")));
        }

        [Fact]
        public async Task RemoveDeletesKeyAndReturnsToFilteredList()
        {
            var (site, client) = await SignIn("Administrators");
            await client.GetAsync("/cache/set?key=k&value=v");

            var cache = site.Services.GetRequiredService<IMemoryCache>();

            // A GET to Remove neither redirects nor deletes; the key must still be cached.
            Assert.NotEqual(HttpStatusCode.Found, (await client.GetAsync("/CacheBuster/Remove?key=k&term=t")).StatusCode);
            Assert.True(cache.TryGetValue("k", out _));

            var page = await client.GetStringAsync("/CacheBuster/Index?q=k");
            // Takes the antiforgery token from the hidden field on the Index page, since the POST
            // must carry it.
            var token = Regex.Match(page, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;
            var response = await client.PostAsync("/CacheBuster/Remove", new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["__RequestVerificationToken"] = token, ["key"] = "k", ["term"] = "t"
            }));

            // After removal, the screen returns to the list filtered by the posted term, not by
            // the removed key.
            Assert.Equal("/CacheBuster/Index?q=t", response.Headers.Location.OriginalString);
            Assert.False(cache.TryGetValue("k", out _));
        }

        [Fact]
        public async Task ScreenAndMenuItemAreForAdministratorsOnly()
        {
            var anonymous = new WebApplicationFactory<Program>().CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });
            // An anonymous request is redirected to the LoginPath set in the example site.
            Assert.StartsWith("/login", (await anonymous.GetAsync("/CacheBuster/Index")).Headers.Location.AbsolutePath);

            var (_, editor) = await SignIn("Editors");
            // A signed-in non-administrator gets 403 from the access-denied handler, and the menu
            // item's policy hides its link.
            Assert.Equal(HttpStatusCode.Forbidden, (await editor.GetAsync("/CacheBuster/Index")).StatusCode);
            Assert.DoesNotContain("Cache Buster", await editor.GetStringAsync("/"));

            var (_, admin) = await SignIn("Administrators");
            Assert.Contains("<a href=\"/CacheBuster/Index\">Cache Buster</a>", await admin.GetStringAsync("/"));
        }
    }
}
