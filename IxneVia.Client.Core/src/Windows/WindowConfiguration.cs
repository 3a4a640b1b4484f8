namespace IxneVia.Client.Core.Windows
{
    /// <summary>
    /// What a window's id tells about it: for an app's window, the app's UID and the window's name.
    /// </summary>
    public class WindowConfiguration
    {
        public WindowConfiguration(string i_WindowID)
        {
            WindowID = i_WindowID;
            UID = WindowUtils.GetUIDFromWindowID(i_WindowID);
            WindowName = WindowUtils.ConvertWindowIdToWindowName(i_WindowID);
        }

        public string WindowID { get; }

        /// <summary>
        /// The app's UID; null when the window is no app's.
        /// </summary>
        public string UID { get; }

        public string WindowName { get; }
    }
}
