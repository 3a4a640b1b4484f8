namespace IxneVia.Client.BL.ODKAdapters
{
    /// <summary>
    /// The kinds of Logitech device an app's manifest can require for its LED use
    /// (LogitechLedData.RequiredDevices); the manifest gives them by value.
    /// </summary>
    public enum LogitechDevice
    {
        Unknown = 0,
        Mouse = 1,
        Keyboard = 2,
        Headset = 3,
        Speaker = 4,
        Mousemat = 5
    }
}
