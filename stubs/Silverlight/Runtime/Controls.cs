// Stand-in for Silverlight's controls (System.Windows.Controls and .Primitives): the members the
// pages use, with RadioButton groups, CheckBox, ListBox selection and ScrollViewer scrolling.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace System.Windows.Controls
{
    public enum Orientation { Vertical, Horizontal }

    public class UIElementCollection : Collection<UIElement>
    {
        private readonly UIElement owner;

        internal UIElementCollection(UIElement owner) { this.owner = owner; }

        protected override void InsertItem(int index, UIElement item)
        {
            base.InsertItem(index, item);
            // An element that already has a parent is moved under this owner without error,
            // whereas Silverlight throws when such an element is added.
            owner.Adopt(item);
        }

        protected override void RemoveItem(int index)
        {
            this[index].VisualParent = null;
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            foreach (UIElement item in this) { item.VisualParent = null; }
            base.ClearItems();
        }
    }

    public abstract class Panel : FrameworkElement
    {
        protected Panel() { Children = new UIElementCollection(this); }

        public UIElementCollection Children { get; private set; }

        internal override IEnumerable<UIElement> VisualChildren { get { return Children; } }

        internal override void AddContent(object child) { Children.Add((UIElement)child); }
    }

    public class StackPanel : Panel
    {
        public Orientation Orientation { get; set; }

        internal override double ContentHeight()
        {
            if (Orientation == Orientation.Horizontal) { return base.ContentHeight(); }
            return Children.OfType<FrameworkElement>().Sum(c => c.LaidOutHeight());
        }
    }

    public class Grid : Panel
    {
    }

    public class Canvas : Panel
    {
    }

    public class Border : FrameworkElement
    {
        private UIElement child;

        public Brush Background { get; set; }

        public UIElement Child
        {
            get { return child; }
            set { child = value; Adopt(value); }
        }

        internal override IEnumerable<UIElement> VisualChildren
        {
            get { return child == null ? Enumerable.Empty<UIElement>() : new[] { child }; }
        }

        internal override void AddContent(object content) { Child = (UIElement)content; }
    }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; } = "";
        public double FontSize { get; set; } = 11;
        public FontWeight FontWeight { get; set; } = FontWeights.Normal;
        public Brush Foreground { get; set; }
        public TextAlignment TextAlignment { get; set; } = TextAlignment.Left;
        public TextWrapping TextWrapping { get; set; } = TextWrapping.NoWrap;

        internal override double ContentHeight() { return Text == "" ? 0 : Text.Split('\n').Length * FontSize * 4 / 3; }
    }

    public class Image : FrameworkElement
    {
        public ImageSource Source { get; set; }
    }

    public class Control : FrameworkElement
    {
        public bool IsEnabled { get; set; } = true;

        /// <summary>
        /// No focus is tracked and nothing changes: the result depends only on this control's own
        /// IsEnabled and Visibility, whereas Silverlight also returns false for a control outside
        /// the live tree or with IsTabStop false.
        /// </summary>
        public bool Focus() { return IsEnabled && Visibility == Visibility.Visible; }
    }

    public class ContentControl : Control
    {
        private object content;

        public object Content
        {
            get { return content; }
            set { content = value; Adopt(value as UIElement); }
        }

        internal override IEnumerable<UIElement> VisualChildren
        {
            get { return content is UIElement el ? new[] { el } : Enumerable.Empty<UIElement>(); }
        }

        internal override void AddContent(object child) { Content = child; }
    }

    public class UserControl : ContentControl
    {
    }

    public class Button : ButtonBase
    {
    }

    public class RadioButton : ToggleButton
    {
        public string GroupName { get; set; }

        internal override void OnClick()
        {
            IsChecked = true;
            base.OnClick();
        }

        // Checking one button of a group (same GroupName under the same root) unchecks the others.
        internal override void OnChecked()
        {
            UIElement root = this;
            while (root.VisualParent != null) { root = root.VisualParent; }
            foreach (RadioButton other in root.Descendants().OfType<RadioButton>().ToList())
            {
                // Buttons with no GroupName all count as one group across the whole tree here,
                // whereas Silverlight groups those by their shared parent.
                if (other != this && other.GroupName == GroupName) { other.IsChecked = false; }
            }
            base.OnChecked();
        }
    }

    public class CheckBox : ToggleButton
    {
        internal override void OnClick()
        {
            IsChecked = IsChecked != true;
            base.OnClick();
        }
    }

    public class TextBox : Control
    {
        public string Text { get; set; } = "";
    }

    public class PasswordBox : Control
    {
        public string Password { get; set; } = "";
        public char PasswordChar { get; set; } = '●';
    }

    public class TextChangedEventArgs : RoutedEventArgs
    {
    }

    public class SelectionChangedEventArgs : RoutedEventArgs
    {
    }

    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

    public class ItemCollection : Collection<object>
    {
    }

    public class ItemsControl : Control
    {
        private IEnumerable itemsSource;

        public ItemCollection Items { get; } = new ItemCollection();
        public string DisplayMemberPath { get; set; }

        public IEnumerable ItemsSource
        {
            get { return itemsSource; }
            set
            {
                itemsSource = value;
                Items.Clear();
                // Items is a copy taken at this moment, so later changes to the source are not
                // seen, whereas Silverlight follows a source that raises collection change
                // notifications.
                foreach (object item in value ?? new object[0]) { Items.Add(item); }
                OnItemsReset();
            }
        }

        internal virtual void OnItemsReset() { }
    }

    public class ListBox : Selector
    {
    }

    public class ScrollViewer : ContentControl
    {
        public double VerticalOffset { get; private set; }

        // The content's height less the viewer's own.
        public double ScrollableHeight
        {
            get { return Math.Max(0, ContentHeight() - (double.IsNaN(Height) ? 0 : Height)); }
        }

        public void ScrollToVerticalOffset(double offset)
        {
            VerticalOffset = Math.Max(0, Math.Min(offset, ScrollableHeight));
        }
    }
}

namespace System.Windows.Controls.Primitives
{
    public abstract class ButtonBase : ContentControl
    {
        public event RoutedEventHandler Click;

        internal virtual void OnClick()
        {
            Click?.Invoke(this, new RoutedEventArgs());
        }

        internal void PerformClick()
        {
            if (IsEnabled) { OnClick(); }
        }
    }

    public class ToggleButton : ButtonBase
    {
        private bool? isChecked = false;

        public event RoutedEventHandler Checked;
        public event RoutedEventHandler Unchecked;

        public bool? IsChecked
        {
            get { return isChecked; }
            set
            {
                if (isChecked == value) { return; }
                isChecked = value;
                // Setting null raises no event here, whereas Silverlight raises Indeterminate.
                if (value == true) { OnChecked(); }
                else if (value == false) { Unchecked?.Invoke(this, new RoutedEventArgs()); }
            }
        }

        internal virtual void OnChecked()
        {
            Checked?.Invoke(this, new RoutedEventArgs());
        }
    }

    public class Selector : ItemsControl
    {
        private int selectedIndex = -1;

        public event SelectionChangedEventHandler SelectionChanged;

        public int SelectedIndex
        {
            get { return selectedIndex; }
            set
            {
                if (value < -1 || value >= Items.Count) { throw new ArgumentOutOfRangeException(nameof(value)); }
                if (selectedIndex == value) { return; }
                selectedIndex = value;
                SelectionChanged?.Invoke(this, new SelectionChangedEventArgs());
            }
        }

        public object SelectedItem
        {
            get { return selectedIndex < 0 ? null : Items[selectedIndex]; }
        }

        internal override void OnItemsReset()
        {
            SelectedIndex = -1;
        }
    }
}
