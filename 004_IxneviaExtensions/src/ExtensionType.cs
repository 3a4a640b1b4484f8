namespace Ixnevia.Extensions
{
    public enum ExtensionType
    {
        WebApp,
        BuiltIn,
        TCApp,
        Giveaway,
        Store,
        Skin,
        TSSkin,
        GameEventsProvider,
        Recording,
        Component,
        Unknown,
        // The name the app managers use for web apps.
        App = WebApp
    }
}
