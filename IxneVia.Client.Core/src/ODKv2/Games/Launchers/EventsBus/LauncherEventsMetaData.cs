namespace IxneVia.Client.Core.ODKv2.Games.Launchers.EventsBus
{
    /// <summary>
    /// Which launcher and feature an event or info update belongs to.
    /// </summary>
    public class LauncherEventsMetaData
    {
        public int LauncherClassId { get; private set; }
        public string Feature { get; private set; }

        public LauncherEventsMetaData(int launcherClassId, string feature)
        {
            LauncherClassId = launcherClassId;
            Feature = feature;
        }
    }
}
