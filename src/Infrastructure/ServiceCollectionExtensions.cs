/*
 * Registers everything the module needs. CustomMemoryCache replaces IMemoryCache as a singleton so
 * the repository can enumerate keys. The authorization policy is added under
 * Constants.AuthorizationPolicyName, and the module is listed among the protected modules.
 */
using EPiServer.Shell.Modules;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Linq;
using Ralmevan.CacheBuster.Services;

namespace Ralmevan.CacheBuster.Infrastructure
{
    public static class ServiceCollectionExtensions
    {
        /// <summary>
        /// By default only members of the Administrators role pass; the second overload accepts a
        /// caller-supplied policy instead.
        /// </summary>
        private static readonly Action<AuthorizationPolicyBuilder> DefaultAuthorizationPolicyConfig =
           p => p.RequireRole("Administrators");

        public static IServiceCollection AddCacheBuster(this IServiceCollection services)
        {
            return services.AddCacheBuster(DefaultAuthorizationPolicyConfig);
        }

        public static IServiceCollection AddCacheBuster(this IServiceCollection services, Action<AuthorizationPolicyBuilder> policyConfig)
        {
            return services
                .AddSingleton<IMemoryCache, CustomMemoryCache>()
                .AddAuthorization(options => options.AddPolicy(
                    Constants.AuthorizationPolicyName,
                    policyConfig
                ))
                .Configure<ProtectedModuleOptions>(
                    pm =>
                    {
                        // Skips adding the module when an entry with the same name, ignoring case,
                        // is already listed, so repeated configuration does not duplicate it.
                        if (!pm.Items.Any(m => m.Name.Equals(Constants.ModuleName, StringComparison.OrdinalIgnoreCase)))
                        {
                            pm.Items.Add(new ModuleDetails { Name = Constants.ModuleName });
                        }
                    }
                );
        }
    }
}
