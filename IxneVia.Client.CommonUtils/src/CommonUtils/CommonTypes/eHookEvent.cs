namespace IxneVia.Client.CommonUtils.CommonTypes
{
    /// <summary>
    /// A keyboard hook's event, with the window message number it stands for.
    /// </summary>
    public enum eHookEvent
    {
        KeyDown = 0x0100,
        KeyUp = 0x0101
    }
}
