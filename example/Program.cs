// Example site doing the CMS host's part: it registers the module, signs a user in (a stand-in
// for the CMS login), shows the admin menu and lets site code fill the in-memory cache.
using System.Net;
using System.Security.Claims;
using EPiServer.ServiceLocation;
using EPiServer.Shell.Navigation;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Caching.Memory;
using Ralmevan.CacheBuster.Infrastructure;

// Builds a demo web site around the cache module. It registers the module's services, scans for
// host services and menu providers, and sets up cookie sign-in. Endpoints sign a user in or out
// with any name and role, render the admin menu filtered by each item's policy, and write values
// into the shared IMemoryCache. Controllers are mapped last to serve the module's /CacheBuster
// pages.
var builder = WebApplication.CreateBuilder(args);
builder.Services.AddControllersWithViews();
builder.Services.AddCacheBuster();
// Registers every [ServiceConfiguration] class and every [MenuProvider] class found in assemblies
// that reference the host, plus the synchronized object cache.
builder.Services.AddCmsHost();
builder.Services.AddAuthentication(CookieAuthenticationDefaults.AuthenticationScheme)
    .AddCookie(options =>
    {
        options.LoginPath = "/login";
        // Without this handler, a signed-in user who fails authorization would be redirected to
        // the cookie handler's access-denied path. Here they get 403 instead, which SiteTests
        // expects for the Editors role.
        options.Events.OnRedirectToAccessDenied = context =>
        {
            context.Response.StatusCode = StatusCodes.Status403Forbidden;
            return Task.CompletedTask;
        };
    });

var app = builder.Build();
app.UseAuthentication();
app.UseAuthorization();

// The caller picks both claims. For example, /login?name=user&role=Administrators signs in a user
// who passes any check on that role.
app.MapGet("/login", async (HttpContext context, string name, string role) =>
{
    var identity = new ClaimsIdentity(new[] { new Claim(ClaimTypes.Name, name ?? ""), new Claim(ClaimTypes.Role, role ?? "") },
        CookieAuthenticationDefaults.AuthenticationScheme);
    await context.SignInAsync(new ClaimsPrincipal(identity));
    return Results.Redirect("/");
});

app.MapGet("/logout", async (HttpContext context) =>
{
    await context.SignOutAsync();
    return Results.Redirect("/");
});

app.MapGet("/", async (HttpContext context, IEnumerable<IMenuProvider> providers, IAuthorizationService authorization) =>
{
    var links = new List<string>();
    // Items from all menu providers are merged and ordered by SortIndex. An item with no policy is
    // shown to everyone; any other item is shown only if the current user satisfies its policy.
    foreach (var item in providers.SelectMany(p => p.GetMenuItems()).OrderBy(i => i.SortIndex))
    {
        if (string.IsNullOrEmpty(item.AuthorizationPolicy)
            || (await authorization.AuthorizeAsync(context.User, item.AuthorizationPolicy)).Succeeded)
        {
            // Url and Text are HTML-encoded so that menu text cannot alter the page markup.
            links.Add($"<li><a href=\"{WebUtility.HtmlEncode(item.Url)}\">{WebUtility.HtmlEncode(item.Text)}</a></li>");
        }
    }
    var user = context.User.Identity?.Name ?? "anonymous";
    return Results.Content($"<p>Signed in as {WebUtility.HtmlEncode(user)}</p><ul>{string.Concat(links)}</ul>", "text/html");
});

app.MapGet("/cache/set", (IMemoryCache cache, string key, string value) =>
{
    // A value such as "12" is stored as a boxed int, so the admin screen reports System.Int32 for
    // it. Any other text is stored as a string.
    if (int.TryParse(value, out var number))
    {
        cache.Set(key, number);
    }
    else
    {
        cache.Set(key, value);
    }
    return Results.Text($"Cached {key}");
});

// Serves the controller endpoints, including the /CacheBuster pages that SiteTests requests.
app.MapControllers();
app.Run();

public partial class Program { }
