// Stand-in for Silverlight's XAML parser, behind Application.LoadComponent: builds the element
// tree of an embedded .xaml file into the component, names its parts, wires the named event
// handlers and records {Binding} paths. Attributes for properties the stand-in lacks only style
// the drawing and are skipped.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Xml.Linq;

namespace System.Windows.Xaml
{
    internal static class XamlLoader
    {
        private const string XamlNs = "http://schemas.microsoft.com/winfx/2006/xaml";

        private static readonly string[] Namespaces =
        {
            "System.Windows", "System.Windows.Controls", "System.Windows.Controls.Primitives", "System.Windows.Shapes",
            "System.Windows.Media", "System.Windows.Media.Animation", "System.Windows.Media.Imaging",
        };

        // resourceLocator: /ASSEMBLY;component/RESOURCE
        internal static void Load(object component, Uri resourceLocator)
        {
            string resource = resourceLocator.OriginalString.Substring(resourceLocator.OriginalString.IndexOf(";component/") + 11);
            Assembly assembly = component.GetType().Assembly;
            XElement root;
            using (Stream stream = assembly.GetManifestResourceStream(resource))
            {
                if (stream == null) { throw new IOException("XAML resource not found: " + resourceLocator); }
                root = XElement.Load(stream);
            }
            FrameworkElement scopeRoot = (FrameworkElement)component;
            scopeRoot.NameScope = new Dictionary<string, object>();
            Fill(component, root, scopeRoot);
        }

        private static void Fill(object target, XElement element, FrameworkElement scopeRoot)
        {
            Type type = target.GetType();
            if (target is Storyboard sb) { sb.Scope = scopeRoot; }
            foreach (XAttribute attribute in element.Attributes().Where(a => !a.IsNamespaceDeclaration))
            {
                string name = attribute.Name.LocalName;
                string value = attribute.Value;
                if (attribute.Name.Namespace == XamlNs || name == "Name")
                {
                    if (name == "Name")
                    {
                        if (target is FrameworkElement fe) { fe.Name = value; }
                        // A repeated name replaces the earlier element here, whereas Silverlight's
                        // parser rejects duplicate names in one namescope.
                        scopeRoot.NameScope[value] = target;
                    }
                    continue;
                }
                if (name.Contains('.'))
                {
                    // attached property Owner.Property: set through the owner's static SetProperty
                    Type owner = ResolveType(element.GetDefaultNamespace().NamespaceName, name.Substring(0, name.IndexOf('.')), type.Assembly);
                    MethodInfo setter = owner?.GetMethod("Set" + name.Substring(name.IndexOf('.') + 1), BindingFlags.Public | BindingFlags.Static);
                    if (setter != null) { setter.Invoke(null, new[] { target, Convert(value, setter.GetParameters()[1].ParameterType) }); }
                    continue;
                }
                EventInfo evt = type.GetEvent(name);
                if (evt != null)
                {
                    MethodInfo handler = scopeRoot.GetType().GetMethod(value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    evt.AddEventHandler(target, Delegate.CreateDelegate(evt.EventHandlerType, scopeRoot, handler));
                    continue;
                }
                PropertyInfo property = type.GetProperty(name);
                if (property == null || !property.CanWrite) { continue; }
                if (value.StartsWith("{Binding"))
                {
                    // Only a bare path or Path= is read; with other settings such as Mode or
                    // Converter the whole remainder becomes the path, which names no property and
                    // so binds to null or an empty string.
                    string path = value.Substring(8).TrimEnd('}').Trim();
                    path = path.StartsWith("Path=") ? path.Substring(5) : path;
                    FrameworkElement bound = (FrameworkElement)target;
                    (bound.Bindings = bound.Bindings ?? new List<KeyValuePair<PropertyInfo, string>>()).Add(new KeyValuePair<PropertyInfo, string>(property, path));
                    continue;
                }
                object converted = Convert(value, property.PropertyType);
                // Text this stub cannot convert leaves the property at its default, whereas
                // Silverlight's parser fails the load.
                if (converted != null) { property.SetValue(target, converted); }
            }
            foreach (XElement child in element.Elements())
            {
                string local = child.Name.LocalName;
                if (local.Contains('.'))
                {
                    // property element Owner.Property: its children go into that property's collection
                    PropertyInfo property = type.GetProperty(local.Substring(local.IndexOf('.') + 1));
                    if (property == null) { continue; }
                    // A property element is handled only as a collection or dictionary: the
                    // property's current value is read and the items added to it, whereas
                    // Silverlight can also assign a single object to a property that holds no
                    // collection.
                    object collection = property.GetValue(target);
                    foreach (XElement item in child.Elements())
                    {
                        object created = Create(item, scopeRoot);
                        if (collection is IDictionary dictionary)
                        {
                            dictionary[(string)item.Attribute(XName.Get("Key", XamlNs)) ?? (string)item.Attribute(XName.Get("Name", XamlNs))] = created;
                        }
                        else
                        {
                            ((IList)collection).Add(created);
                        }
                    }
                    continue;
                }
                ((DependencyObject)target).AddContent(Create(child, scopeRoot));
            }
        }

        private static object Create(XElement element, FrameworkElement scopeRoot)
        {
            Type type = ResolveType(element.Name.NamespaceName, element.Name.LocalName, scopeRoot.GetType().Assembly);
            if (type == null) { throw new InvalidOperationException("Unknown XAML element " + element.Name); }
            object created = Activator.CreateInstance(type);
            Fill(created, element, scopeRoot);
            return created;
        }

        private static Type ResolveType(string xmlns, string name, Assembly local)
        {
            if (xmlns.StartsWith("clr-namespace:"))
            {
                string ns = xmlns.Substring(14).Split(';')[0];
                return local.GetType(ns + "." + name) ?? typeof(XamlLoader).Assembly.GetType(ns + "." + name);
            }
            return Namespaces.Select(ns => typeof(XamlLoader).Assembly.GetType(ns + "." + name)).FirstOrDefault(t => t != null);
        }

        // Converts an attribute's text to the property's type; null where the stand-in can't.
        internal static object Convert(string value, Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            CultureInfo inv = CultureInfo.InvariantCulture;
            if (type == typeof(string) || type == typeof(object)) { return value; }
            if (type == typeof(double)) { return double.Parse(value, inv); }
            if (type == typeof(int)) { return int.Parse(value, inv); }
            if (type == typeof(bool)) { return bool.Parse(value); }
            if (type == typeof(char)) { return value[0]; }
            if (type.IsEnum) { return Enum.Parse(type, value, true); }
            if (type == typeof(Thickness))
            {
                double[] n = value.Split(',').Select(s => double.Parse(s, inv)).ToArray();
                return n.Length == 1 ? new Thickness(n[0]) : n.Length == 2 ? new Thickness(n[0], n[1], n[0], n[1]) : new Thickness(n[0], n[1], n[2], n[3]);
            }
            if (type == typeof(Color) || type == typeof(Brush))
            {
                Color color;
                if (value.StartsWith("#"))
                {
                    uint argb = uint.Parse(value.Substring(1), NumberStyles.HexNumber);
                    argb = value.Length == 7 ? argb | 0xFF000000 : argb;
                    color = Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
                }
                else
                {
                    System.Drawing.Color known = System.Drawing.Color.FromName(value);
                    if (!known.IsKnownColor) { return null; }
                    color = Color.FromArgb(known.A, known.R, known.G, known.B);
                }
                return type == typeof(Color) ? color : new SolidColorBrush(color);
            }
            if (type == typeof(ImageSource)) { return new BitmapImage(new Uri(value, UriKind.RelativeOrAbsolute)); }
            // Cursor="Hand" is Cursors.Hand, FontWeight="Bold" is FontWeights.Bold
            Type named = type.Assembly.GetType(type.FullName + "s");
            PropertyInfo member = named?.GetProperty(value, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            if (member != null) { return member.GetValue(null); }
            ConstructorInfo ctor = type.GetConstructor(new[] { typeof(string) });
            return ctor?.Invoke(new object[] { value });
        }
    }
}
