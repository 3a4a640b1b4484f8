/*
 * Delegate called with a reached WPF DependencyObject.
 */
using System.Windows;

namespace IxneVia.Client.Core.Utils
{
    public delegate void ReachedObject(DependencyObject i_Obj);
}
