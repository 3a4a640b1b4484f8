/*
 * Holds the fixed window titles of the quick launcher and the app store.
 */
namespace IxneVia.BL.Interfaces.Enums
{
    public static class CommonConstants
    {
        public const string k_DockWindowTitle = "Ixnevia Quick Launcher";
        public const string k_AppStoreWindowTitle = "Ixnevia Appstore";
    }
}
