namespace IxneVia.Client.Core.UserControls
{
    /// <summary>
    /// The kind of a file in the folder picker's tree, which chooses its icon; unknown is the
    /// default of an unset item.
    /// </summary>
    public enum eFileType
    {
        unknown,
        music,
    }
}
