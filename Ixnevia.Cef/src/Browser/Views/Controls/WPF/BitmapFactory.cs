/*
 * Picks the bitmap wrapper a browser view paints into, based on its DPI scale and whether it is a
 * proxy.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Image = System.Drawing.Image;
using PixelFormat = System.Windows.Media.PixelFormat;

namespace Ixnevia.Cef.Browser.Views.Controls.WPF
{
    public class BitmapFactory
    {
        public const int DefaultDpi = 96;

        public static BitmapInfo CreateBitmap(bool isPopup, double dpiScale, bool isProxy = false)
        {
            // Scales above 1, or proxy views, get a WritableBitmapInfo with scaled DPI; for
            // example, 1.5 gives 144 by 144. All other views get an InteropBitmapInfo, which never
            // has IsProxy set.
            if (dpiScale > 1 || isProxy)
            {
                return new WritableBitmapInfo(DefaultDpi * dpiScale, DefaultDpi * dpiScale)
                {
                    IsPopup = isPopup,
                    IsProxy = isProxy
                };
            }
            else
            {
                return new InteropBitmapInfo
                {
                    IsPopup = isPopup
                };
            }
        }
    }
}
