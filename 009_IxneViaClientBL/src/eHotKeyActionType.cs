namespace IxneVia.Client.BL
{
    /// <summary>
    /// What an app's hotkey does when pressed: nothing, toggle the app's window, or raise the
    /// hotkey event to the app.
    /// </summary>
    public enum eHotKeyActionType
    {
        none,
        toggle,
        Hotkey,
        Unknown
    }
}
