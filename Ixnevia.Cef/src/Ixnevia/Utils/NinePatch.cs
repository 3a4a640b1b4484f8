/*
 * Draws a nine-patch bitmap as a stretchable frame behind a single child, and lays the child out
 * inside a padding read from the same bitmap. Setting Source runs handleSourceChange, which copies
 * the pixels and pulls out the one-pixel border rows and columns. The top row and left column go
 * to createSubimages, which cuts nine frozen slices, and the bottom row and right column go to
 * computePadding. OnRender draws the corners at native size, the edges stretched along one axis
 * and the center stretched both ways. Measure and arrange shrink the child's space by Padding,
 * which a locally set PaddingOverride replaces.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Ixnevia.Utils
{
    public class NinePatch : Decorator
    {
        /// <summary>
        /// The nine slices are rebuilt by createSubimages on each non-null Source change, and
        /// OnRender reads them; they stay unset until a Source has been processed.
        /// </summary>
        private CroppedBitmap m_TopLeftImage;

        private CroppedBitmap m_BottomLeftImage;

        private CroppedBitmap m_TopRightImage;

        private CroppedBitmap m_BottomRightImage;

        private CroppedBitmap m_TopImage;

        private CroppedBitmap m_BottomImage;

        private CroppedBitmap m_LeftImage;

        private CroppedBitmap m_RightImage;

        private CroppedBitmap m_CenterImage;

        /// <summary>
        /// The change callback recomputes the slices and padding, so a new bitmap takes effect
        /// without any other call.
        /// </summary>
        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.Register("Source", typeof(BitmapSource), typeof(NinePatch),
                new PropertyMetadata(handleSourceChange));

        public BitmapSource Source
        {
            get { return (BitmapSource)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        private static void handleSourceChange(DependencyObject sender, DependencyPropertyChangedEventArgs args) =>
            ((NinePatch)sender).handleSourceChange();

        private void handleSourceChange()
        {
            // A null Source leaves the previous slices and padding in place; OnRender also bails
            // out on null, so they are not drawn.
            if (Source == null)
                return;

            BitmapSource source = this.Source;
            // Assumes 4 bytes per pixel with no row padding; for example, a 3×2 image gives
            // rowStride 12 and a 24-byte buffer.
            int rowStride = source.PixelWidth * 4;
            byte[] pixels = new byte[source.PixelHeight * rowStride];
            source.CopyPixels(pixels, source.PixelWidth * 4, 0);
            byte[] topPixelsArr = new byte[rowStride];
            byte[] bottomPixelsArr = new byte[rowStride];
            for (int index = 0; index < source.PixelWidth * 4; ++index)
            {
                topPixelsArr[index] = pixels[index];
                // The bottom border row starts at (PixelHeight - 1) * rowStride, which is byte 12
                // in the 3×2 example.
                bottomPixelsArr[index] = pixels[index + (source.PixelHeight - 1) * rowStride];
            }

            byte[] leftPixelsArr = new byte[source.PixelHeight * 4];
            byte[] rightPixelsArr = new byte[source.PixelHeight * 4];
            int columnOffset = 0;
            // Steps one row at a time, copying the first pixel (left border) and the last pixel,
            // at rowOffset + rowStride - 4 (right border), into 4-byte-per-row column arrays.
            for (int rowOffset = 0; rowOffset < source.PixelHeight * source.PixelWidth * 4; rowOffset += source.PixelWidth * 4)
            {
                leftPixelsArr[columnOffset] = pixels[rowOffset];
                leftPixelsArr[columnOffset + 1] = pixels[rowOffset + 1];
                leftPixelsArr[columnOffset + 2] = pixels[rowOffset + 2];
                leftPixelsArr[columnOffset + 3] = pixels[rowOffset + 3];
                rightPixelsArr[columnOffset] = pixels[rowOffset + rowStride - 4];
                rightPixelsArr[columnOffset + 1] = pixels[rowOffset + 1 + rowStride - 4];
                rightPixelsArr[columnOffset + 2] = pixels[rowOffset + 2 + rowStride - 4];
                rightPixelsArr[columnOffset + 3] = pixels[rowOffset + 3 + rowStride - 4];
                columnOffset += 4;
            }

            // Slices come only from the top and left markers, and padding comes only from the
            // bottom and right markers.
            this.createSubimages(source, topPixelsArr, leftPixelsArr);
            this.computePadding(source, bottomPixelsArr, rightPixelsArr);
        }

        private void computePadding(BitmapSource src, byte[] bottomPixelsArr, byte[] rightPixelsArr)
        {
            int left = findFirstWidth(src, bottomPixelsArr);
            int right = findLastWidth(src, bottomPixelsArr);
            int top = findFirstWidth(src, rightPixelsArr);
            int bottom = findLastWidth(src, rightPixelsArr);
            // m_Padding feeds Padding, which measure and arrange use; InvalidateVisual only
            // schedules a redraw with the new slices.
            this.m_Padding = new Thickness(left, top, right, bottom);
            this.InvalidateVisual();
        }

        /// <summary>
        /// No metadata is given, so the default is an all-zero Thickness.
        /// </summary>
        public static readonly DependencyProperty PaddingOverrideProperty =
            DependencyProperty.Register("PaddingOverride", typeof(Thickness), typeof(NinePatch), null);

        public Thickness PaddingOverride
        {
            get { return (Thickness)GetValue(PaddingOverrideProperty); }
            set { SetValue(PaddingOverrideProperty, value); }
        }

        public Thickness Padding
        {
            get
            {
                // ReadLocalValue sees only a value set directly on this element; a value supplied
                // by a style, for example, does not replace the computed padding.
                var value = ReadLocalValue(PaddingOverrideProperty);
                if (value != DependencyProperty.UnsetValue)
                {
                    return (Thickness)value;
                }

                return m_Padding;
            }
        }

        private static Rect HelperDeflateRect(Rect rt, Thickness thick)
        {
            // Shrinks by the thickness and clamps size at zero: a width of 100 with left 10 and
            // right 15 gives x +10 and width 75, while a width of 20 gives 0.
            return new Rect(rt.Left + thick.Left,
                rt.Top + thick.Top,
                Math.Max(0.0, rt.Width - thick.Left - thick.Right),
                Math.Max(0.0, rt.Height - thick.Top - thick.Bottom));
        }

        protected override Size MeasureOverride(Size constraint)
        {
            UIElement child = Child;
            if (child != null)
            {

                var toDeflateRt = new Rect(constraint);
                toDeflateRt = HelperDeflateRect(toDeflateRt, Padding);

                child.Measure(toDeflateRt.Size);
                // Returns the deflated constraint, not the child's desired size, so the frame asks
                // for all the space it is given minus padding; an unbounded side uses the child's
                // desired size plus padding instead.
                Size result = toDeflateRt.Size;
                // Example: constraint 200×∞ with padding 10,5,10,5 and a child wanting 50×30
                // deflates to 180×∞, then the infinite height becomes 30 + 5 + 5, giving 180×40.
                Thickness padding = Padding;
                if (double.IsInfinity(constraint.Width))
                    result.Width = child.DesiredSize.Width + padding.Left + padding.Right;
                if (double.IsInfinity(constraint.Height))
                    result.Height = child.DesiredSize.Height + padding.Top + padding.Bottom;
                return result;
            }
            return base.MeasureOverride(constraint);
        }

        protected override Size ArrangeOverride(Size arrangeSize)
        {
            UIElement child = Child;
            if (child != null)
            {

                var toDeflateRt = new Rect(arrangeSize);
                toDeflateRt = HelperDeflateRect(toDeflateRt, Padding);

                // The child gets the padded inner rectangle, but the decorator reports the full
                // size so the frame covers all of it.
                child.Arrange(toDeflateRt);
                return arrangeSize;
            }
            return base.ArrangeOverride(arrangeSize);
        }

        private void createSubimages(BitmapSource src, byte[] topPixelsArr, byte[] leftPixelsArr)
        {
            // Widths count pixels between the 1-pixel border and the marker run; the middle is
            // what remains: width 12, start 2, end 3 gives 12 - 2 - 2 - 3 = 5.
            int srcWidthStart = findFirstWidth(src, topPixelsArr);
            int srcWidthEnd = findLastWidth(src, topPixelsArr);
            int srcWidthMiddle = src.PixelWidth - 2 - srcWidthStart - srcWidthEnd;

            int originalHeightStart = findFirstWidth(src, leftPixelsArr);
            int originalHeightEnd = findLastWidth(src, leftPixelsArr);
            int srcHeightMiddle = src.PixelHeight - 2 - originalHeightStart - originalHeightEnd;

            // Every x and y is offset by 1 to skip the marker border, so the slices together cover
            // exactly the inner image.
            m_TopLeftImage = new CroppedBitmap(src, new Int32Rect(1, 1, srcWidthStart, originalHeightStart));
            m_TopImage = new CroppedBitmap(src, new Int32Rect(1 + srcWidthStart, 1, srcWidthMiddle, originalHeightStart));
            m_TopRightImage = new CroppedBitmap(src, new Int32Rect(srcWidthStart + srcWidthMiddle + 1, 1, srcWidthEnd, originalHeightStart));
            m_RightImage = new CroppedBitmap(src, new Int32Rect(srcWidthStart + srcWidthMiddle + 1, originalHeightStart + 1, srcWidthEnd, srcHeightMiddle));

            m_BottomRightImage = new CroppedBitmap(src, new Int32Rect(srcWidthStart + srcWidthMiddle + 1, originalHeightStart + srcHeightMiddle + 1, srcWidthEnd, originalHeightEnd));

            m_BottomImage = new CroppedBitmap(src, new Int32Rect(srcWidthStart + 1, originalHeightStart + srcHeightMiddle + 1, srcWidthMiddle, originalHeightEnd));

            m_BottomLeftImage = new CroppedBitmap(src, new Int32Rect(1, originalHeightStart + srcHeightMiddle + 1, srcWidthStart, originalHeightEnd));

            m_LeftImage = new CroppedBitmap(src, new Int32Rect(1, originalHeightStart + 1, srcWidthStart, srcHeightMiddle));
            m_CenterImage = new CroppedBitmap(src, new Int32Rect(srcWidthStart + 1, originalHeightStart + 1, srcWidthMiddle, srcHeightMiddle));

            // Freeze makes each cropped bitmap read-only, which suits images that are only drawn
            // from then on.
            m_TopLeftImage.Freeze();
            m_BottomLeftImage.Freeze();
            m_TopRightImage.Freeze();
            m_BottomRightImage.Freeze();
            m_TopImage.Freeze();
            m_BottomImage.Freeze();
            m_LeftImage.Freeze();
            m_RightImage.Freeze();
            m_CenterImage.Freeze();
        }

        private static int findFirstWidth(BitmapSource src, byte[] pixelsArr)
        {
            // A marker pixel has byte 1 equal to 0 and byte 3 equal to 255 (zero green and full
            // alpha when the layout is Bgra32); the scan skips the first and last corner pixels.
            int count = pixelsArr.Length / 4;
            for (int i = 1; i < count - 1; i++)
            {
                if ((pixelsArr[i * 4 + 1] == 0) &&
                    (pixelsArr[i * 4 + 3] == 255))
                {
                    // Returns the count of pixels after the corner and before the first marker: a
                    // first marker at index 3 gives 2; no marker gives 0.
                    return (i - 1);
                }
            }
            return (0);
        }

        private static int findLastWidth(BitmapSource src, byte[] pixelsArr)
        {
            int count = pixelsArr.Length / 4;
            for (int i = count - 2; i >= 0; i--)
            {
                if ((pixelsArr[i * 4 + 1] == 0) &&
                    (pixelsArr[i * 4 + 3] == 255))
                {
                    // Counts pixels between the last marker and the final corner pixel: for count
                    // 10 and a last marker at index 6, 10 - 6 - 2 = 2; no marker gives 0.
                    return (count - i - 2);
                }
            }
            return (0);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            ImageSource Source = this.Source;
            if (Source == null)
            {
                return;
            }

            // The stretchable span is the space left after the fixed left and right edge widths,
            // clamped at 0, so a too-small element makes the edges collapse rather than go
            // negative.
            double my_flexibleWidth = Math.Max(0.0, ActualWidth - m_RightImage.PixelWidth - m_LeftImage.PixelWidth);
            double my_flexibleHeight = Math.Max(0.0, ActualHeight - m_BottomImage.PixelHeight - m_TopImage.PixelHeight);

            // Corners keep their pixel size, taken as layout units, and are pinned to the four
            // corners of ActualWidth × ActualHeight.
            drawingContext.DrawImage(m_TopLeftImage, new Rect(0, 0, m_TopLeftImage.PixelWidth, m_TopLeftImage.PixelHeight));
            drawingContext.DrawImage(m_TopRightImage, new Rect(ActualWidth - m_TopRightImage.PixelWidth, 0, m_TopRightImage.PixelWidth, m_TopRightImage.PixelHeight));
            drawingContext.DrawImage(m_BottomLeftImage, new Rect(0, ActualHeight - m_BottomLeftImage.PixelHeight, m_BottomLeftImage.PixelWidth, m_BottomLeftImage.PixelHeight));
            drawingContext.DrawImage(m_BottomRightImage, new Rect(ActualWidth - m_BottomRightImage.PixelWidth, ActualHeight - m_BottomRightImage.PixelHeight, m_BottomRightImage.PixelWidth, m_BottomRightImage.PixelHeight));

            // m_LeftImage has the same width as m_TopLeftImage (both srcWidthStart), so the
            // stretched top edge begins where the corner ends.
            drawingContext.DrawImage(m_TopImage, new Rect(m_LeftImage.PixelWidth, 0, my_flexibleWidth, m_TopImage.PixelHeight));
            drawingContext.DrawImage(m_BottomImage, new Rect(m_LeftImage.PixelWidth, ActualHeight - m_BottomImage.PixelHeight, my_flexibleWidth, m_BottomImage.PixelHeight));
            drawingContext.DrawImage(m_LeftImage, new Rect(0, m_TopImage.PixelHeight, m_LeftImage.PixelWidth, my_flexibleHeight));
            drawingContext.DrawImage(m_RightImage, new Rect(ActualWidth - m_RightImage.PixelWidth, m_TopImage.PixelHeight, m_RightImage.PixelWidth, my_flexibleHeight));
            drawingContext.DrawImage(m_CenterImage, new Rect(m_LeftImage.PixelWidth, m_TopImage.PixelHeight, my_flexibleWidth, my_flexibleHeight));

            base.OnRender(drawingContext);
        }

        /// <summary>
        /// Holds the padding derived from the bottom-row and right-column markers; it stays all
        /// zero until a Source is processed.
        /// </summary>
        private Thickness m_Padding;
    }
}
