/*
 * Cuts a marked-up window frame image into patches plus layout measurements. The image carries
 * colored marker pixels near its edges. The top 20 rows hold a green run and a black row with two
 * runs. The bottom 20 rows hold a green run, a blue-red-blue row and a black run. The left 20
 * columns hold a black run, and the right 20 columns a blue-red-blue column. findIndicatorCoords
 * locates all of these. CreateSplitPatchImagesOrDefault turns their coordinates into cropped,
 * frozen BitmapSources and Thickness values, or returns null if any marker is missing.
 */
using IxneVia.Client.BL.Utils;
using IxneVia.Client.CommonUtils.Logging;
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using MsImage = System.Windows.Controls.Image;
using WinFormBitmap = System.Drawing.Bitmap;
using WinFormColor = System.Drawing.Color;
using WpfSize = System.Windows.Size;

namespace IxneVia.Client.BL.Skins.Framework
{
    /// <summary>
    /// TopMidLeft, TopMidRight and BotMid are one pixel column wide and MidLeft and MidRight one
    /// pixel row high; the other pieces are the areas between markers. All measurements are in
    /// source-bitmap pixels.
    /// </summary>
    public class WindowPatchImages
    {
        public BitmapSource TopLeft { get; set; }
        public BitmapSource TopMidLeft { get; set; }
        public BitmapSource TopMid { get; set; }
        public BitmapSource TopMidRight { get; set; }
        public BitmapSource TopRight { get; set; }
        /// <summary>
        /// TopMidLeftWidthOffset is how much wider TopRight is than TopLeft, and
        /// TopMidRightWidthOffset is the reverse; at most one of them is nonzero.
        /// </summary>
        public double TopMidLeftWidthOffset { get; set; }
        public double TopMidRightWidthOffset { get; set; }

        public BitmapSource BotLeft { get; set; }
        public BitmapSource BotMid { get; set; }
        public BitmapSource BotRight { get; set; }

        public BitmapSource MidLeft { get; set; }
        public BitmapSource MidRight { get; set; }

        /// <summary>
        /// ContentMargin measures from the frame's inner edges to the red markers. The
        /// ContentWrappers values come from the two blue runs, and InnerMargin equals Margin plus
        /// Size on each side.
        /// </summary>
        public Thickness ContentMargin { get; set; }
        public Thickness ContentWrappersSize { get; set; }
        public Thickness ContentWrappersMargin { get; set; }
        public Thickness ContentWrappersInnerMargin { get; set; }
        public Thickness ContentWrappersMarginReversed { get { return reverseThickness(ContentWrappersMargin); } }
        private static Thickness reverseThickness(Thickness i_Thickness)
        {
            return new Thickness(-i_Thickness.Left, -i_Thickness.Top, -i_Thickness.Right, -i_Thickness.Bottom);
        }

        /// <summary>
        /// Horizontal distance in bitmap columns from the end of the top or bottom green run to the
        /// column just before the second blue run.
        /// </summary>
        public double TopBarRightElementsOffset { get; set; }
        public double BotBarRightElementsOffset { get; set; }
    }
    public static class WindowPatchImageSplitter
    {
        /// <summary>
        /// Every search reads up to 20 pixels in from an edge, so the bitmap needs at least 20 rows
        /// and columns. Returns null when any scan fails; otherwise individual pieces are still
        /// null where their area has zero size.
        /// </summary>
        public static WindowPatchImages CreateSplitPatchImagesOrDefault(WinFormBitmap i_Bitmap, bool i_ShouldFixDPI)
        {
            // topBlackX holds the start and end columns of the two top black runs; topBlackY is
            // their row.
            int[] topBlackX = new int[4]; int topBlackY;
            // botBlueRedX holds the start and end columns of the first blue, the red and the
            // second blue run, in that order. botBlackY is the row of the bottom black run, and
            // botBlackX holds its start and end columns.
            int[] botBlueRedX = new int[6]; int botBlackY;
            int[] botBlackX = new int[2]; int leftBlackX;
            // leftBlackY holds the first and last rows of the black run found in column
            // leftBlackX; rightBlueRedY holds the rows of the blue, red and blue runs in column
            // rightBlueRedX.
            int[] leftBlackY = new int[2]; int[] rightBlueRedY = new int[6];
            int rightBlueRedX;
            // First and last column of the green run near the top and the bottom edge.
            int[] TopGreenX = new int[2];
            int[] BotGreenX = new int[2];

            if (!findIndicatorCoords(i_Bitmap, topBlackX, botBlueRedX, botBlackX, leftBlackY, rightBlueRedY, out topBlackY, out botBlackY, out leftBlackX, out rightBlueRedX, TopGreenX, BotGreenX))
            {
                return null;
            }

            // Piece bounds are inclusive and lie strictly inside leftBlackX, rightBlueRedX,
            // topBlackY and botBlackY, so no marker row or column is copied. Top pieces end on the
            // row above leftBlackY[0], bottom pieces start below leftBlackY[1], and MidLeft and
            // MidRight use row leftBlackY[0] alone. TopLeft ends before topBlackX[0], TopMid lies
            // between the runs, and TopRight starts after topBlackX[3]; only each run's first
            // column is kept. The bottom pieces split around botBlackX the same way.
            var o_Result = new WindowPatchImages()
            {
                TopLeft = PrepareImageSection(i_Bitmap, i_ShouldFixDPI, leftBlackX + 1, topBlackY + 1, topBlackX[0] - 1, leftBlackY[0] - 1),
                TopMidLeft = PrepareImageSection(i_Bitmap, i_ShouldFixDPI, topBlackX[0], topBlackY + 1, topBlackX[0], leftBlackY[0] - 1),
                TopMid = PrepareImageSection(i_Bitmap, i_ShouldFixDPI, topBlackX[1] + 1, topBlackY + 1, topBlackX[2] - 1, leftBlackY[0] - 1),
                TopMidRight = PrepareImageSection(i_Bitmap, i_ShouldFixDPI, topBlackX[2], topBlackY + 1, topBlackX[2], leftBlackY[0] - 1),
                TopRight = PrepareImageSection(i_Bitmap, i_ShouldFixDPI, topBlackX[3] + 1, topBlackY + 1, rightBlueRedX - 1, leftBlackY[0] - 1),
                TopMidLeftWidthOffset = Math.Max(rightBlueRedX - 1 - (topBlackX[3] + 1) - (topBlackX[0] - 1 - (leftBlackX + 1)), 0),
                TopMidRightWidthOffset = Math.Max(topBlackX[0] - 1 - (leftBlackX + 1) - (rightBlueRedX - 1 - (topBlackX[3] + 1)), 0),
                MidLeft = PrepareImageSection(i_Bitmap, i_ShouldFixDPI, leftBlackX + 1, leftBlackY[0], topBlackX[0] - 1, leftBlackY[0]),
                MidRight = PrepareImageSection(i_Bitmap, i_ShouldFixDPI, topBlackX[3] + 1, leftBlackY[0], rightBlueRedX - 1, leftBlackY[0]),
                
                BotLeft = PrepareImageSection(i_Bitmap, i_ShouldFixDPI, leftBlackX + 1, leftBlackY[1] + 1, botBlackX[0] - 1, botBlackY - 1),
                BotMid = PrepareImageSection(i_Bitmap, i_ShouldFixDPI, botBlackX[0], leftBlackY[1] + 1, botBlackX[0], botBlackY - 1),
                BotRight = PrepareImageSection(i_Bitmap, i_ShouldFixDPI, botBlackX[1] + 1, leftBlackY[1] + 1, rightBlueRedX - 1, botBlackY - 1),
                
                ContentMargin = new Thickness(
                    (botBlueRedX[2] - 1 - (leftBlackX + 1) + 1),
                    (rightBlueRedY[2] - 1 - (topBlackY + 1) + 1),
                    (rightBlueRedX - 1 - (botBlueRedX[3] + 1) + 1),
                    (botBlackY - 1 - (rightBlueRedY[3] + 1) + 1)),
                ContentWrappersSize = new Thickness(
                    (botBlueRedX[1] - botBlueRedX[0] + 1),
                    (rightBlueRedY[1] - rightBlueRedY[0] + 1),
                    (botBlueRedX[5] - botBlueRedX[4] + 1),
                    (rightBlueRedY[5] - rightBlueRedY[4] + 1)
                ),
                ContentWrappersMargin = new Thickness(
                    (botBlueRedX[0] - 1 - (leftBlackX + 1) + 1),
                    (rightBlueRedY[0] - 1 - (topBlackY + 1) + 1),
                    (rightBlueRedX - 1 - (botBlueRedX[5] + 1) + 1),
                    (botBlackY - 1 - (rightBlueRedY[5] + 1) + 1)
                ),
                ContentWrappersInnerMargin = new Thickness(
                    (botBlueRedX[1] - (leftBlackX + 1) + 1),
                    (rightBlueRedY[1] - (topBlackY + 1) + 1),
                    (rightBlueRedX - 1 - botBlueRedX[4] + 1),
                    (botBlackY - 1 - rightBlueRedY[4] + 1)
                ),
                TopBarRightElementsOffset = botBlueRedX[4] - 1 - TopGreenX[1],
                BotBarRightElementsOffset = botBlueRedX[4] - 1 - BotGreenX[1],
            };

            // Worked example: take leftBlackX 2, blue runs 5-9 and 90-94, red 15-80 and
            // rightBlueRedX 100. On the left, ContentMargin is 15-2-1 = 12, Size 5, WrappersMargin
            // 5-2-1 = 2 and InnerMargin 9-2 = 7. On the right, ContentMargin is 100-80-1 = 19,
            // WrappersMargin 100-94-1 = 5 and InnerMargin 100-90 = 10.
            return o_Result;
        }

        /// <summary>
        /// All ten pieces are tiny transparent images, while the offsets and thicknesses stay at
        /// zero.
        /// </summary>
        public static WindowPatchImages CreatePlaceholder()
        {
            return new WindowPatchImages()
            {
                TopLeft = createEmptyBitmapSource(),
                TopMidLeft = createEmptyBitmapSource(),
                TopMid = createEmptyBitmapSource(),
                TopMidRight = createEmptyBitmapSource(),
                TopRight = createEmptyBitmapSource(),
                MidLeft = createEmptyBitmapSource(),
                MidRight = createEmptyBitmapSource(),
                BotLeft = createEmptyBitmapSource(),
                BotMid = createEmptyBitmapSource(),
                BotRight = createEmptyBitmapSource(),
            };
        }

        /// <summary>
        /// A 2x2 Indexed1 image with a one-entry palette holding Transparent; a stride of 1 byte
        /// covers each two-pixel row.
        /// </summary>
        private static BitmapSource createEmptyBitmapSource()
        {
            return BitmapSource.Create(
                            pixelWidth: 2,
                            pixelHeight: 2,
                            dpiX: 96,
                            dpiY: 96,
                            pixelFormat: PixelFormats.Indexed1,
                            palette: new BitmapPalette(new System.Collections.Generic.List<System.Windows.Media.Color> { System.Windows.Media.Colors.Transparent }),
                            pixels: new byte[] { 0, 0, 0, 0 },
                            stride: 1);
        }

        /// <summary>
        /// Bounds are inclusive source-bitmap pixels. Returns null for a zero-width or zero-height
        /// area, which happens when i_Right is i_Left - 1 or i_Bottom is i_Top - 1.
        /// </summary>
        public static BitmapSource PrepareImageSection(WinFormBitmap i_Bitmap, bool i_ShouldFixDPI, int i_Left, int i_Top, int i_Right, int i_Bottom)
        {
            // Adding 1 to the far corner makes the bounds inclusive: Left 10 and Right 29 give a
            // 20-pixel-wide rect, while Left 10 and Right 9 give width 0.
            var rect = new Rect(new Point(i_Left, i_Top), new Point(i_Right + 1, i_Bottom + 1));
            if (rect.Width == 0 || rect.Height == 0)
            {
                return null;
            }

            // Copies the area into a new bitmap with the source pixel format, converts it to a WPF
            // image and freezes it so other threads can read it.
            var o_Result = i_Bitmap.Clone(new System.Drawing.RectangleF((float)rect.Left, (float)rect.Top, (float)rect.Width, (float)rect.Height), i_Bitmap.PixelFormat).LoadImageSourceFromBitmap(i_ShouldFixDPI);
            o_Result.Freeze();

            return o_Result;
        }

        /// <summary>
        /// Runs the four scans in the order top, bottom, left, right and stops at the first that
        /// fails; the out values stay -1 for any scan not reached.
        /// </summary>
        private static bool findIndicatorCoords(WinFormBitmap i_Bitmap, int[] topBlackX, int[] botBlueRedX, int[] botBlackX, int[] leftBlackY, int[] rightBlueRedY, out int topBlackY, out int botBlackY, out int leftBlackX, out int rightBlueRedX, int[] topGreenX, int[] botGreenX)
        {
            topBlackY = -1;
            botBlackY = -1;
            leftBlackX = -1;
            rightBlueRedX = -1;

            if (findTopX(i_Bitmap, topBlackX, out topBlackY, topGreenX) 
                && findBotX(i_Bitmap, botBlueRedX, botBlackX, out botBlackY, botGreenX)
                && findLeftY(i_Bitmap, leftBlackY, out leftBlackX) 
                && findRightY(i_Bitmap, rightBlueRedY, out rightBlueRedX))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Scans the bottom 20 rows upward in three phases: the first row holding green, then a
        /// blue-red-blue row above it, then a black run above that. isAlgorithmFail is set once a
        /// phase finds its marker, and the method returns false if a phase never sets it. index and
        /// prevIndex carry across rows, so a run can close on the next row.
        /// </summary>
        private static bool findBotX(WinFormBitmap i_Bitmap, int[] botBlueRedX, int[] botBlackX, out int botBlackY, int[] botGreenX)
        {
            botBlackY = -1;

            int i, j;
            WinFormColor cc;
            int index = 0;
            bool isAlgorithmFail = false;
            int prevIndex = 0;

            for (j = i_Bitmap.Height - 1; j > i_Bitmap.Height - 1 - 20; j--)
            {
                for (i = 0; i < i_Bitmap.Width; i++)
                {
                    cc = i_Bitmap.GetPixel(i, j);

                    if (index == 0 && checkColorIsGreen(cc))
                    {
                        botGreenX[index++] = i;
                    }
                    else if (index == 1 && checkColorIsTransparent(cc))
                    {
                        // prevIndex is the previous pixel's column, so the run ends on the last
                        // pixel before the first fully transparent one; any non-transparent colors
                        // in between count as part of the run.
                        botGreenX[index++] = prevIndex;
                    }

                    if (index > 1)
                    {
                        isAlgorithmFail = true;
                        break;
                    }

                    prevIndex = i;
                }

                if (isAlgorithmFail)
                {
                    break;
                }
            }

            if (!isAlgorithmFail)
            {
                return false;
            }

            index = 0;
            isAlgorithmFail = false;
            prevIndex = 0;
            // move a step
            j--;
            // j still points at the green row after the break, so the blue-red-blue search starts
            // one row above it.
            for (; j > i_Bitmap.Height - 1 - 20; j--)
            {
                for (i = 0; i < i_Bitmap.Width; i++)
                {
                    cc = i_Bitmap.GetPixel(i, j);

                    // End checks run before start checks so one pixel can close a run and open the
                    // next: at index 1, a red pixel records the blue end and then the red start.
                    if ((index == 1 || index == 5) && !checkColorIsBlue(cc))
                    {
                        botBlueRedX[index++] = prevIndex;
                    }
                    if (index == 3 && !checkColorIsRed(cc))
                    {
                        botBlueRedX[index++] = prevIndex;
                    }

                    if ((index == 0 || index == 4) && checkColorIsBlue(cc))
                    {
                        botBlueRedX[index++] = i;
                    }
                    if (index == 2 && checkColorIsRed(cc))
                    {
                        botBlueRedX[index++] = i;
                    }

                    if (index > 5)
                    {
                        isAlgorithmFail = true;
                        break;
                    }

                    prevIndex = i;
                }

                if (isAlgorithmFail)
                {
                    break;
                }
            }

            if (!isAlgorithmFail)
            {
                return false;
            }

            index = 0;
            isAlgorithmFail = false;
            prevIndex = 0;
            // move a step
            j--;
            for (; j > i_Bitmap.Height - 1 - 20; j--)
            {
                for (i = 0; i < i_Bitmap.Width; i++)
                {
                    cc = i_Bitmap.GetPixel(i, j);

                    if (index == 0 && checkColorIsBlack(cc))
                    {
                        botBlackX[index++] = i;
                    }
                    else if (index == 1 && checkColorIsTransparent(cc))
                    {
                        botBlackX[index++] = prevIndex;
                    }

                    if (index > 1)
                    {
                        // The row where the black run closes becomes the bottom frame boundary.
                        botBlackY = j;
                        isAlgorithmFail = true;
                        break;
                    }

                    prevIndex = i;
                }

                if (isAlgorithmFail)
                {
                    break;
                }
            }

            return isAlgorithmFail;
        }

        /// <summary>
        /// Same scheme downward through the top 20 rows: first a green run, then a row below it
        /// with two black runs.
        /// </summary>
        private static bool findTopX(WinFormBitmap i_Bitmap, int[] topBlackX, out int topBlackY, int[] topGreenX)
        {
            topBlackY = -1;
            int i, j;
            WinFormColor cc;
            int index = 0;
            bool isAlgorithmFail = false;
            int prevIndex = 0;

            for (j = 0; j < 20; j++)
            {
                for (i = 0; i < i_Bitmap.Width; i++)
                {
                    cc = i_Bitmap.GetPixel(i, j);

                    if (index == 0 && checkColorIsGreen(cc))
                    {
                        topGreenX[index++] = i;
                    }
                    else if (index == 1 && checkColorIsTransparent(cc))
                    {
                        topGreenX[index++] = prevIndex;
                    }

                    if (index > 1)
                    {
                        isAlgorithmFail = true;
                        break;
                    }

                    prevIndex = i;
                }

                if (isAlgorithmFail)
                {
                    break;
                }
            }

            if (!isAlgorithmFail)
            {
                return false;
            }

            index = 0;
            isAlgorithmFail = false;
            prevIndex = 0;
            // move a step
            j++;
            for (; j < 20; j++)
            {
                for (i = 0; i < i_Bitmap.Width; i++)
                {
                    cc = i_Bitmap.GetPixel(i, j);

                    if ((index == 0 || index == 2) && checkColorIsBlack(cc))
                    {
                        topBlackX[index++] = i;
                    }
                    if ((index == 1 || index == 3) && checkColorIsTransparent(cc))
                    {
                        topBlackX[index++] = prevIndex;
                    }

                    // Reaching the row's last pixel after the first black run has closed rebuilds
                    // all four values from that run's end. Example: a single run 40-45 makes
                    // topBlackX 40, 43, 44, 45. TopMidLeft is then column 40 and TopMidRight
                    // column 44, while TopMid gets width 0 and comes out null.
                    if (index > 1 && i == i_Bitmap.Width - 1)
                    {
                        topBlackX[2] = topBlackX[1] - 1;
                        topBlackX[3] = topBlackX[1];
                        topBlackX[1] = topBlackX[1] - 2;
                        index = 4;
                    }

                    if (index > 3)
                    {
                        topBlackY = j;
                        isAlgorithmFail = true;
                        break;
                    }

                    prevIndex = i;
                }

                if (isAlgorithmFail)
                {
                    break;
                }
            }

            return isAlgorithmFail;
        }

        /// <summary>
        /// Scans the first 20 columns from the left, each from top to bottom, for a black run; the
        /// column where it closes is leftBlackX.
        /// </summary>
        private static bool findLeftY(WinFormBitmap i_Bitmap, int[] leftBlackY, out int leftBlackX)
        {
            leftBlackX = -1;

            int i, j;
            WinFormColor cc;
            int index = 0;
            bool isAlgorithmFail = false;
            int prevIndex = 0;

            for (i = 0; i < 20; i++)
            {
                for (j = 0; j < i_Bitmap.Height; j++)
                {
                    cc = i_Bitmap.GetPixel(i, j);

                    if (index == 0 && checkColorIsBlack(cc))
                    {
                        leftBlackY[index++] = j;           
                    }
                    else if (index == 1 && checkColorIsTransparent(cc))
                    {
                        leftBlackY[index++] = prevIndex;
                    }

                    if (index > 1)
                    {
                        leftBlackX = i;
                        isAlgorithmFail = true;
                        break;
                    }

                    prevIndex = j;
                }

                if (isAlgorithmFail)
                {
                    break;
                }
            }

            return isAlgorithmFail;
        }

        /// <summary>
        /// Scans the last 20 columns from the right edge inward for a blue-red-blue column, with
        /// the same end-before-start ordering as the bottom row scan; the column where the second
        /// blue run closes is rightBlueRedX.
        /// </summary>
        private static bool findRightY(WinFormBitmap i_Bitmap, int[] rightBlueRedY, out int rightBlueRedX)
        {
            rightBlueRedX = -1;

            int i, j;
            WinFormColor cc;
            int index = 0;
            bool isAlgorithmFail = false;
            int prevIndex = 0;

            for (i = i_Bitmap.Width-1; i > i_Bitmap.Width - 1 - 20; i--)
            {
                for (j = 0; j < i_Bitmap.Height; j++)
                {
                    cc = i_Bitmap.GetPixel(i, j);
                    
                    if ((index == 1 || index == 5)&& !checkColorIsBlue(cc))
                    {
                        rightBlueRedY[index++] = prevIndex;
                    }
                    if (index == 3 && !checkColorIsRed(cc))
                    {
                        rightBlueRedY[index++] = prevIndex;
                    }

                    if ((index == 0 || index == 4) && checkColorIsBlue(cc))
                    {
                        rightBlueRedY[index++] = j;
                    }
                    if (index == 2 && checkColorIsRed(cc))
                    {
                        rightBlueRedY[index++] = j;
                    }

                    if (index > 5)
                    {
                        rightBlueRedX = i;
                        isAlgorithmFail = true;
                        break;
                    }

                    prevIndex = j;
                }

                if (isAlgorithmFail)
                {
                    break;
                }
            }

            return isAlgorithmFail;
        }

        /// <summary>
        /// GetPixel returns ARGB colors whose Name is their lowercase hex value, so the color
        /// checks match only exact opaque marker colors, and transparency means alpha exactly 0.
        /// </summary>
        private static bool checkColorIsTransparent(WinFormColor i_Color)
        {
            return i_Color.A == 0;
        }
        private static bool checkColorIsBlack(WinFormColor i_Color)
        {
            return i_Color.Name == "ff000000";
        }
        private static bool checkColorIsBlue(WinFormColor i_Color)
        {
            return i_Color.Name == "ff0000ff";
        }
        private static bool checkColorIsGreen(WinFormColor i_Color)
        {
            return i_Color.Name == "ff00ff00";
        }
        private static bool checkColorIsRed(WinFormColor i_Color)
        {
            return i_Color.Name == "ffff0000";
        }
    }
}
