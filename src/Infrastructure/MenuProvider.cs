/*
 * Adds one Cache Buster item to the CMS admin menu. It opens the controller's Index action and is
 * shown only to users who meet the policy named "CacheBuster", which must match
 * Constants.AuthorizationPolicyName.
 */
using EPiServer.Shell.Navigation;
using System.Collections.Generic;

namespace Ralmevan.CacheBuster.Infrastructure
{
    [MenuProvider]
    public class MenuProvider : IMenuProvider
    {
        public IEnumerable<MenuItem> GetMenuItems()
        {
            var menunItems = new UrlMenuItem("Cache Buster", "/global/cms/admin/cachebuster", "/CacheBuster/Index")
            {
                SortIndex = 1010,
                AuthorizationPolicy = "CacheBuster"
            };

            var menus = new List<MenuItem>
            {
                menunItems
            };
            return menus;
        }
    }
}
