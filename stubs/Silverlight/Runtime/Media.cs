// Stand-in for Silverlight's drawing types (System.Windows.Media, .Imaging, .Shapes): they hold
// what the pages set and read; nothing is drawn.
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace System.Windows.Media
{
    public struct Color
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b)
        {
            return new Color { A = a, R = r, G = g, B = b };
        }

        public override string ToString() { return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", A, R, G, B); }
    }

    public static class Colors
    {
        public static Color Black { get { return Color.FromArgb(255, 0, 0, 0); } }
    }

    public abstract class Brush : DependencyObject
    {
    }

    public class SolidColorBrush : Brush
    {
        public SolidColorBrush(Color color) { Color = color; }
        public Color Color { get; set; }
        public override string ToString() { return Color.ToString(); }
    }

    public abstract class ImageSource : DependencyObject
    {
    }

    public class PointCollection : Collection<Point>
    {
        public override string ToString() { return string.Join(" ", this.Select(p => p.ToString())); }
    }
}

namespace System.Windows.Media.Imaging
{
    public class BitmapImage : ImageSource
    {
        public BitmapImage(Uri uriSource) { UriSource = uriSource; }
        public Uri UriSource { get; set; }
        public override string ToString() { return UriSource?.OriginalString; }
    }
}

namespace System.Windows.Shapes
{
    using System.Windows.Media;

    /// <summary>
    /// This Shape keeps only Stroke and StrokeThickness; Silverlight's Shape also has Fill, Stretch
    /// and the dash, cap and join properties.
    /// </summary>
    public abstract class Shape : FrameworkElement
    {
        public Brush Stroke { get; set; }
        public double StrokeThickness { get; set; } = 1;
    }

    public class Rectangle : Shape
    {
    }

    public class Ellipse : Shape
    {
    }

    /// <summary>
    /// This Path has no Data, which in Silverlight holds the geometry the path draws.
    /// </summary>
    public class Path : Shape
    {
    }

    public class Line : Shape
    {
        public double X1 { get; set; }
        public double Y1 { get; set; }
        public double X2 { get; set; }
        public double Y2 { get; set; }
    }

    public class Polyline : Shape
    {
        public PointCollection Points { get; } = new PointCollection();
    }
}
