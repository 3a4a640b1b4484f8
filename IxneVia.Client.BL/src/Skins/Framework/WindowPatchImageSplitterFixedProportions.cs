using System.Drawing;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using IxneVia.Client.BL.Utils;

namespace IxneVia.Client.BL.Skins.Framework
{
    public class WindowPatchImages
    {
        public ImageSource TopLeft { get; set; }
        public ImageSource TopMiddle { get; set; }
        public ImageSource TopRight { get; set; }
        public ImageSource BottomMiddle { get; set; }
        public ImageSource BottomLeft { get; set; }
        public ImageSource BottomRight { get; set; }
        public ImageSource MiddleLeft { get; set; }
        public ImageSource MiddleRight { get; set; }
    }
    
    public static class WindowPatchImageSplitter
    {
        /// <summary>
        /// Proportions assume a frame image; for 200x100, corners are 30x30 and side patches 30x40.
        /// </summary>
        public static WindowPatchImages CreateSplitPatchImagesOrDefault(Bitmap i_Bitmap, bool i_ShouldFixDPI)
        {
            WindowPatchImages windowPatch = null;
            if (i_Bitmap != null)
            {
                int width = i_Bitmap.Width;
                int height = i_Bitmap.Height;
                
                int middleTopBottomPatchHeight = (int)(height * 0.2);
                // For 200x100: 200 - 100 + 40 = 140 wide and 20 high.
                int middleTopBottomPatchWidth = width - height + middleTopBottomPatchHeight * 2;

                int outerPatchWidthHeight = (int)(height * 0.3);
                int innerPatchWidth = width - outerPatchWidthHeight * 2;
                int innerPatchHeight = height - outerPatchWidthHeight * 2;
                
                // Equals outerPatchWidthHeight apart from rounding, e.g. 30 for 200x100.
                int middleLeftRightPatchWidth = (width - innerPatchWidth) / 2;
                int middleLeftRightPatchHeight = height - outerPatchWidthHeight * 2;

                windowPatch = new WindowPatchImages();
                windowPatch.TopLeft = PrepareImageSection(i_Bitmap, i_ShouldFixDPI, 0, 0, outerPatchWidthHeight, outerPatchWidthHeight);
                // Taken from the bottom rows, centred at 55% of the width; for 200x100 that is x =
                // 110 - 70 = 40, y = 80.
                windowPatch.TopMiddle = PrepareImageSection(i_Bitmap, i_ShouldFixDPI, (int) (width * 0.55) - middleTopBottomPatchWidth / 2, height - middleTopBottomPatchHeight, middleTopBottomPatchWidth, middleTopBottomPatchHeight);
                windowPatch.TopRight = PrepareImageSection(i_Bitmap, i_ShouldFixDPI, width - outerPatchWidthHeight, 0, outerPatchWidthHeight, outerPatchWidthHeight);
                // For 200x100: inner width 140, so x = 93, y = 66, width 14, height 34.
                windowPatch.BottomMiddle = PrepareImageSection(i_Bitmap, i_ShouldFixDPI, (int)((width / 2) - innerPatchWidth * 0.05), (int) (height * 0.66), (int) (innerPatchWidth * 0.1), height - (int) (height * 0.66));
                windowPatch.BottomLeft = PrepareImageSection(i_Bitmap, i_ShouldFixDPI, 0, height - outerPatchWidthHeight, outerPatchWidthHeight, outerPatchWidthHeight);
                windowPatch.BottomRight = PrepareImageSection(i_Bitmap, i_ShouldFixDPI, width - outerPatchWidthHeight, height - outerPatchWidthHeight, outerPatchWidthHeight, outerPatchWidthHeight);
                // Images under about 3 px high leave no room between corners, so the sides are
                // left null.
                if (middleLeftRightPatchHeight > 0)
                {
                    windowPatch.MiddleLeft = PrepareImageSection(i_Bitmap, i_ShouldFixDPI, 0, outerPatchWidthHeight, middleLeftRightPatchWidth, middleLeftRightPatchHeight);
                    windowPatch.MiddleRight = PrepareImageSection(i_Bitmap, i_ShouldFixDPI, width - middleLeftRightPatchWidth, outerPatchWidthHeight, middleLeftRightPatchWidth, middleLeftRightPatchHeight);
                }
                else
                {
                    windowPatch.MiddleLeft = null;
                    windowPatch.MiddleRight = null;
                }
            }
            return windowPatch;
        }

        public static BitmapSource PrepareImageSection(Bitmap i_Bitmap, bool i_ShouldFixDPI, int i_XSource, int i_YSource, int i_Width, int i_Height)
        {
            // A non-positive size gives null instead of an exception.
            if (i_Height <= 0 || i_Width <= 0)
                return null;
            
            BitmapSource returnBitmapSource;

            //make units independent
            int dpiX = (int) ImageUtils.DpiX;
            int dpiY = (int) ImageUtils.DpiY;

            // Perform no transformation if it's disabled in the settings file or if the image was generated for a supported resolution
            if (!i_ShouldFixDPI || ImageUtils.CurrentResolutionLevel != ImageUtils.ResolutionLevel.Unknown)
            {
                returnBitmapSource = i_Bitmap.CropSmoothly(new Rectangle(i_XSource, i_YSource, i_Width, i_Height));
            }
            else
            {
                // Resize the image using a bicubic algorithm. Do not allow disposal of the original image until later, as we may still need it.
                {
                    // Scales relative to 96 DPI; at 144 DPI a 100 px high image becomes 150.
                    int newHeight = (int) (dpiY / 96.0 * i_Bitmap.Height);
                    int newWidth = (int) (dpiX / 96.0 * i_Bitmap.Width);
                    using (Bitmap resized = i_Bitmap.ResizeSmoothly(newWidth, newHeight))
                    {
                        returnBitmapSource = ImageUtils.BitmapImageFromBitmap(
                            resized.CropSmoothly(new Rectangle(ImageUtils.ConvertPxToDpi(i_XSource, i_YSource),
                                ImageUtils.ConvertPxToDpi(i_Width, i_Height))));
                    }

                    return returnBitmapSource;
                }
            }

            return returnBitmapSource;
        }
    }
}
