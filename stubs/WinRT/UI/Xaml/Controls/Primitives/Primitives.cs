// Part of the plain stand-in of the Windows Runtime: button and range bases, flyouts and popups (Windows.UI.Xaml.Controls.Primitives).
using System;
using System.Collections.Generic;
using Windows.UI.Xaml.Markup;

namespace Windows.UI.Xaml.Controls.Primitives
{
    public class ButtonBase : ContentControl
    {
        public event RoutedEventHandler Click;

        // What a finger's click does: toggles, raises Click, then what the button does after.
        internal void PerformClick()
        {
            if (!IsEnabled) return;
            if (this is ToggleButton t) t.IsChecked = t.IsChecked == false;
            Click?.Invoke(this, new RoutedEventArgs { OriginalSource = this });
            if (this is HyperlinkButton { NavigateUri: Uri uri }) System.HostLog.AddLine("launch: " + uri);
        }
    }

    public class ToggleButton : ButtonBase
    {
        public bool? IsChecked { get; set; } = false;
    }

    public class RangeBase : Control
    {
        public double Maximum { get; set; } = 1;
        public double Value { get; set; }
    }

    // A flyout is open on the host's screen while it is listed in HostScreen.Flyouts.
    public abstract class FlyoutBase : DependencyObject
    {
        internal static readonly DependencyProperty AttachedFlyoutProperty = new DependencyProperty("AttachedFlyout", typeof(FlyoutBase), null, true);

        internal bool IsOpen { get; private set; }

        public event EventHandler<object> Opened;

        public void ShowAt(FrameworkElement placementTarget)
        {
            if (IsOpen) return;
            if (InheritanceParent == null && placementTarget != null)
            {
                InheritanceParent = placementTarget;
                OnInheritedDataContextChanged();
            }
            IsOpen = true;
            OnOpening();
            HostScreen.OpenFlyout(this);
            Opened?.Invoke(this, null);
        }

        // Closes the flyout; answered true when it is closed by a choice, false when dismissed.
        internal void Close(object result = null)
        {
            if (!IsOpen) return;
            IsOpen = false;
            HostScreen.CloseFlyout(this);
            OnClosed(result);
        }

        internal virtual void OnOpening() { }
        internal virtual void OnClosed(object result) { }

        // What the host's "menu <index>" does on this flyout.
        internal abstract bool Choose(int index);

        public static FlyoutBase GetAttachedFlyout(FrameworkElement element) => (FlyoutBase)element.GetValue(AttachedFlyoutProperty);
    }

    public abstract class PickerFlyoutBase : FlyoutBase
    {
        public string Title { get; set; }
    }

    // A popup is open on the host's screen while IsOpen (also listed in HostScreen.Popups).
    [ContentProperty(Name = "Child")]
    public sealed class Popup : FrameworkElement
    {
        private UIElement _child;
        private bool _isOpen;

        public UIElement Child
        {
            get => _child;
            set => _child = Swap(_child, value);
        }

        public bool IsOpen
        {
            get => _isOpen;
            set
            {
                if (_isOpen == value) return;
                _isOpen = value;
                if (value) HostScreen.OpenPopup(this);
                else HostScreen.ClosePopup(this);
            }
        }

        public bool IsLightDismissEnabled { get; set; }

        internal override IEnumerable<UIElement> VisualChildren()
        {
            if (_child != null) yield return _child;
        }
    }
}
