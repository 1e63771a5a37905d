/*
 * A Shape that draws a circular arc whose length is proportional to Value on a 0 to 100 scale. The
 * arc starts at the top centre and sweeps clockwise. Value is clamped by a coerce callback and
 * marked AffectsRender, so every change rebuilds the geometry. The stroke defaults to a frozen
 * green brush, the fill to transparent and the thickness to 10.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Instalator.View.Controls
{
    public class CircularProgressBar : Shape
    {
        private static FrameworkPropertyMetadata valueMetadata;
        public static readonly DependencyProperty ValueProperty;

        static CircularProgressBar()
        {
            // Coercion runs before the stored value is used, so the geometry never sees a value
            // outside 0 to 100.
            valueMetadata = new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender, null, new CoerceValueCallback(CoerceValue));
            ValueProperty = DependencyProperty.Register(nameof(Value), typeof(double), typeof(CircularProgressBar), valueMetadata);

            Brush defaultStroke = new SolidColorBrush(Color.FromArgb(255, 6, 176, 37));
            // Frozen so that one default brush can be shared by every instance without change
            // tracking.
            defaultStroke.Freeze();

            StrokeProperty.OverrideMetadata(typeof(CircularProgressBar), new FrameworkPropertyMetadata(defaultStroke));
            FillProperty.OverrideMetadata(typeof(CircularProgressBar), new FrameworkPropertyMetadata(Brushes.Transparent));
            StrokeThicknessProperty.OverrideMetadata(typeof(CircularProgressBar), new FrameworkPropertyMetadata(10.0));
        }

        public double Value
        {
            get => (double)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        private static object CoerceValue(DependencyObject depObj, object baseVal)
        {
            // Clamps to the range: 150 becomes 100, -5 becomes 0, 42.5 stays 42.5.
            return Math.Max(Math.Min((double)baseVal, 100), 0);
        }

        protected override Geometry DefiningGeometry
        {
            get
            {
                double angle1 = 90;
                // Each percent is 3.6 degrees, subtracted so that growth runs clockwise from the
                // top. The added 0.1 keeps the endpoints apart at 100, where angle2 is -269.9 and
                // the sweep is 359.9, so a nearly full circle can still be drawn. At 0, angle2 is
                // 90.1 and the arc is negligible. At 25, angle2 is 0.1, giving an 89.9 degree arc.
                double angle2 = 90 - (Value / 100) * 360 + 0.1;

                // The stroke is centred on the path, so shrinking the radii by the full thickness
                // keeps half a stroke of room on each side. Max with 0 avoids negative sizes when
                // the control is thinner than its stroke.
                double arcWidth = Math.Max(0, RenderSize.Width - StrokeThickness);
                double arcHeight = Math.Max(0, RenderSize.Height - StrokeThickness);

                double oneX = (arcWidth / 2) * Math.Cos(angle1 * Math.PI / 180);
                double oneY = (arcHeight / 2) * Math.Sin(angle1 * Math.PI / 180);

                double twoX = (arcWidth / 2) * Math.Cos(angle2 * Math.PI / 180);
                double twoY = (arcHeight / 2) * Math.Sin(angle2 * Math.PI / 180);

                StreamGeometry geometry = new StreamGeometry();
                using (StreamGeometryContext ctx = geometry.Open())
                {
                    // Y is subtracted because screen Y grows downward; angle 90 therefore lands at
                    // the top centre.
                    ctx.BeginFigure(new Point((RenderSize.Width / 2) + oneX, (RenderSize.Height / 2) - oneY), true, false);
                    // The large-arc flag turns on above a 180 degree sweep. Value 50 gives 179.9
                    // and a small arc, while 75 gives 269.9 and a large arc.
                    ctx.ArcTo(new Point((RenderSize.Width / 2) + twoX, (RenderSize.Height / 2) - twoY), new Size(arcWidth / 2, arcHeight / 2), 0, angle1 - angle2 > 180, SweepDirection.Clockwise, true, false);
                }

                return geometry;
            }
        }
    }
}
