namespace Ixnevia.ODK.Common.ODKv2API
{
    /// <summary>
    /// The kind of an app's window: rendered off screen for the overlay in a game (InGame), a
    /// desktop window, a mobile-sized one, a native window that is not rendered off screen, or
    /// the app's background page.
    /// </summary>
    public enum WindowType
    {
        Desktop,
        InGame,
        Mobile,
        NonOsrWindow,
        background,
    }
}
