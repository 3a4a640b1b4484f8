/*
 * View model for the RoMEU support web window; it passes its window name and true to the web app
 * base and closes with the Close sequence.
 */
using IxneVia.BL.Interfaces.Enums;
using IxneVia.Client.Core.Helpers;
using IxneVia.Client.BL;
using IxneVia.Client.BL.Framework.Settings;
using IxneVia.Client.Core.Locales;

namespace IxneVia.Client.Core.ViewModels
{
    public class WindowRoMEUSupportViewModel : WindowWebAppBaseViewModel
    {
        public WindowRoMEUSupportViewModel()
            : base("WindowRoMEUSupport", true)
        {
            CloseWindowSequence = eCloseWindowSequence.Close;
        }
    }
}
