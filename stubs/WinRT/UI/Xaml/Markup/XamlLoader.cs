// Part of the plain stand-in of the Windows Runtime: the run-time XAML loader behind Application.LoadComponent.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Data;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;

namespace Windows.UI.Xaml.Markup
{
    // Builds objects from XAML: elements, attributes, attached properties, property elements, content, x:Name / x:Key,
    // resources with {StaticResource} / {ThemeResource}, templates kept as XML, events hooked to the owner's methods, {Binding}.
    internal sealed class XamlLoader
    {
        private const string Presentation = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        private const string X = "http://schemas.microsoft.com/winfx/2006/xaml";
        private static readonly string[] DefaultNamespaces = { "Windows.UI.Xaml.Controls", "Windows.UI.Xaml", "Windows.UI.Xaml.Data", "Windows.UI.Xaml.Controls.Primitives", "Windows.UI.Xaml.Input" };
        private static readonly ConcurrentDictionary<string, XDocument> s_documents = new ConcurrentDictionary<string, XDocument>();

        private readonly object _owner;
        private readonly Dictionary<string, object> _names;
        private readonly List<ResourceDictionary> _scopes;
        private readonly List<BindingExpression> _bindings = new List<BindingExpression>();
        private readonly string _source;

        private XamlLoader(object owner, Dictionary<string, object> names, IEnumerable<ResourceDictionary> scopes, string source)
        {
            _owner = owner;
            _names = names;
            _scopes = scopes.ToList();
            _source = source;
        }

        internal static void LoadComponent(object component, Uri uri)
        {
            // The XAML is read from a file under the application's base directory, named by the
            // URI's path, and each parsed file is kept for the life of the process. The Windows
            // Runtime loads the component from the app package instead.
            var path = Path.Combine(AppContext.BaseDirectory, Uri.UnescapeDataString(uri.AbsolutePath).TrimStart('/'));
            var root = s_documents.GetOrAdd(path, p => File.Exists(p) ? XDocument.Load(p) : throw new XamlParseException("XAML file not found: " + uri)).Root;
            var names = (component as DependencyObject)?.NameScope ?? new Dictionary<string, object>();
            var loader = new XamlLoader(component, names, Array.Empty<ResourceDictionary>(), uri.ToString());
            if (loader.ResolveType(root.Name)?.IsInstanceOfType(component) != true)
                throw loader.Fail("the root element " + root.Name.LocalName + " does not match " + component.GetType().FullName);
            if (component is DependencyObject d) d.NameScope = names;
            loader.Populate(component, root);
            loader.FinishBindings();
        }

        internal static DependencyObject LoadTemplateContent(FrameworkTemplate template)
        {
            var names = new Dictionary<string, object>();
            var loader = new XamlLoader(template.Owner, names, template.ResourceScopes, "template");
            var result = loader.CreateObject(template.Content, out _) as DependencyObject;
            if (result != null) result.NameScope ??= names;
            loader.FinishBindings();
            return result;
        }

        private void FinishBindings()
        {
            foreach (var b in _bindings) b.Refresh();
            _bindings.Clear();
        }

        private XamlParseException Fail(string message) => new XamlParseException(_source + ": " + message);

        // ---------------------------------------------------------------- types and properties

        private Type ResolveType(XName name) => ResolveType(name.NamespaceName, name.LocalName);

        private Type ResolveType(string ns, string name)
        {
            if (ns.StartsWith("using:", StringComparison.Ordinal))
            {
                var full = ns.Substring(6) + "." + name;
                return _owner?.GetType().Assembly.GetType(full)
                    ?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(full)).FirstOrDefault(t => t != null);
            }
            return DefaultNamespaces.Select(n => typeof(DependencyObject).Assembly.GetType(n + "." + name)).FirstOrDefault(t => t != null && t.IsPublic);
        }

        // The public instance property of that name, the most derived one when a property is hidden.
        internal static PropertyInfo FindProperty(Type type, string name)
        {
            PropertyInfo best = null;
            foreach (var p in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
                if (p.Name == name && p.GetIndexParameters().Length == 0 && (best == null || best.DeclaringType.IsAssignableFrom(p.DeclaringType))) best = p;
            return best;
        }

        // ---------------------------------------------------------------- objects

        private object CreateObject(XElement e, out object key)
        {
            key = e.Attribute(XName.Get("Key", X))?.Value;
            var type = ResolveType(e.Name) ?? throw Fail("unknown element <" + e.Name.LocalName + ">");
            var obj = Activator.CreateInstance(type, true);
            if (obj is FrameworkTemplate template)
            {
                template.Content = e.Elements().FirstOrDefault(c => !c.Name.LocalName.Contains('.'));
                template.Owner = _owner;
                template.ResourceScopes = _scopes.ToArray();
                RegisterName(e, obj);
                foreach (var a in e.Attributes()) ApplyAttribute(obj, a, e);
                return obj;
            }
            Populate(obj, e);
            if (key == null && obj is Style style) key = style.TargetType;
            return obj;
        }

        private void RegisterName(XElement e, object obj)
        {
            var name = e.Attribute(XName.Get("Name", X))?.Value ?? (obj is FrameworkElement ? e.Attribute("Name")?.Value : null);
            if (name == null) return;
            _names[name] = obj;
            if (obj is FrameworkElement fe && string.IsNullOrEmpty(fe.Name)) fe.Name = name;
            if (obj is VisualState state) state.Name = name;
        }

        // Applies an element's attributes and children to obj.
        private void Populate(object obj, XElement e)
        {
            RegisterName(e, obj);
            var scopeCount = _scopes.Count;
            var resources = e.Elements().FirstOrDefault(c => c.Name.LocalName.EndsWith(".Resources", StringComparison.Ordinal));
            if (resources != null && obj is FrameworkElement withResources) _scopes.Add(withResources.Resources); // its templates see it too
            if (resources != null) PropertyElement(obj, resources);
            else if (obj is FrameworkElement { ResourcesIfAny: ResourceDictionary own }) _scopes.Add(own);
            foreach (var a in e.Attributes()) ApplyAttribute(obj, a, e);
            var content = new List<(object Value, object Key, XElement Element)>();
            foreach (var c in e.Elements())
            {
                if (c == resources) continue;
                if (c.Name.LocalName.Contains('.')) PropertyElement(obj, c);
                else content.Add((CreateObject(c, out var key), key, c));
            }
            if (content.Count > 0)
            {
                var name = obj.GetType().GetCustomAttribute<ContentPropertyAttribute>(true)?.Name;
                SetOrAdd(obj, name == null ? null : FindProperty(obj.GetType(), name) ?? throw Fail(obj.GetType().Name + " cannot hold content"), content);
            }
            _scopes.RemoveRange(scopeCount, _scopes.Count - scopeCount);
            if (obj is FrameworkElement element && obj != _owner && element.Style == null && FindResource(obj.GetType(), out var implicitStyle) && implicitStyle is Style s)
                element.Style = s;
        }

        private void PropertyElement(object obj, XElement c)
        {
            var local = c.Name.LocalName;
            var dot = local.IndexOf('.');
            var ownerType = ResolveType(c.Name.NamespaceName, local.Substring(0, dot)) ?? throw Fail("unknown type " + local);
            var name = local.Substring(dot + 1);
            var items = c.Elements().Select(child => (CreateObject(child, out var key), key, child)).ToList();
            if (ownerType.IsInstanceOfType(obj) && FindProperty(obj.GetType(), name) is PropertyInfo prop)
                SetOrAdd(obj, prop, items);
            else if (items.Count == 1 && ownerType.GetField(name + "Property", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static)?.GetValue(null) is DependencyProperty dp)
                ((DependencyObject)obj).SetValue(dp, items[0].Item1); // an attached object, e.g. FlyoutBase.AttachedFlyout
            else // an attached collection, e.g. VisualStateManager.VisualStateGroups
                AddToCollection(ownerType.GetMethod("Get" + name)?.Invoke(null, new[] { obj }) ?? throw Fail("cannot set " + local), items);
        }

        private void SetOrAdd(object obj, PropertyInfo prop, List<(object Value, object Key, XElement Element)> items)
        {
            if (prop == null) AddToCollection(obj, items);
            else if (items.Count == 1 && prop.SetMethod != null && (items[0].Value == null || prop.PropertyType.IsInstanceOfType(items[0].Value))) SetProperty(obj, prop, items[0].Value, items[0].Element);
            else AddToCollection(prop.GetValue(obj), items);
        }

        private void AddToCollection(object collection, List<(object Value, object Key, XElement Element)> items)
        {
            foreach (var (value, key, element) in items)
            {
                if (collection is ResourceDictionary rd) rd[key ?? element.Attribute(XName.Get("Name", X))?.Value ?? throw Fail("A resource needs an x:Key or x:Name.")] = value;
                else if (collection is IList list) list.Add(value);
                else if (collection is ICollection<object> c) c.Add(value);
                else throw Fail(collection?.GetType().Name + " cannot hold content");
            }
        }

        // ---------------------------------------------------------------- attributes

        private void ApplyAttribute(object obj, XAttribute a, XElement e)
        {
            var ns = a.Name.NamespaceName;
            var local = a.Name.LocalName;
            // Attributes in any namespace other than the presentation one or a using: namespace
            // are skipped. As a result, x:Uid and design-time attributes have no effect here,
            // whereas the Windows Runtime applies x:Uid localized values.
            if (a.IsNamespaceDeclaration || ns.Length > 0 && ns != Presentation && !ns.StartsWith("using:", StringComparison.Ordinal)) return;
            if (local == "Name" && obj is FrameworkElement) return;
            var dot = local.IndexOf('.');
            if (dot > 0)
            {
                var owner = ResolveType(ns.Length == 0 ? Presentation : ns, local.Substring(0, dot));
                // The attached property gets the raw attribute text: there is no conversion to the
                // property's type and no markup extension is evaluated, whereas Windows Runtime
                // XAML converts the value.
                var dp = owner?.GetProperty(local.Substring(dot + 1) + "Property", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static)?.GetValue(null) as DependencyProperty;
                ((DependencyObject)obj).SetValue(dp ?? throw Fail("unknown attached property " + local), a.Value);
                return;
            }
            var ev = obj.GetType().GetEvent(local);
            if (ev != null)
            {
                HookEvent(obj, ev, a.Value.Trim());
                return;
            }
            var prop = FindProperty(obj.GetType(), local) ?? throw Fail(obj.GetType().Name + " has no property or event '" + local + "'");
            SetProperty(obj, prop, Evaluate(a.Value), e);
        }

        private void SetProperty(object obj, PropertyInfo prop, object value, XElement context)
        {
            var type = prop.PropertyType;
            if (value is Binding binding)
            {
                _bindings.Add(BindingExpression.Attach((DependencyObject)obj, prop, binding));
                return;
            }
            if (value is string s && type != typeof(string) && type != typeof(object)) value = ConvertString(s, type, this, context);
            else if (value != null && !type.IsInstanceOfType(value)) value = BindingExpression.ConvertTo(value, type);
            prop.SetValue(obj, value);
        }

        private void HookEvent(object obj, EventInfo ev, string methodName)
        {
            // Handlers are found by reflection on the owner's type and its base types. The first
            // method of that name whose signature fits the event's delegate is used, static or
            // instance.
            for (var t = _owner?.GetType(); t != null; t = t.BaseType)
                foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != methodName) continue;
                    var handler = m.IsStatic ? Delegate.CreateDelegate(ev.EventHandlerType, m, false) : Delegate.CreateDelegate(ev.EventHandlerType, _owner, m, false);
                    if (handler == null) continue;
                    ev.AddEventHandler(obj, handler);
                    return;
                }
            throw Fail(_owner?.GetType().Name + " has no method " + methodName + " that can handle " + ev.Name);
        }

        // ---------------------------------------------------------------- markup extensions

        private object Evaluate(string text)
        {
            var body = text.Trim();
            if (!body.StartsWith("{", StringComparison.Ordinal) || !body.EndsWith("}", StringComparison.Ordinal)) return text;
            body = body.Substring(1, body.Length - 2).Trim();
            var space = body.IndexOf(' ');
            var name = space < 0 ? body : body.Substring(0, space);
            var rest = space < 0 ? "" : body.Substring(space + 1).Trim();
            // Only StaticResource, ThemeResource and Binding are understood here; x:Bind,
            // TemplateBinding, x:Null and other extensions throw, though the Windows Runtime
            // supports them. ThemeResource is looked up once, like StaticResource, and is not
            // re-evaluated when the theme changes.
            switch (name)
            {
                case "StaticResource":
                case "ThemeResource":
                    return FindResource(rest, out var value) ? value : throw Fail("cannot find resource '" + rest + "'");
                case "Binding":
                    var binding = new Binding();
                    // Only Path, Source, Converter, ConverterParameter and Mode are accepted, and
                    // ElementName, RelativeSource and other Binding properties throw, unlike the
                    // Windows Runtime. Any Mode but TwoWay just leaves TwoWay false, so OneTime
                    // and OneWay are not told apart.
                    foreach (var arg in SplitArguments(rest))
                    {
                        var eq = arg.IndexOf('=');
                        if (eq < 0) binding.Path = arg;
                        else if (arg.Substring(0, eq).Trim() == "Path") binding.Path = arg.Substring(eq + 1).Trim();
                        else if (arg.Substring(0, eq).Trim() == "Source") binding.Source = Evaluate(arg.Substring(eq + 1));
                        else if (arg.Substring(0, eq).Trim() == "Converter") binding.Converter = (Data.IValueConverter)Evaluate(arg.Substring(eq + 1));
                        else if (arg.Substring(0, eq).Trim() == "ConverterParameter") binding.ConverterParameter = Evaluate(arg.Substring(eq + 1));
                        else if (arg.Substring(0, eq).Trim() == "Mode") binding.TwoWay = arg.Substring(eq + 1).Trim() == "TwoWay";
                        else throw Fail("unknown Binding property " + arg);
                    }
                    return binding;
                default:
                    throw Fail("unknown markup extension {" + name + "}");
            }
        }

        // Splits "A, B={C D, E}" at the top-level commas.
        private static IEnumerable<string> SplitArguments(string text)
        {
            var depth = 0;
            var start = 0;
            for (var i = 0; i <= text.Length; i++)
            {
                if (i == text.Length || text[i] == ',' && depth == 0)
                {
                    var part = text.Substring(start, i - start).Trim();
                    if (part.Length > 0) yield return part;
                    start = i + 1;
                }
                else if (text[i] == '{') depth++;
                else if (text[i] == '}') depth--;
            }
        }

        // Own scopes (innermost first), then the application's resources (which fall back to the system's).
        private bool FindResource(object key, out object value)
        {
            for (var i = _scopes.Count - 1; i >= 0; i--)
                if (_scopes[i].TryFind(key, out value)) return true;
            value = null;
            var app = Application.Current?.Resources;
            return app != null && app.TryFind(key, out value) || key is string s && SystemResources.TryFind(s, out value);
        }

        // ---------------------------------------------------------------- value conversion

        internal static object ConvertString(string s, Type type, XamlLoader loader, XElement context)
        {
            // Converts only to the types handled below; any other target, such as Point or
            // CornerRadius, throws, whereas Windows Runtime XAML has converters for many more
            // types.
            var t = Nullable.GetUnderlyingType(type) ?? type;
            var text = s.Trim();
            if (t == typeof(string) || t == typeof(object)) return s;
            if (t.IsEnum) return Enum.Parse(t, text, true);
            if (t.IsPrimitive) return Convert.ChangeType(text, t, CultureInfo.InvariantCulture);
            if (t == typeof(Thickness))
            {
                var v = text.Split(',', ' ').Where(x => x.Length > 0).Select(x => double.Parse(x, CultureInfo.InvariantCulture)).ToArray();
                return v.Length == 1 ? new Thickness(v[0]) : v.Length == 2 ? new Thickness(v[0], v[1], v[0], v[1]) : new Thickness(v[0], v[1], v[2], v[3]);
            }
            if (t == typeof(GridLength))
            {
                if (text == "Auto") return new GridLength(1, GridUnitType.Auto);
                if (text.EndsWith("*", StringComparison.Ordinal)) return new GridLength(text.Length == 1 ? 1 : double.Parse(text.TrimEnd('*'), CultureInfo.InvariantCulture), GridUnitType.Star);
                return new GridLength(double.Parse(text, CultureInfo.InvariantCulture), GridUnitType.Pixel);
            }
            if (t.IsAssignableFrom(typeof(SolidColorBrush)) && Colors.TryParse(text, out var color)) return new SolidColorBrush(color);
            if (t == typeof(Type)) return loader?.ResolveType(Presentation, text) ?? throw new XamlParseException("unknown type '" + s + "'");
            if (t == typeof(DependencyProperty) && loader != null)
            {
                // A Setter's Property: a property of its Style's TargetType.
                var owner = loader.ResolveType(Presentation, context.Parent.Attribute("TargetType").Value);
                return new DependencyProperty(text, FindProperty(owner, text)?.PropertyType ?? typeof(object));
            }
            if (t.IsAssignableFrom(typeof(SymbolIcon))) return new SymbolIcon((Symbol)Enum.Parse(typeof(Symbol), text, true));
            if (t == typeof(InputScope)) return new InputScope { Names = { new InputScopeName { NameValue = (InputScopeNameValue)Enum.Parse(typeof(InputScopeNameValue), text, true) } } };
            throw new XamlParseException("cannot convert '" + s + "' to " + t.Name);
        }
    }
}
