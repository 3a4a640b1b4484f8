namespace IxneVia.Client.CommonUtils.Utils.Taskbar
{
    /// <summary>
    /// How a window shows in the taskbar: the app it belongs to (UID), the name and the icon
    /// file. Only the client's windows (IxneVia.Client.Core) use it, so it is declared here.
    /// </summary>
    public class TaskbarWindowOptions
    {
        public string UID { get; set; }

        public string Name { get; set; }

        public string IconPath { get; set; }
    }
}
