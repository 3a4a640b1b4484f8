using System.ComponentModel;
using System.Windows.Threading;

namespace IxneVia.Client.BL.FacebookAdapters
{
    internal static class PropertyChangedExtensions
    {
        /// <summary>
        /// Raises the event to each of its handlers: one owned by a WPF object on another thread is
        /// marshalled to that object's dispatcher; the others run on the calling thread.
        /// </summary>
        internal static void RaiseOnOwnersThreads(this PropertyChangedEventHandler i_Handlers, object i_Sender, PropertyChangedEventArgs e)
        {
            foreach (PropertyChangedEventHandler handler in i_Handlers.GetInvocationList())
            {
                DispatcherObject so = handler.Target as DispatcherObject;

                if (so != null && !so.Dispatcher.CheckAccess())
                {
                    so.Dispatcher.BeginInvoke(handler, i_Sender, e);
                }
                else
                {
                    handler(i_Sender, e);
                }
            }
        }
    }
}
