// Part of the plain stand-in of the Windows Runtime: resources, styles, templates and visual states (Windows.UI.Xaml).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Markup;
using Windows.UI.Xaml.Media;

namespace Windows.UI.Xaml
{
    public class ResourceDictionary : DependencyObject
    {
        /// <summary>
        /// Keeps one flat dictionary with no MergedDictionaries or ThemeDictionaries, which the
        /// Windows Runtime class has.
        /// </summary>
        private readonly Dictionary<object, object> _items = new Dictionary<object, object>();

        // The application's dictionary also answers the system (theme) resources.
        internal bool FallsBackToSystem;

        public object this[object key]
        {
            get
            {
                if (TryFind(key, out var v)) return v;
                if (FallsBackToSystem) return SystemResources.TryFind(key as string ?? "", out v) ? v : null;
                throw new KeyNotFoundException("No resource with the key '" + key + "'.");
            }
            set => _items[key] = value;
        }

        internal bool TryFind(object key, out object value) => _items.TryGetValue(key, out value);
    }

    // The system (theme) resources the app asks for.
    internal static class SystemResources
    {
        /// <summary>
        /// Holds just these two system resources, so any other theme resource key is not found
        /// here, unlike in the Windows Runtime.
        /// </summary>
        private static readonly Dictionary<string, object> s_values = new Dictionary<string, object>
        {
            ["SystemColorControlAccentColor"] = Color.FromArgb(255, 27, 161, 226),
            ["ApplicationPageBackgroundThemeBrush"] = new SolidColorBrush(Colors.Black),
        };

        internal static bool TryFind(string key, out object value) => s_values.TryGetValue(key, out value);
    }

    [ContentProperty(Name = "Setters")]
    public sealed class Style : DependencyObject
    {
        public Type TargetType { get; set; }
        public IList<Setter> Setters { get; } = new List<Setter>();

        internal void ApplyTo(FrameworkElement element)
        {
            foreach (var setter in Setters) element.SetValue(setter.Property, setter.Value);
        }
    }

    public sealed class Setter : DependencyObject
    {
        public DependencyProperty Property { get; set; }
        public object Value { get; set; }
    }

    // A template keeps its XAML and builds a new tree from it each time it is loaded.
    public class FrameworkTemplate : DependencyObject
    {
        internal XElement Content;
        internal object Owner;
        internal IReadOnlyList<ResourceDictionary> ResourceScopes = Array.Empty<ResourceDictionary>();

        internal DependencyObject Instantiate() => Content == null ? null : XamlLoader.LoadTemplateContent(this);
    }

    public sealed class DataTemplate : FrameworkTemplate
    {
    }

    public sealed class ControlTemplate : FrameworkTemplate
    {
        public Type TargetType { get; set; }
    }

    [ContentProperty(Name = "States")]
    public sealed class VisualStateGroup : DependencyObject
    {
        public IList<VisualState> States { get; } = new List<VisualState>();
        internal VisualState CurrentState;
    }

    public sealed class VisualState : DependencyObject
    {
        internal string Name;
    }

    public class VisualStateManager : DependencyObject
    {
        private static readonly DependencyProperty VisualStateGroupsProperty = new DependencyProperty("VisualStateGroups", typeof(IList<VisualStateGroup>), null, true);

        public static IList<VisualStateGroup> GetVisualStateGroups(FrameworkElement obj)
        {
            if (!(obj.GetValue(VisualStateGroupsProperty) is IList<VisualStateGroup> groups)) obj.SetValue(VisualStateGroupsProperty, groups = new List<VisualStateGroup>());
            return groups;
        }

        // Records the state in the group (on the control or an element inside it, not in nested controls) that has it.
        public static bool GoToState(Control control, string stateName, bool useTransitions)
        {
            // Only records the state as the group's current one: unlike the Windows Runtime, it
            // runs no storyboard or setters and ignores useTransitions.
            var queue = new Queue<UIElement>(new[] { control });
            while (queue.Count > 0)
            {
                var element = queue.Dequeue();
                foreach (var group in element.GetValue(VisualStateGroupsProperty) as IList<VisualStateGroup> ?? Array.Empty<VisualStateGroup>())
                    if (group.States.FirstOrDefault(s => s.Name == stateName) is VisualState state)
                    {
                        group.CurrentState = state;
                        return true;
                    }
                if (element == control || !(element is Control))
                    foreach (var c in element.VisualChildren()) if (c != null) queue.Enqueue(c);
            }
            return false;
        }
    }
}
