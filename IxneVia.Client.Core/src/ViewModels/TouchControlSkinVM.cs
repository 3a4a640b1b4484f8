/*
 * Holds one TCSkin as an item in a settings window's skin list.
 */
using IxneVia.Client.BL.Managers;

namespace IxneVia.Client.Core.ViewModels
{
    public class TouchControlSkinVM
    {
        public TCSkin SkinObj { get; set; }

        public TouchControlSkinVM()
        {
        }
    }
}
