// Part of the plain stand-in of the Windows Runtime: UIElement, FrameworkElement and routed events (Windows.UI.Xaml).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Windows.UI.Core;
using Windows.UI.Xaml.Data;
using Windows.UI.Xaml.Input;

namespace Windows.UI.Xaml
{
    public sealed class RoutedEvent
    {
        internal RoutedEvent() { }
    }

    public class RoutedEventArgs
    {
        public object OriginalSource { get; internal set; }
        internal virtual bool IsHandled => false;
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class UIElement : DependencyObject
    {
        public static RoutedEvent TappedEvent { get; } = new RoutedEvent();
        /// <summary>
        /// These events are internal fields in this stub, while Windows.UI.Xaml exposes
        /// HoldingEvent, KeyDownEvent and KeyUpEvent as public static properties of UIElement.
        /// </summary>
        internal static readonly RoutedEvent HoldingEvent = new RoutedEvent(), KeyDownEvent = new RoutedEvent(), KeyUpEvent = new RoutedEvent(), GotFocusEvent = new RoutedEvent();

        private readonly List<(RoutedEvent Event, Delegate Handler, bool HandledToo)> _handlers = new List<(RoutedEvent, Delegate, bool)>();

        public Visibility Visibility { get; set; }
        public double Opacity { get; set; } = 1.0;
        public bool IsTapEnabled { get; set; } = true;
        public bool IsHoldingEnabled { get; set; } = true;
        public bool IsHitTestVisible { get; set; } = true;

        public event TappedEventHandler Tapped { add => AddHandler(TappedEvent, value, false); remove => RemoveHandler(TappedEvent, value); }
        public event HoldingEventHandler Holding { add => AddHandler(HoldingEvent, value, false); remove => RemoveHandler(HoldingEvent, value); }
        public event KeyEventHandler KeyDown { add => AddHandler(KeyDownEvent, value, false); remove => RemoveHandler(KeyDownEvent, value); }
        public event KeyEventHandler KeyUp { add => AddHandler(KeyUpEvent, value, false); remove => RemoveHandler(KeyUpEvent, value); }
        public event RoutedEventHandler GotFocus { add => AddHandler(GotFocusEvent, value, false); remove => RemoveHandler(GotFocusEvent, value); }

        public void AddHandler(RoutedEvent routedEvent, object handler, bool handledEventsToo)
        {
            if (handler != null) _handlers.Add((routedEvent, (Delegate)handler, handledEventsToo));
        }

        /// <summary>
        /// Private in this stub, unlike Windows.UI.Xaml, where UIElement.RemoveHandler is public;
        /// here it is only reached through the event accessors.
        /// </summary>
        private void RemoveHandler(RoutedEvent routedEvent, Delegate handler)
        {
            var i = _handlers.FindLastIndex(h => h.Event == routedEvent && Equals(h.Handler, handler));
            if (i >= 0) _handlers.RemoveAt(i);
        }

        // Raises a routed event here and then on each ancestor, as a bubbling event does.
        internal void RaiseRoutedEvent(RoutedEvent routedEvent, RoutedEventArgs args)
        {
            args.OriginalSource ??= this;
            for (var element = this; element != null; element = element.RoutingParent)
                foreach (var h in element._handlers.Where(h => h.Event == routedEvent).ToArray())
                {
                    if (args.IsHandled && !h.HandledToo) continue;
                    try
                    {
                        h.Handler.DynamicInvoke(element, args);
                    }
                    catch (TargetInvocationException e) when (e.InnerException != null)
                    {
                        ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                    }
                }
        }

        internal UIElement RoutingParent
        {
            get
            {
                for (var p = InheritanceParent; p != null; p = p.InheritanceParent)
                    if (p is UIElement u) return u;
                return null;
            }
        }

        // The elements shown inside this one (what VisualTreeHelper answers).
        internal virtual IEnumerable<UIElement> VisualChildren()
        {
            yield break;
        }

        internal override IEnumerable<DependencyObject> InheritanceChildren() => VisualChildren().Concat(ExtraInheritanceChildren());

        internal virtual IEnumerable<DependencyObject> ExtraInheritanceChildren()
        {
            if (GetValue(Controls.Primitives.FlyoutBase.AttachedFlyoutProperty) is DependencyObject f) yield return f;
        }

        internal bool IsLive { get; private set; }

        internal void SetLive(bool live)
        {
            if (IsLive == live) return;
            IsLive = live;
            if (this is FrameworkElement fe) fe.QueueLoadedChange(live);
            foreach (var c in VisualChildren().ToArray()) c?.SetLive(live);
        }

        internal void AttachChild(DependencyObject child)
        {
            if (child == null) return;
            child.InheritanceParent = this;
            child.OnInheritedDataContextChanged();
            if (child is UIElement u && IsLive) u.SetLive(true);
        }

        internal void DetachChild(DependencyObject child)
        {
            if (child == null || child.InheritanceParent != this) return;
            child.InheritanceParent = null;
            (child as UIElement)?.SetLive(false);
            child.OnInheritedDataContextChanged();
        }

        // Keeps a single child property's element attached to this one.
        internal T Swap<T>(T old, T now) where T : class
        {
            if (old == now) return now;
            DetachChild(old as DependencyObject);
            if (now is DependencyObject d) AttachChild(d);
            return now;
        }
    }

    public class FrameworkElement : UIElement
    {
        private object _dataContext;
        private Style _style;
        private ResourceDictionary _resources;
        private bool _raisedLoaded;

        internal bool HasDataContext { get; private set; }

        public object DataContext
        {
            get => HasDataContext ? _dataContext : InheritanceParent?.EffectiveDataContext;
            set
            {
                var old = DataContext;
                _dataContext = value;
                HasDataContext = true;
                if (!Equals(old, value)) OnInheritedDataContextChanged();
            }
        }

        internal override object EffectiveDataContext => DataContext;

        public string Name { get; set; } = "";
        public object Tag { get; set; }
        public double Width { get; set; } = double.NaN;
        public double Height { get; set; } = double.NaN;
        public double MinHeight { get; set; }
        public double MaxWidth { get; set; } = double.PositiveInfinity;
        public Thickness Margin { get; set; }
        public HorizontalAlignment HorizontalAlignment { get; set; } = HorizontalAlignment.Stretch;
        public VerticalAlignment VerticalAlignment { get; set; } = VerticalAlignment.Stretch;
        public string Language { get; set; } = "en-US";

        public Style Style
        {
            get => _style;
            set
            {
                if (_style == value) return;
                _style = value;
                value?.ApplyTo(this);
            }
        }

        // No layout runs: the set height, else the parent's, else the window's.
        public double ActualHeight => !double.IsNaN(Height) ? Height : InheritanceParent is FrameworkElement p ? p.ActualHeight : Window.Current.Bounds.Height;

        public ResourceDictionary Resources
        {
            get => _resources ??= new ResourceDictionary();
            set => _resources = value;
        }

        internal ResourceDictionary ResourcesIfAny => _resources;

        public event RoutedEventHandler Loaded;
        public event RoutedEventHandler Unloaded;

        public object FindName(string name) => FindNameCore(name);

        // Loaded / Unloaded are raised through the UI queue, in turn, for the state the element is then in.
        internal void QueueLoadedChange(bool live)
        {
            CoreDispatcher.Main.Post(() =>
            {
                if (IsLive != live || _raisedLoaded == live) return;
                _raisedLoaded = live;
                if (live) OnLoadedCore();
                (live ? Loaded : Unloaded)?.Invoke(this, new RoutedEventArgs { OriginalSource = this });
            });
        }

        internal virtual void OnLoadedCore() { }
    }
}
