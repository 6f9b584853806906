// Stand-in for Silverlight's System.Windows.Media.Animation: Begin() applies each animation's end
// value to its target at once, as if its time had passed.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace System.Windows
{
    public class PropertyPath
    {
        public PropertyPath(string path) { Path = path; }
        public string Path { get; private set; }
    }
}

namespace System.Windows.Media.Animation
{
    public abstract class Timeline : DependencyObject
    {
        internal string TargetName;
        internal PropertyPath TargetProperty;
    }

    public sealed class Storyboard : Timeline
    {
        internal FrameworkElement Scope;

        public List<Timeline> Children { get; } = new List<Timeline>();

        internal override void AddContent(object child) { Children.Add((Timeline)child); }

        public static void SetTargetName(Timeline element, string name) { element.TargetName = name; }

        public static void SetTargetProperty(Timeline element, PropertyPath path) { element.TargetProperty = path; }

        public void Begin()
        {
            foreach (Timeline t in Children)
            {
                object target = Scope.FindName(t.TargetName);
                PropertyInfo property = target.GetType().GetProperty(t.TargetProperty.Path);
                if (t is DoubleAnimation da && da.To.HasValue)
                {
                    property.SetValue(target, da.To.Value);
                }
                else if (t is ObjectAnimationUsingKeyFrames oa && oa.KeyFrames.Count > 0)
                {
                    // Takes the last key frame in list order; Silverlight orders key frames by
                    // their KeyTime, which this stub does not carry.
                    object value = oa.KeyFrames.Last().Value;
                    property.SetValue(target, value is string s ? Xaml.XamlLoader.Convert(s, property.PropertyType) : value);
                }
            }
        }
    }

    public class DoubleAnimation : Timeline
    {
        public double? To { get; set; }
    }

    public abstract class ObjectKeyFrame : DependencyObject
    {
        public object Value { get; set; }
    }

    public sealed class DiscreteObjectKeyFrame : ObjectKeyFrame
    {
    }

    public sealed class ObjectAnimationUsingKeyFrames : Timeline
    {
        public List<ObjectKeyFrame> KeyFrames { get; } = new List<ObjectKeyFrame>();

        internal override void AddContent(object child) { KeyFrames.Add((ObjectKeyFrame)child); }
    }
}
