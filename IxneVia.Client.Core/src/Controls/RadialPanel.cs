/*
 * Lays out children on a circle around the panel's center. Each child's attached Radius and Angle
 * give its polar position in degrees. MeasureOverride sizes the panel from the largest radius.
 * ArrangeOverride stores the panel center on each child in the private Center attached property
 * and then calls ArrangeChild. ArrangeChild finds the enclosing panel by walking up the tree and
 * places the child. Changing Angle or Radius on a child calls ArrangeChild directly from its
 * change callback. CompensationAngle counter-rotates every child and, for some values, mirrors the
 * angles.
 */
namespace IxneVia.Client.Core.Controls
{
    using System;
    using System.Windows;
    using IxneVia.Client.Core.ODKv2;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using IxneVia.Client.Core.Managers;

    public sealed class RadialPanel : Panel
    {
        private static readonly Type s_thisType = typeof(RadialPanel);

        /// <summary>
        /// Angle in degrees, default 0. Besides the layout flags, the change callback re-places the
        /// child at once.
        /// </summary>
        public static readonly DependencyProperty AngleProperty =
    DependencyProperty.RegisterAttached("Angle", typeof(double), typeof(RadialPanel),
                                        new FrameworkPropertyMetadata((double)0,
                                                                      FrameworkPropertyMetadataOptions.AffectsMeasure |
                                                                      FrameworkPropertyMetadataOptions.AffectsArrange |
                                                                      FrameworkPropertyMetadataOptions.AffectsParentMeasure |
                                                                      FrameworkPropertyMetadataOptions.AffectsParentArrange |
                                                                      FrameworkPropertyMetadataOptions.AffectsRender,
                                                                      OnAnglePropertyChanged));

        /// <summary>
        /// Distance from the panel center to the child's center, default 0. A child with radius 0
        /// sits centered on the panel center.
        /// </summary>
        public static readonly DependencyProperty RadiusProperty =
            DependencyProperty.RegisterAttached("Radius", typeof(double), typeof(RadialPanel),
                                                new FrameworkPropertyMetadata((double)0,
                                                                              FrameworkPropertyMetadataOptions.AffectsMeasure |
                                                                              FrameworkPropertyMetadataOptions.AffectsArrange |
                                                                              FrameworkPropertyMetadataOptions.AffectsParentMeasure |
                                                                              FrameworkPropertyMetadataOptions.AffectsParentArrange |
                                                                              FrameworkPropertyMetadataOptions.AffectsRender,
                                                                              OnRadiusPropertyChanged));

        /// <summary>
        /// Written only by ArrangeOverride, so it reads (0,0) until the panel's first arrange pass
        /// reaches the child.
        /// </summary>
        private static readonly DependencyProperty CenterProperty =
            DependencyProperty.RegisterAttached("Center", typeof(Point), typeof(RadialPanel),
                                                new FrameworkPropertyMetadata(new Point(),
                                                                              FrameworkPropertyMetadataOptions.AffectsMeasure |
                                                                              FrameworkPropertyMetadataOptions.AffectsArrange |
                                                                              FrameworkPropertyMetadataOptions.AffectsParentMeasure |
                                                                              FrameworkPropertyMetadataOptions.AffectsParentArrange |
                                                                              FrameworkPropertyMetadataOptions.AffectsRender));


        /// <summary>
        /// A plain, non-attached property in degrees. Its remainder mod 360 decides whether
        /// ArrangeChild mirrors angles. Its negation becomes each child's rotation. The Affects
        /// flags trigger a new arrange pass, which re-places every child.
        /// </summary>
        public static readonly DependencyProperty CompensationAngleProperty = DependencyProperty.Register("CompensationAngle",
            typeof(double),
            s_thisType,
            new FrameworkPropertyMetadata((double)0,
                                          FrameworkPropertyMetadataOptions.AffectsMeasure |
                                          FrameworkPropertyMetadataOptions.AffectsArrange |
                                          FrameworkPropertyMetadataOptions.AffectsParentMeasure |
                                          FrameworkPropertyMetadataOptions.AffectsParentArrange |
                                          FrameworkPropertyMetadataOptions.AffectsRender));


        /// <summary>
        /// SetAngle. Set Angle Property
        /// </summary>
        /// <param name="element">the element.</param>
        /// <param name="value">the value.</param>
        public static void SetAngle(UIElement element, double value)
        {
            element.SetValue(AngleProperty, value);
        }

        /// <summary>
        /// GetAngle. Get Angle Property
        /// </summary>
        public static double GetAngle(UIElement element)
        {
            return (double)element.GetValue(AngleProperty);
        }

        /// <summary>
        /// SetRadius. Set Radius Property
        /// </summary>
        public static void SetRadius(UIElement element, double value)
        {
            element.SetValue(RadiusProperty, value);
        }

        /// <summary>
        /// GetRadius. Get Radius Property
        /// </summary>
        /// <param name="element">the element</param>
        /// <returns></returns>
        public static double GetRadius(UIElement element)
        {
            return (double)element.GetValue(RadiusProperty);
        }


        public double CompensationAngle
        {
            get => (double)GetValue(CompensationAngleProperty);
            set => SetValue(CompensationAngleProperty, value);
        }

        /// <summary>
        /// availableSize is ignored; the size depends only on the children's radii.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            double radius = 0;

            foreach (UIElement child in Children)
            {
                // Unlimited space gives each child its natural DesiredSize, which ArrangeChild
                // later uses to center the child on its point.
                child.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                radius = Math.Max(radius, GetRadius(child));
            }

            // Example: radii 40 and 60 give 120x120, and an empty panel gives 0x0. Child sizes are
            // not added, so a child at the largest radius extends half its own size past the edge.
            return new Size(2 * radius, 2 * radius);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // Uses the final size rather than the measured one, so a panel stretched beyond twice
            // the radius keeps the circle centered in the larger area.
            double cx = finalSize.Width / 2;
            double cy = finalSize.Height / 2;

            foreach (UIElement child in Children)
            {
                // The center must be stored before ArrangeChild reads it back.
                SetCenter(child, new Point(cx, cy));
                ArrangeChild(child);
            }

            return finalSize;
        }

        static void OnAnglePropertyChanged(DependencyObject sender,
                                           DependencyPropertyChangedEventArgs args)
        {
            // Can run outside a layout pass. ArrangeChild then returns early if no RadialPanel
            // ancestor is found, and ArrangeOverride places the child later.
            ArrangeChild((sender as UIElement));
        }

        static void OnRadiusPropertyChanged(DependencyObject sender,
                                            DependencyPropertyChangedEventArgs args)
        {
            ArrangeChild((sender as UIElement));
        }

        /// <summary>
        /// SetCenter.
        /// </summary>
        private static void SetCenter(UIElement element, Point value)
        {
            element.SetValue(CenterProperty, value);
        }

        /// <summary>
        /// Gets the inner Center of the element
        /// </summary>
        private static Point GetCenter(UIElement element)
        {
            return (Point)element.GetValue(CenterProperty);
        }

        private static void ArrangeChild(UIElement child)
        {
            var panel = child.FindAncestor<RadialPanel>();
            if (panel == null)
            {
                // Not in a panel yet; ArrangeOverride places the child once it is added.
                return;
            }

            double angle = GetAngle(child);

            // C# % keeps the sign of the left operand. So 450 gives 90 and mirrors, 200 stays 200
            // and does not mirror, and -90 stays -90 and does not mirror.
            var compensation = panel.CompensationAngle % 360;
            if (compensation < 180 && compensation >= 0)
            {
                // Reflects across the vertical axis. With compensation 0, an angle of 30 becomes
                // 150, whose cosine is the negative of cos 30, so x flips while y stays the same.
                angle = 180 - angle;
            }

            // Degrees to radians for Math.Cos and Math.Sin.
            angle *= Math.PI / 180;

            double radius = GetRadius(child);
            Point center = GetCenter(child);
            var size = new Size(child.DesiredSize.Width, child.DesiredSize.Height);

            // Worked example: center (100,100), radius 50, angle 0 with compensation 0 becomes 180
            // degrees. cos is -1, so the child's center is at x 50, and a 20x10 child gets its
            // top-left at (40,95). Because WPF y grows downward, positive sines place children
            // below the center.
            Point childTopLeft = new Point(center.X + radius * Math.Cos(angle) - size.Width / 2,
                                           center.Y + radius * Math.Sin(angle) - size.Height / 2);

            Rect rect = new Rect(childTopLeft, size);
            child.Arrange(rect);

            // A new transform on every arrange replaces any RenderTransform already set on the
            // child.
            child.RenderTransform = new RotateTransform();

            RotateTransform rt = child.RenderTransform as RotateTransform;
            // Counter-rotates by the compensation; for example, 30 gives -30 degrees, pivoting on
            // the child's own center taken from DesiredSize.
            rt.Angle = -panel.CompensationAngle;
            rt.CenterX = child.DesiredSize.Width / 2;
            rt.CenterY = child.DesiredSize.Height / 2;
        }

        public void Flatten()
        {
            var animation = new DoubleAnimationUsingKeyFrames()
            {
            };
            animation.KeyFrames.Add(new SplineDoubleKeyFrame()
            {
                Value = 0,
                KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0))
            });

            animation.KeyFrames.Add(new SplineDoubleKeyFrame()
            {
                Value = 90,
                KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.1))
            });

            animation.KeyFrames.Add(new SplineDoubleKeyFrame()
            {
                Value = 155.0,
                KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.2))
            });

            animation.KeyFrames.Add(new SplineDoubleKeyFrame()
            {
                Value = 202.5,
                KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.3))
            });
        }

        public void UnFaltten()
        {
        }
    }
}
