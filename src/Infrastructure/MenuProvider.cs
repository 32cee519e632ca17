/*
 * Adds one Cache Buster item to the CMS admin menu. It opens the controller's Index action and is
 * shown only to users who meet the policy named by Constants.AuthorizationPolicyName.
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
            var menuItem = new UrlMenuItem("Cache Buster", "/global/cms/admin/cachebuster", "/CacheBuster/Index")
            {
                SortIndex = 1010,
                AuthorizationPolicy = Constants.AuthorizationPolicyName
            };

            return new List<MenuItem>
            {
                menuItem
            };
        }
    }
}
