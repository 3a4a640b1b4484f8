using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace IxneVia.Client.Core.Controls
{
    /// <summary>
    /// A pie sector filling the element's box, from 12 o'clock clockwise through Angle degrees
    /// (a full circle at 360); preloaders animate its Angle.
    /// </summary>
    public class Sector : Shape
    {
        public static readonly DependencyProperty AngleProperty = DependencyProperty.Register("Angle", typeof(double), typeof(Sector),
            new FrameworkPropertyMetadata(360d, FrameworkPropertyMetadataOptions.AffectsRender));

        public double Angle
        {
            get { return (double)GetValue(AngleProperty); }
            set { SetValue(AngleProperty, value); }
        }

        protected override Geometry DefiningGeometry
        {
            get
            {
                double width = ActualWidth;
                double height = ActualHeight;
                Point center = new Point(width / 2, height / 2);
                double angle = Math.Max(0, Math.Min(360, Angle));
                if (angle >= 360)
                {
                    return new EllipseGeometry(center, width / 2, height / 2);
                }

                double radians = angle * Math.PI / 180;
                Point start = new Point(center.X, 0);
                Point end = new Point(center.X + width / 2 * Math.Sin(radians), center.Y - height / 2 * Math.Cos(radians));
                StreamGeometry geometry = new StreamGeometry();
                using (StreamGeometryContext context = geometry.Open())
                {
                    context.BeginFigure(center, true, true);
                    context.LineTo(start, true, false);
                    context.ArcTo(end, new Size(width / 2, height / 2), 0, angle > 180, SweepDirection.Clockwise, true, false);
                }

                geometry.Freeze();
                return geometry;
            }
        }
    }
}
