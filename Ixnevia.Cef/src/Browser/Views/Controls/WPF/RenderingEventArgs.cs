/*
 * Carries one Rendered notification: the bitmap info that was drawn and the pixel rectangle that
 * was invalidated, which may be Int32Rect.Empty.
 */
using System.Windows;
using System.Windows.Media;

namespace Ixnevia.Cef.Browser.Views.Controls.WPF
{
    public class RenderingEventArgs
    {
        public BitmapInfo BitmapInfo
        {
            get;
            private set;
        }

        public Int32Rect DirtyRect
        {
            get;
            private set;
        }

        public RenderingEventArgs(
            BitmapInfo bitmapInfo,
            Int32Rect dirtyRect)
        {
            BitmapInfo = bitmapInfo;
            DirtyRect = dirtyRect;
        }
    }
}
