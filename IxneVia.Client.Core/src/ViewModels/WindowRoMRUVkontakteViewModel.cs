/*
 * View model for the RoMRU Vkontakte web window; it passes only its window name and true to the
 * web app base and sets the close sequence to Close.
 */
using IxneVia.BL.Interfaces.Enums;
using IxneVia.Client.Core.Helpers;
using IxneVia.Client.BL;
using IxneVia.Client.BL.Framework.Settings;
using IxneVia.BL.Interfaces;
using IxneVia.Client.BL.MMORPGAdapters;
using IxneVia.Client.Core.Locales;
using IxneVia.Client.Core.Managers;
using IxneVia.Client.Core.Data;

namespace IxneVia.Client.Core.ViewModels
{
    public class WindowRoMRUVkontakteViewModel : WindowWebAppBaseViewModel
    {
        public WindowRoMRUVkontakteViewModel()
            : base("WindowRoMRUVkontakte", true)
        {
            CloseWindowSequence = eCloseWindowSequence.Close;
        }
    }
}
