namespace IxneVia.Client.Core.ViewModels
{
    /// <summary>
    /// Which accounts the promotion covers: none, a single one, or all (which implies single).
    /// </summary>
    public enum eUsingIxneviaSelection
    {
        None,
        Single,
        All
    }
}
