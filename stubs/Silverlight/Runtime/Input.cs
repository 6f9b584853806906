// Stand-in for Silverlight's System.Windows.Input: the event arguments, keys and cursors the pages use.
using System;

namespace System.Windows.Input
{
    public enum Key { None, Tab, Enter, Escape, Space }

    public class KeyEventArgs : RoutedEventArgs
    {
        public Key Key { get; internal set; }
        public bool Handled { get; set; }
    }

    public delegate void KeyEventHandler(object sender, KeyEventArgs e);

    public class MouseEventArgs : RoutedEventArgs
    {
    }

    public delegate void MouseEventHandler(object sender, MouseEventArgs e);

    public class MouseButtonEventArgs : MouseEventArgs
    {
        public bool Handled { get; set; }
    }

    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);

    public sealed class Cursor
    {
        private readonly string name;
        internal Cursor(string name) { this.name = name; }
        public override string ToString() { return name; }
    }

    public static class Cursors
    {
        public static Cursor Arrow { get; } = new Cursor("Arrow");
        public static Cursor Hand { get; } = new Cursor("Hand");
    }
}

namespace System.Windows.Ink
{
    // Silverlight's ink strokes; the pages import the namespace and draw none.
    public sealed class StrokeCollection
    {
    }
}

namespace System.Windows.Documents
{
    // Silverlight's text runs; the pages import the namespace and use none.
    public abstract class Inline : DependencyObject
    {
    }
}
