namespace IxneVia.Client.Core.Managers
{
    /// <summary>The watermark a streaming manager draws over its streams.</summary>
    public class WatermarkSettings
    {
    }
}
