/*
 * Converts drag-and-drop permissions between WPF DragDropEffects and CEF's drag operations mask,
 * in both directions.
 */
using System.Windows;
using Xilium.CefGlue;

namespace Ixnevia.Cef.Browser.Views.Controls.WPF
{
    static class DragOperationMaskExtensions
    {
        public static CefDragOperationsMask GetDragOperationsMask(this DragDropEffects dragDropEffects)
        {
            CefDragOperationsMask result = CefDragOperationsMask.None;

            // Every is added only when all bits of DragDropEffects.All are present. The individual
            // Copy, Move and Link checks below still add their own flags.
            if (dragDropEffects.HasFlag(DragDropEffects.All))
                result |= CefDragOperationsMask.Every;

            if (dragDropEffects.HasFlag(DragDropEffects.Copy))
                result |= CefDragOperationsMask.Copy;

            if (dragDropEffects.HasFlag(DragDropEffects.Move))
                result |= CefDragOperationsMask.Move;

            if (dragDropEffects.HasFlag(DragDropEffects.Link))
                result |= CefDragOperationsMask.Link;

            return result;
        }

        public static DragDropEffects GetDragEffects(this CefDragOperationsMask mask)
        {
            // Returns a single effect chosen by precedence Every, Copy, Move, Link. A mask of Copy
            // and Move yields only Copy, while Every yields Copy, Move, Link and Scroll together.
            if ((mask & CefDragOperationsMask.Every) == CefDragOperationsMask.Every)
            {
                return DragDropEffects.Copy |
                       DragDropEffects.Move |
                       DragDropEffects.Link |
                       DragDropEffects.Scroll;
            }

            if ((mask & CefDragOperationsMask.Copy) == CefDragOperationsMask.Copy)
            {
                return DragDropEffects.Copy;
            }

            if ((mask & CefDragOperationsMask.Move) == CefDragOperationsMask.Move)
            {
                return DragDropEffects.Move;
            }

            if ((mask & CefDragOperationsMask.Link) == CefDragOperationsMask.Link)
            {
                return DragDropEffects.Link;
            }

            return DragDropEffects.None;
        }
    }
}
