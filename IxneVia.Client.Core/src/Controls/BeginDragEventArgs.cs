using System.Windows;
using System.Windows.Input;

namespace IxneVia.Client.Core.Controls
{
    /// <summary>
    /// A <see cref="RoutedEventArgs"/> that keeps track of the input device
    /// and the starting mouse coordinates.
    /// </summary>
    public class BeginDragEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// Creates a new instance of the BeginDragEventArgs with the specified settings.
        /// </summary>
        /// <param name="device">The input device that caused the event.</param>
        /// <param name="dragOrigin">Position that caused the event.</param>
        /// <param name="currentPosition">Current drag position</param>
        public BeginDragEventArgs( InputDevice device, Point dragOrigin, Point currentPosition )
        {   
            // No routed event is set here, so it must be assigned before these args are raised.
            // The device is stored as given, without a null check. The points are value types, so
            // later changes by the caller don't reach them.
            Device = device;         
            DragOrigin = dragOrigin;
            CurrentPosition = currentPosition;
        }

        /// <summary>
        /// Gets the input device that caused the BeginDrag event.
        /// </summary>
        public InputDevice Device { get; private set; }

        /// <summary>
        /// Gets the position of the drag origin.
        /// </summary>
        public Point DragOrigin { get; private set; }

        /// <summary>
        /// Gets the current position of the cursor
        /// </summary>
        public Point CurrentPosition { get; private set; }
    }
}
