/*
 * Contract that exposes a window's WindowProperties object.
 */
using IxneVia.Client.Core.ViewModels;

namespace IxneVia.Client.Core.Windows
{
    public interface IWindowWithProperties
    {
        WindowProperties WindowProperties { get; }
    }
}
