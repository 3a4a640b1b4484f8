using System.Windows.Controls;

namespace IxneVia.Client.Core.Controls
{
    /// <summary>
    /// The record button of the media recorder; its style shows the recording state.
    /// </summary>
    public class RecordingButton : Button
    {
    }
}
