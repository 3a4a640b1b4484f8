namespace Ixnevia.Cef.Common.Protocol
{
    /// <summary>
    /// Argument positions in the messages that set up an app's page in its renderer: the new
    /// window's app, window and permissions; its content scripts (and, per URL pattern, the
    /// scripts of the pages they match); the peripheral lighting APIs' init data.
    /// </summary>
    public enum ApiProcessArgument
    {
        Name = 0,
        WindowName = 1,
        WindowHasInternalAPI = 2,
        Permissions = 3,
        HasInternal = 4,
        PageUrl = 5,
        ExtensionUid = 6,
        ShouldWhitelistLocalhost = 7,

        CssContentScripts = 0,
        JSContentScripts = 1,
        Matches = 0,

        LogitechArgument = 0,
    }
}
