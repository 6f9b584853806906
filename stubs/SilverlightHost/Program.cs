// Stand-in for the browser and its Silverlight plug-in (neither runs here): loads a page app,
// starts its Application with the page URL as location.href, then takes the user's actions from
// standard input, one a line, and prints what the browser would show. See README.md.
//   click NAME | type NAME TEXT | key NAME KEY | enter NAME | leave NAME | select NAME INDEX | show [NAME]
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Shapes;

namespace SilverlightHost
{
    internal static class Program
    {
        private static Assembly appAssembly;
        private static string pageUrl;
        private static Application app;

        private static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: SilverlightHost APP.dll PAGE_URL");
                return 2;
            }
            appAssembly = Assembly.LoadFrom(System.IO.Path.GetFullPath(args[0]));
            pageUrl = new Uri(args[1]).ToString();
            Start();
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (line.Trim() == "") { continue; }
                Guard(() => Act(line.Trim()));
                Finish();
            }
            return 0;
        }

        // A new App and Page on the page URL; the site's storage stays.
        private static void Start()
        {
            HtmlPage.Href = pageUrl;
            HtmlPage.NavigatedTo = null;
            WebClient.Pending.Clear();
            Type appType = appAssembly.GetTypes().First(t => typeof(Application).IsAssignableFrom(t));
            Guard(() =>
            {
                app = (Application)Activator.CreateInstance(appType);
                app.Start();
            });
            Finish();
        }

        // Completes the pending downloads; a page that navigates to itself is reloaded, and its
        // downloads are sent but not completed into the page that has gone.
        private static void Finish()
        {
            while (WebClient.Pending.Count > 0)
            {
                bool leaving = HtmlPage.NavigatedTo == pageUrl;
                Guard(() => WebClient.CompleteNext(!leaving));
            }
            if (HtmlPage.NavigatedTo == pageUrl) { Start(); }
        }

        private static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                if (ex is TargetInvocationException && ex.InnerException != null) { ex = ex.InnerException; }
                Console.WriteLine("error: " + ex.GetType().Name + ": " + ex.Message);
            }
        }

        private static void Act(string line)
        {
            string[] words = line.Split(new[] { ' ' }, 3);
            string verb = words[0];
            if (verb == "show" && words.Length == 1)
            {
                foreach (FrameworkElement el in Tree().OfType<FrameworkElement>().Where(e => !string.IsNullOrEmpty(e.Name) && Shown(e)))
                {
                    Console.WriteLine(el.Name + ": " + Text(el));
                }
                return;
            }
            if (words.Length < 2) { throw new ArgumentException("usage: " + verb + " NAME"); }
            List<FrameworkElement> named = Tree().OfType<FrameworkElement>().Where(e => e.Name == words[1]).ToList();
            if (named.Count == 0) { throw new ArgumentException("no element named " + words[1]); }
            FrameworkElement target = named[0];
            string rest = words.Length > 2 ? words[2] : "";
            switch (verb)
            {
                case "click":
                    // A real pointer raises MouseEnter before a press and MouseLeftButtonUp on
                    // release; this host raises only the one event or PerformClick.
                    if (target is ButtonBase button) { button.PerformClick(); }
                    else { target.RaiseMouseLeftButtonDown(); }
                    break;
                case "type":
                    // Typing in Silverlight raises a KeyDown per key and changes the text a
                    // character at a time; here the whole text is set at once with no key events.
                    if (target is PasswordBox pb) { pb.Password = rest; }
                    else { ((TextBox)target).Text = rest; }
                    break;
                case "key":
                    // The host calls only RaiseKeyDown; a real key press in Silverlight ends with
                    // KeyUp as well.
                    target.RaiseKeyDown((Key)Enum.Parse(typeof(Key), rest, true));
                    break;
                case "enter":
                    target.RaiseMouseEnter();
                    break;
                case "leave":
                    target.RaiseMouseLeave();
                    break;
                case "select":
                    ((Selector)target).SelectedIndex = int.Parse(rest, CultureInfo.InvariantCulture);
                    break;
                case "show":
                    foreach (FrameworkElement el in named) { ShowProperties(el); }
                    break;
                default:
                    throw new ArgumentException("unknown action " + verb);
            }
        }

        private static IEnumerable<UIElement> Tree()
        {
            UIElement root = app?.RootVisual;
            return root == null ? Enumerable.Empty<UIElement>() : new[] { root }.Concat(root.Descendants());
        }

        private static bool Shown(UIElement el)
        {
            for (; el != null; el = el.VisualParent)
            {
                if (el.Visibility != Visibility.Visible || el.Opacity <= 0) { return false; }
            }
            return true;
        }

        // What the element shows: its text, password (masked), content, check, items or points;
        // else the text of its unnamed parts, shapes aside.
        private static string Text(UIElement el)
        {
            List<string> parts = new List<string>();
            switch (el)
            {
                case TextBlock tb: parts.Add(tb.Text); break;
                case TextBox tx: parts.Add(tx.Text); break;
                case PasswordBox pb: parts.Add(new string(pb.PasswordChar, pb.Password.Length)); break;
                case ContentControl cc when !(cc.Content is UIElement): parts.Add(Convert.ToString(cc.Content, CultureInfo.InvariantCulture)); break;
                case ItemsControl ic: parts.Add(string.Join(" | ", ic.Items.Cast<object>().Select(i => Member(i, ic.DisplayMemberPath)))); break;
                case Polyline pl: parts.Add(pl.Points.ToString()); break;
                case Line ln: parts.Add(new Point(ln.X1, ln.Y1) + " " + new Point(ln.X2, ln.Y2)); break;
                default:
                    parts.AddRange(el.VisualChildren.Where(c => !(c is Shape) && string.IsNullOrEmpty((c as FrameworkElement)?.Name) && Shown(c)).Select(Text).Where(t => t != ""));
                    break;
            }
            if (el is ToggleButton toggle) { parts.Add(toggle.IsChecked == true ? "[x]" : "[ ]"); }
            if (el is Control control && !control.IsEnabled) { parts.Add("(disabled)"); }
            return string.Join(" ", parts.Where(p => p != "")).Replace("\r\n", " ").Replace('\n', ' ');
        }

        private static string Member(object item, string path)
        {
            return Convert.ToString(string.IsNullOrEmpty(path) ? item : item?.GetType().GetProperty(path)?.GetValue(item), CultureInfo.InvariantCulture);
        }

        private static void ShowProperties(FrameworkElement el)
        {
            foreach (PropertyInfo p in el.GetType().GetProperties().Where(p => p.GetIndexParameters().Length == 0).OrderBy(p => p.Name))
            {
                object value = p.GetValue(el);
                string text = value is string s ? s
                    : value is UIElement child ? (child as FrameworkElement)?.Name ?? child.GetType().Name
                    : value is IEnumerable list && !(value is System.Windows.Media.PointCollection) ? list.Cast<object>().Count() + " items"
                    : Convert.ToString(value, CultureInfo.InvariantCulture);
                Console.WriteLine(el.Name + "." + p.Name + ": " + text?.Replace("\r\n", " ").Replace('\n', ' '));
            }
        }
    }
}
