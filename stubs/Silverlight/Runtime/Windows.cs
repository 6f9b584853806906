// Stand-in for Silverlight's System.Windows core types: the members the pages use, and the
// parent/child, naming, data-binding and routed-event plumbing behind them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Input;

namespace System.Windows
{
    public class DependencyObject
    {
        internal virtual void AddContent(object child)
        {
            throw new NotSupportedException(GetType().Name + " holds no content");
        }
    }

    public enum Visibility { Visible, Collapsed }
    public enum VerticalAlignment { Top, Center, Bottom, Stretch }
    public enum TextAlignment { Center, Left, Right, Justify }
    public enum TextWrapping { Wrap, NoWrap }

    public struct Thickness
    {
        public Thickness(double uniformLength) : this(uniformLength, uniformLength, uniformLength, uniformLength) { }
        public Thickness(double left, double top, double right, double bottom)
        {
            Left = left; Top = top; Right = right; Bottom = bottom;
        }
        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
        public override string ToString()
        {
            return string.Join(",", new[] { Left, Top, Right, Bottom }.Select(d => d.ToString(CultureInfo.InvariantCulture)));
        }
    }

    public struct Point
    {
        public Point(double x, double y) { X = x; Y = y; }
        public double X { get; set; }
        public double Y { get; set; }
        public override string ToString()
        {
            return X.ToString(CultureInfo.InvariantCulture) + "," + Y.ToString(CultureInfo.InvariantCulture);
        }
    }

    public struct FontWeight
    {
        internal int Weight;
        public override string ToString() { return Weight == 700 ? "Bold" : "Normal"; }
    }

    public static class FontWeights
    {
        public static FontWeight Normal { get { return new FontWeight { Weight = 400 }; } }
        public static FontWeight Bold { get { return new FontWeight { Weight = 700 }; } }
    }

    public class RoutedEventArgs : EventArgs
    {
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public abstract class UIElement : DependencyObject
    {
        public Visibility Visibility { get; set; }
        public double Opacity { get; set; } = 1;

        public event MouseButtonEventHandler MouseLeftButtonDown;
        public event MouseEventHandler MouseEnter;
        public event MouseEventHandler MouseLeave;
        public event KeyEventHandler KeyDown;

        internal UIElement VisualParent;

        internal virtual IEnumerable<UIElement> VisualChildren
        {
            get { return Enumerable.Empty<UIElement>(); }
        }

        internal IEnumerable<UIElement> Descendants()
        {
            foreach (UIElement child in VisualChildren)
            {
                yield return child;
                foreach (UIElement d in child.Descendants())
                {
                    yield return d;
                }
            }
        }

        internal void Adopt(UIElement child)
        {
            if (child == null) { return; }
            child.VisualParent = this;
            (child as FrameworkElement)?.Rebind();
        }

        // Routed events bubble from the element to its parents until one marks them handled.
        internal void RaiseMouseLeftButtonDown()
        {
            MouseButtonEventArgs e = new MouseButtonEventArgs();
            for (UIElement el = this; el != null && !e.Handled; el = el.VisualParent)
            {
                el.MouseLeftButtonDown?.Invoke(el, e);
            }
        }

        internal void RaiseKeyDown(Key key)
        {
            KeyEventArgs e = new KeyEventArgs { Key = key };
            for (UIElement el = this; el != null && !e.Handled; el = el.VisualParent)
            {
                el.KeyDown?.Invoke(el, e);
            }
        }

        internal void RaiseMouseEnter() { MouseEnter?.Invoke(this, new MouseEventArgs()); }
        internal void RaiseMouseLeave() { MouseLeave?.Invoke(this, new MouseEventArgs()); }

        // Height of the element's content when it has no Height of its own: its tallest child.
        internal virtual double ContentHeight()
        {
            return VisualChildren.OfType<FrameworkElement>().Select(c => c.LaidOutHeight()).DefaultIfEmpty(0).Max();
        }
    }

    public class ResourceDictionary : Dictionary<object, object>
    {
    }

    public abstract class FrameworkElement : UIElement
    {
        private object dataContext;

        public string Name { get; set; }
        public double Width { get; set; } = double.NaN;
        public double Height { get; set; } = double.NaN;
        public Thickness Margin { get; set; }
        public VerticalAlignment VerticalAlignment { get; set; }
        public Cursor Cursor { get; set; }
        public ResourceDictionary Resources { get; } = new ResourceDictionary();

        public object DataContext
        {
            get { return dataContext; }
            set { dataContext = value; Rebind(); }
        }

        internal Dictionary<string, object> NameScope;
        internal List<KeyValuePair<PropertyInfo, string>> Bindings;

        public object FindName(string name)
        {
            for (UIElement el = this; el != null; el = el.VisualParent)
            {
                Dictionary<string, object> scope = (el as FrameworkElement)?.NameScope;
                if (scope != null)
                {
                    return scope.TryGetValue(name, out object found) ? found : null;
                }
            }
            return null;
        }

        internal double LaidOutHeight()
        {
            if (Visibility == Visibility.Collapsed) { return 0; }
            return (double.IsNaN(Height) ? ContentHeight() : Height) + Margin.Top + Margin.Bottom;
        }

        // {Binding path} takes the value of path on the DataContext, inherited from the parents.
        internal void Rebind()
        {
            foreach (FrameworkElement el in new UIElement[] { this }.Concat(Descendants()).OfType<FrameworkElement>())
            {
                if (el.Bindings == null) { continue; }
                object source = null;
                // A DataContext set to null on an element is passed over and a parent's value is
                // used, whereas in Silverlight a locally set null would hold.
                for (UIElement p = el; p != null && source == null; p = p.VisualParent)
                {
                    source = (p as FrameworkElement)?.dataContext;
                }
                foreach (KeyValuePair<PropertyInfo, string> b in el.Bindings)
                {
                    // Values are read only here, when this method runs, and changes on the source
                    // are not followed, whereas Silverlight updates a binding when a source
                    // implementing INotifyPropertyChanged raises PropertyChanged; a path naming no
                    // property gives null, or an empty string for a string target.
                    object v = source?.GetType().GetProperty(b.Value)?.GetValue(source);
                    b.Key.SetValue(el, b.Key.PropertyType == typeof(string) ? v?.ToString() ?? "" : v);
                }
            }
        }
    }

    public class StartupEventArgs : EventArgs
    {
    }

    public delegate void StartupEventHandler(object sender, StartupEventArgs e);

    public class Application
    {
        public Application()
        {
            Current = this;
        }

        public static Application Current { get; private set; }

        public UIElement RootVisual { get; set; }

        public event StartupEventHandler Startup;

        internal void Start()
        {
            Startup?.Invoke(this, new StartupEventArgs());
        }

        public static void LoadComponent(object component, Uri resourceLocator)
        {
            Xaml.XamlLoader.Load(component, resourceLocator);
        }
    }
}
