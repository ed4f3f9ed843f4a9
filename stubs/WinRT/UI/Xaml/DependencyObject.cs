// Part of the plain stand-in of the Windows Runtime: dependency properties and objects (Windows.UI.Xaml).
using System;
using System.Collections.Generic;
using Windows.UI.Core;
using Windows.UI.Xaml.Data;
using Windows.UI.Xaml.Markup;

namespace Windows.UI.Xaml
{
    // A property by name: attached ones are stored on the object, the others are its CLR property.
    public sealed class DependencyProperty
    {
        internal readonly string Name;
        internal readonly Type PropertyType;
        internal readonly object Default;
        internal readonly bool IsAttached;

        internal DependencyProperty(string name, Type type, object defaultValue = null, bool attached = false)
        {
            Name = name;
            PropertyType = type;
            Default = defaultValue;
            IsAttached = attached;
        }
    }

    public class DependencyObject
    {
        private Dictionary<DependencyProperty, object> _attached;
        internal DependencyObject InheritanceParent;
        internal List<BindingExpression> Bindings;
        internal Dictionary<string, object> NameScope;

        public CoreDispatcher Dispatcher => CoreDispatcher.Main;

        /// <summary>
        /// Internal in this stub, though GetValue is public on the Windows Runtime class.
        /// </summary>
        internal object GetValue(DependencyProperty dp)
        {
            if (!dp.IsAttached) return XamlLoader.FindProperty(GetType(), dp.Name).GetValue(this);
            return _attached != null && _attached.TryGetValue(dp, out var v) ? v : dp.Default;
        }

        public void SetValue(DependencyProperty dp, object value)
        {
            if (!dp.IsAttached)
            {
                var p = XamlLoader.FindProperty(GetType(), dp.Name);
                p.SetValue(this, BindingExpression.ConvertTo(value, p.PropertyType));
                return;
            }
            (_attached ??= new Dictionary<DependencyProperty, object>())[dp] = BindingExpression.ConvertTo(value, dp.PropertyType);
        }

        public void ClearValue(DependencyProperty dp)
        {
            // For a property that is not attached, this writes the default through the CLR setter,
            // which still counts as a set value. The Windows Runtime instead removes the local
            // value, so a style or inherited value can show again.
            if (dp.IsAttached) _attached?.Remove(dp);
            else SetValue(dp, dp.Default);
        }

        // The objects that inherit DataContext and names from this one.
        internal virtual IEnumerable<DependencyObject> InheritanceChildren()
        {
            yield break;
        }

        internal virtual object EffectiveDataContext => InheritanceParent?.EffectiveDataContext;

        internal void OnInheritedDataContextChanged()
        {
            if (Bindings != null)
                foreach (var b in Bindings.ToArray()) if (b.UsesDataContext) b.Refresh();
            foreach (var child in InheritanceChildren())
                if (!(child is FrameworkElement fe && fe.HasDataContext)) child?.OnInheritedDataContextChanged();
        }

        internal void DetachBindingsDeep()
        {
            if (Bindings != null) foreach (var b in Bindings) b.Detach();
            Bindings = null;
            foreach (var child in InheritanceChildren()) child?.DetachBindingsDeep();
        }

        // Looks a name up in the nearest name scopes, then the subtree.
        internal object FindNameCore(string name)
        {
            for (var d = this; d != null; d = d.InheritanceParent)
                if (d.NameScope != null && d.NameScope.TryGetValue(name, out var found)) return found;
            return FindInSubtree(this, name);
        }

        private static object FindInSubtree(DependencyObject d, string name)
        {
            if (d == null) return null;
            if (d is FrameworkElement fe && fe.Name == name) return fe;
            if (d.NameScope != null && d.NameScope.TryGetValue(name, out var found)) return found;
            foreach (var c in d.InheritanceChildren())
                if (FindInSubtree(c, name) is object r) return r;
            return null;
        }
    }
}
