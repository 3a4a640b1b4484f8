namespace IxneVia.Client.Core.Managers
{
    /// <summary>
    /// Helpers the start's command-line steps use around launching apps.
    /// </summary>
    public static class IxneviaCommonUtils
    {
        /// <summary>
        /// Ends the splash screen of an app whose launch failed. This client shows no splash
        /// screen while an app starts (its apps open their windows directly), so there is none to
        /// close.
        /// </summary>
        public static void CloseSplashScreen(string i_AppId)
        {
        }
    }
}
