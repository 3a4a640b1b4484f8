namespace IxneVia.BL.Interfaces.Web
{
    /// <summary>A window or control that holds browser views.</summary>
    public interface IBrowserViewContainer
    {
    }
}
