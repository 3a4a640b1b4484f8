namespace IxneVia.Client.BL.Skins.Framework
{
    /// <summary>
    /// The parts a skin can cover. Enumeration order sets the order of elements in every loaded
    /// skin.
    /// </summary>
    public enum SkinComponentsEnum
    {
        Dock,
        Sounds,
        Cursor,
        Fps,
        Windows,
        Colors,
        Other
    }
}
