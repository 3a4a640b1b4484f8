namespace IxneVia.Client.Core.ViewModels
{
    /// <summary>
    /// How intrusive the promo layer may be, from the server's PromoLayer_GeneralOption parameter (parsed by name).
    /// </summary>
    public enum eIntrusiveAdLevel
    {
        Minimal,
        Normal,
        VeryHigh,
        Promotion,
    }
}
