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
        Unknown
    }
}
