namespace Ixnevia.ODK.Common.ODKv2API
{
    /// <summary>The kind of an app window, which decides how it is created and shown.</summary>
    public enum WindowType
    {
        Desktop,
        InGame,
        Mobile,
        NonOsrWindow,
        background,
    }
}
