using System;
using System.Windows.Threading;

namespace IxneVia.BL.Interfaces.Web
{
    /// <summary>
    /// A browser view as the older app APIs, actions and store windows hold it: they reach its
    /// dispatcher, send it to an address and dispose of it with its window.
    /// </summary>
    public interface IBrowserView : IDisposable
    {
        Dispatcher Dispatcher { get; }

        void NavigateTo(string i_Url);
    }
}
