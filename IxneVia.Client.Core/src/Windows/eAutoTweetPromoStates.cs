namespace IxneVia.Client.Core.Windows
{
    /// <summary>
    /// The states the auto-tweet promo test window steps through.
    /// </summary>
    public enum eAutoTweetPromoStates
    {
        Checked,
        AboutToUncheck,
        Unchecked,
        UncheckedSubmitted,
    }
}
