/*
 * Holds a GetWindowRect value and a SetWindowRect value together with a settable ValidForUse flag.
 */
using IxneVia.Kernel32;

namespace IxneVia.Client.Core.ViewModels
{
    public class WindowRectConnection
    {
        public GetWindowRect GetWindowRect { get; set; }
        public SetWindowRect SetWindowRect { get; set; }
        public bool ValidForUse { get; set; }
    }
}
