// Part of the plain stand-in of the Windows Runtime: Page and Frame navigation (Windows.UI.Xaml.Controls).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text.Json;
using Windows.UI.Xaml.Navigation;

namespace Windows.UI.Xaml.Controls
{
    public class Page : UserControl
    {
        private AppBar _bottomAppBar;

        public Frame Frame { get; internal set; }
        public NavigationCacheMode NavigationCacheMode { get; set; }

        public AppBar BottomAppBar
        {
            get => _bottomAppBar;
            set
            {
                if (_bottomAppBar == value) return;
                DetachChild(_bottomAppBar);
                _bottomAppBar = value;
                if (value == null) return;
                value.InheritanceParent = this;
                value.OnInheritedDataContextChanged();
            }
        }

        protected virtual void OnNavigatedTo(NavigationEventArgs e) { }
        protected virtual void OnNavigatedFrom(NavigationEventArgs e) { }

        internal void InvokeNavigated(bool to, NavigationEventArgs e)
        {
            if (to) OnNavigatedTo(e);
            else OnNavigatedFrom(e);
        }

        internal override IEnumerable<DependencyObject> ExtraInheritanceChildren()
        {
            foreach (var c in base.ExtraInheritanceChildren()) yield return c;
            if (_bottomAppBar != null) yield return _bottomAppBar;
        }
    }

    // Creates the page (or reuses the one cached per NavigationCacheMode), keeps the back stack, calls OnNavigatedFrom / OnNavigatedTo.
    public class Frame : ContentControl
    {
        private readonly Dictionary<Type, Page> _required = new Dictionary<Type, Page>();
        private readonly List<Page> _enabled = new List<Page>();
        private readonly List<(Type Type, object Parameter)> _back = new List<(Type, object)>();
        private (Type Type, object Parameter) _current;

        public int CacheSize { get; set; } = 10;
        public bool CanGoBack => _back.Count > 0;

        public event NavigatedEventHandler Navigated;

        public bool Navigate(Type sourcePageType) => Navigate(sourcePageType, null);

        public bool Navigate(Type sourcePageType, object parameter)
        {
            var page = GetOrCreatePage(sourcePageType);
            if (_current.Type != null) _back.Add(_current);
            Show(page, (sourcePageType, parameter), NavigationMode.New);
            // Always true: there is no Navigating event or OnNavigatingFrom here, so nothing can
            // cancel, while Windows returns false for a cancelled navigation.
            return true;
        }

        public void GoBack()
        {
            if (!CanGoBack) throw new InvalidOperationException("The frame cannot go back.");
            var entry = _back[_back.Count - 1];
            var page = GetOrCreatePage(entry.Type);
            // The popped entry is dropped: there is no forward stack, unlike the Windows Frame
            // with its ForwardStack and GoForward.
            _back.RemoveAt(_back.Count - 1);
            Show(page, entry, NavigationMode.Back);
        }

        private void Show(Page page, (Type, object Parameter) entry, NavigationMode mode)
        {
            var oldPage = mode == NavigationMode.Refresh ? null : Content as Page;
            _current = entry;
            page.Frame = this;
            Content = page;
            var args = new NavigationEventArgs(entry.Parameter, mode);
            oldPage?.InvokeNavigated(false, args);
            Navigated?.Invoke(this, args);
            page.InvokeNavigated(true, args);
        }

        private Page GetOrCreatePage(Type type)
        {
            if (_required.TryGetValue(type, out var page)) return page;
            page = _enabled.FirstOrDefault(p => p.GetType() == type);
            _enabled.Remove(page);
            if (page == null || page.NavigationCacheMode == NavigationCacheMode.Disabled)
            {
                try
                {
                    page = (Page)Activator.CreateInstance(type);
                }
                catch (TargetInvocationException e) when (e.InnerException != null)
                {
                    ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
            }
            if (page.NavigationCacheMode == NavigationCacheMode.Required) _required[type] = page;
            if (page.NavigationCacheMode == NavigationCacheMode.Enabled)
            {
                _enabled.Add(page);
                while (_enabled.Count > Math.Max(CacheSize, 0)) _enabled.RemoveAt(0);
            }
            return page;
        }

        // The navigation state: the back stack then the current page, with simple parameters.
        public string GetNavigationState() =>
            JsonSerializer.Serialize(_back.Append(_current).Where(e => e.Type != null).Select(e =>
                e.Parameter is string || e.Parameter != null && e.Parameter.GetType().IsPrimitive
                    ? new[] { e.Type.AssemblyQualifiedName, e.Parameter.GetType().FullName, Convert.ToString(e.Parameter, CultureInfo.InvariantCulture) }
                    : new[] { e.Type.AssemblyQualifiedName }));

        public void SetNavigationState(string navigationState)
        {
            // An entry holding only a type name gets a null parameter: GetNavigationState writes
            // only string and primitive parameters and leaves others out, where Windows throws on
            // parameters it cannot serialize.
            var entries = JsonSerializer.Deserialize<string[][]>(navigationState).Select(e =>
                (Type.GetType(e[0], true), e.Length > 1 ? Convert.ChangeType(e[2], Type.GetType(e[1]), CultureInfo.InvariantCulture) : null)).ToList();
            _back.Clear();
            if (entries.Count == 0) return;
            _back.AddRange(entries.Take(entries.Count - 1));
            var current = entries[entries.Count - 1];
            Show(GetOrCreatePage(current.Item1), current, NavigationMode.Refresh);
        }
    }
}
