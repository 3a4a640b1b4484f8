/*
 * View model for the YouTube web window; it passes its window name and true to the web app base
 * and closes with the Close sequence.
 */
using IxneVia.BL.Interfaces.Enums;
using IxneVia.Client.Core.Helpers;
using IxneVia.Client.BL;
using IxneVia.Client.BL.Framework.Settings;
using IxneVia.BL.Interfaces;
using IxneVia.Client.BL.MMORPGAdapters;

namespace IxneVia.Client.Core.ViewModels
{
    public class WindowYouTubeViewModel : WindowWebAppBaseViewModel
    {
        public WindowYouTubeViewModel()
            : base("WindowYouTube", true)
        {
            CloseWindowSequence = eCloseWindowSequence.Close;
        }
    }
}
