namespace Ixnevia.Cef.Common.Protocol
{
    /// <summary>
    /// Argument positions in a browser message: a new-tab message carries the tab id alone, an
    /// execute-script message the script and then the frame name.
    /// </summary>
    public enum Argument
    {
        TabID = 0,
        JavascriptCode = 0,
        JavascriptFrame = 1,
    }
}
