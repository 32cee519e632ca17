/*
 * Names shared by the controller, menu and service registration.
 */
namespace Ralmevan.CacheBuster
{
    public static class Constants
    {
        public const string AuthorizationPolicyName = "CacheBuster";
        public const string ModuleName = "Ralmevan.CacheBuster";
    }
}
