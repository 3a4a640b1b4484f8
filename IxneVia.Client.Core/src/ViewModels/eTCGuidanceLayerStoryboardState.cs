namespace IxneVia.Client.Core.ViewModels
{
    /// <summary>
    /// The storyboard state of the touch-control guidance layer.
    /// </summary>
    public enum eTCGuidanceLayerStoryboardState
    {
        ShowGuidance,
    }
}
