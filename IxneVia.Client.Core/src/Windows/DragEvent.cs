/*
 * Delegate for a finished drag that takes the sender and WPF DragCompletedEventArgs.
 */
using System.Windows;
using System.Windows.Controls.Primitives;

namespace IxneVia.Client.Core.Windows
{
    public delegate void DragEvent(
        object sender,
        System.Windows.Controls.Primitives.DragCompletedEventArgs args);
}
