// Part of the plain stand-in of the Windows Runtime: a small {Binding} (Windows.UI.Xaml.Data).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using Windows.UI.Xaml.Markup;

namespace Windows.UI.Xaml.Data
{
    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, string language);
        object ConvertBack(object value, Type targetType, object parameter, string language);
    }

    // {Binding Path, Source=..., Converter=..., Mode=TwoWay}: from Source (a CollectionViewSource gives its View) or the DataContext;
    // TwoWay also writes the target's changes back.
    internal sealed class Binding
    {
        /// <summary>
        /// One bool stands for the mode here. True is TwoWay, and false covers both OneWay and
        /// OneTime, which the Windows Runtime keeps apart as BindingMode values.
        /// </summary>
        internal bool TwoWay;
        internal string Path;
        internal object Source;
        internal IValueConverter Converter;
        internal object ConverterParameter;
    }

    // One live binding: reads its path and listens to INotifyPropertyChanged on each step.
    internal sealed class BindingExpression
    {
        private readonly DependencyObject _target;
        private readonly PropertyInfo _property;
        private readonly Binding _binding;
        private readonly List<Action> _unsubscribe = new List<Action>();
        private CollectionViewSource _cvs;
        private bool _detached;
        private bool _refreshing;

        private BindingExpression(DependencyObject target, PropertyInfo property, Binding binding)
        {
            _target = target;
            _property = property;
            _binding = binding;
        }

        internal bool UsesDataContext => _binding.Source == null;

        internal static BindingExpression Attach(DependencyObject target, PropertyInfo property, Binding binding)
        {
            var expression = new BindingExpression(target, property, binding);
            (target.Bindings ??= new List<BindingExpression>()).RemoveAll(b => b._property.Name == property.Name);
            target.Bindings.Add(expression);
            return expression;
        }

        private object Root()
        {
            if (_binding.Source is CollectionViewSource cvs)
            {
                if (_cvs != cvs) (_cvs = cvs).ViewChanged += Refresh;
                return cvs.View;
            }
            if (_binding.Source != null) return _binding.Source;
            return _property.Name == "DataContext" ? _target.InheritanceParent?.EffectiveDataContext : _target.EffectiveDataContext;
        }

        internal void Detach()
        {
            _detached = true;
            Unsubscribe();
            if (_cvs != null) _cvs.ViewChanged -= Refresh;
        }

        private void Unsubscribe()
        {
            foreach (var u in _unsubscribe) u();
            _unsubscribe.Clear();
        }

        internal void Refresh()
        {
            if (_detached) return;
            Unsubscribe();
            var current = Root();
            if (current == null && _binding.Source == null) return; // no data context yet: nothing to read
            foreach (var name in (_binding.Path ?? "").Split('.', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                if (current == null) break;
                if (current is INotifyPropertyChanged npc)
                {
                    PropertyChangedEventHandler handler = (s, e) => { if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == name) Refresh(); };
                    npc.PropertyChanged += handler;
                    _unsubscribe.Add(() => npc.PropertyChanged -= handler);
                }
                var type = current.GetType();
                current = (XamlLoader.FindProperty(type, name) ?? type.GetProperty(name, BindingFlags.Public | BindingFlags.Static))?.GetValue(current);
            }
            // The language argument is always empty in this stub; the Windows Runtime passes the
            // binding's ConverterLanguage.
            if (_binding.Converter != null) current = _binding.Converter.Convert(current, _property.PropertyType, _binding.ConverterParameter, "");
            // A value the target cannot take is dropped, as a binding error is.
            object value;
            try { value = ConvertTo(current, _property.PropertyType); }
            catch (Exception) { return; }
            _refreshing = true;
            try { _property.SetValue(_target, value); }
            catch (Exception e) when (e is ArgumentException || e is InvalidCastException || e.InnerException is ArgumentException) { }
            finally { _refreshing = false; }
        }

        // Mode=TwoWay: the target's new value goes to the last step of the path.
        internal static void UpdateSource(DependencyObject target, string property, object value)
        {
            foreach (var b in target.Bindings?.ToArray() ?? Array.Empty<BindingExpression>())
            {
                if (!b._binding.TwoWay || b._refreshing || b._property.Name != property) continue;
                var steps = (b._binding.Path ?? "").Split('.', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                var current = b.Root();
                for (var i = 0; i < steps.Length - 1 && current != null; i++) current = XamlLoader.FindProperty(current.GetType(), steps[i])?.GetValue(current);
                var p = current == null || steps.Length == 0 ? null : XamlLoader.FindProperty(current.GetType(), steps[^1]);
                // ConvertBack is never called on the way back in this stub, unlike the Windows
                // Runtime, which passes the target's value through the converter's ConvertBack
                // before writing the source.
                p?.SetValue(current, ConvertTo(value, p.PropertyType));
            }
        }

        internal static object ConvertTo(object value, Type type)
        {
            if (value == null) return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
            var t = Nullable.GetUnderlyingType(type) ?? type;
            if (t.IsInstanceOfType(value)) return value;
            if (t == typeof(string)) return global::System.Convert.ToString(value, CultureInfo.CurrentCulture);
            if (value is string s) return XamlLoader.ConvertString(s, t, null, null);
            if (t.IsEnum) return Enum.ToObject(t, value);
            return value is IConvertible && t.IsPrimitive ? global::System.Convert.ChangeType(value, t, CultureInfo.InvariantCulture) : value;
        }
    }
}
