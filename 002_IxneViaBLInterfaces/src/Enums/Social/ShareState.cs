namespace IxneVia.BL.Interfaces.Enums.Social
{
    /// <summary>
    /// Declared in lifecycle order, from 0 to 2.
    /// </summary>
    public enum ShareState
    {
        Started,
        Uploading,
        Finished
    }
}
