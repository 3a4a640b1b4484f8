/*
 * A Thumb that carries a Window in the ParentWindow dependency property so a template or binding
 * can supply it. The drag-delta method shown reads that property and returns when no window is
 * set.
 */
namespace IxneVia.Client.Core.Controls
{
    using System;
    using System.Windows;
    using System.Windows.Controls.Primitives;

    public class MoveWindowThumb : Thumb
    {
        private static readonly Type s_thisType = typeof(MoveWindowThumb);

        /// <summary>
        /// Registered without metadata, so ParentWindow defaults to null.
        /// </summary>
        public static readonly DependencyProperty ParentWindowProperty = DependencyProperty.Register(
            "ParentWindow", typeof(Window), s_thisType);

        /// <summary>
        /// The window to move
        /// </summary>
        public Window ParentWindow
        {
            get { return (Window)GetValue(ParentWindowProperty); }
            set { SetValue(ParentWindowProperty, value); }
        }

        public MoveWindowThumb()
        {
            
        }

        private void MoveThumb_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            var window = ParentWindow;
            if (window == null)
            {
                return;
            }
        }
    }
}
