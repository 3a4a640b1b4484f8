namespace IxneVia.Kernel32.Overlay.Enum
{
    /// <summary>
    /// The in-game feature the overlay reports as blocked (InGameBlockedFeatureEventArgs).
    /// </summary>
    public enum eInGameBlockedFeature
    {
    }
}
