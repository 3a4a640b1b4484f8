/*
 * Window view model for the login window that only passes its window name to its base class.
 */
using IxneVia.BL.Interfaces.Enums;
using IxneVia.Client.Core.Controls;
using IxneVia.Client.Core.Utils;

namespace IxneVia.Client.Core.ViewModels
{
    public class WindowIxneviaLoginViewModel : BaseWindowViewModel
    {
        public WindowIxneviaLoginViewModel()
            : base("WindowIxneviaLogin")
        {
        }
    }
}
