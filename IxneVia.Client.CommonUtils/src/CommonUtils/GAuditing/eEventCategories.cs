namespace IxneVia.Client.CommonUtils.GAuditing
{
    /// <summary>
    /// The category an audited analytics event is filed under.
    /// </summary>
    public enum eEventCategories
    {
        ActiveUser,
        Advertisments,
        AppLifeCycle,
        CoolFeature,
        DarkLaunch,
        Facebook,
        FacebookShareVideo,
        Store,
        UsingIxnevia
    }
}
