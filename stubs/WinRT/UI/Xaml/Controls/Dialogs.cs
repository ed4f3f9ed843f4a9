// Part of the plain stand-in of the Windows Runtime: ContentDialog and the flyouts (Windows.UI.Xaml.Controls).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Markup;

namespace Windows.UI.Xaml.Controls
{
    public enum ContentDialogResult { None = 0, Primary = 1, Secondary = 2 }

    public sealed class ContentDialogButtonClickEventArgs
    {
        public bool Cancel { get; set; }
    }

    public sealed class ContentDialogClosingEventArgs
    {
        public bool Cancel { get; set; }
    }

    // Open on the host's screen (HostScreen.Dialogs) from ShowAsync until it closes; 0 = primary button, 1 = secondary.
    public sealed class ContentDialog : ContentControl
    {
        private TaskCompletionSource<ContentDialogResult> _shown;
        private object _title;

        /// <summary>
        /// PrimaryButtonText below is a plain property apart from this DependencyProperty, so the
        /// two do not share a value, unlike Windows, where the property is backed by it.
        /// </summary>
        public static DependencyProperty PrimaryButtonTextProperty { get; } = new DependencyProperty("PrimaryButtonText", typeof(string), "");

        public object Title
        {
            get => _title;
            set => _title = Swap(_title, value);
        }

        public string PrimaryButtonText { get; set; } = "";
        public string SecondaryButtonText { get; set; } = "";
        public bool IsPrimaryButtonEnabled { get; set; } = true;
        public bool IsSecondaryButtonEnabled { get; set; } = true;
        public bool FullSizeDesired { get; set; }

        public event TypedEventHandler<ContentDialog, ContentDialogButtonClickEventArgs> PrimaryButtonClick;
        public event TypedEventHandler<ContentDialog, ContentDialogClosingEventArgs> Closing;

        public IAsyncOperation<ContentDialogResult> ShowAsync()
        {
            // A second ShowAsync while open replaces the pending result, so the first awaiter is
            // never completed; Windows throws when another ContentDialog is already open.
            _shown = new TaskCompletionSource<ContentDialogResult>(TaskCreationOptions.RunContinuationsAsynchronously);
            var task = _shown.Task;
            SetLive(true);
            HostScreen.OpenDialog(this);
            return task.AsAsyncOperation();
        }

        public void Hide() => Close(ContentDialogResult.None);

        internal bool Answer(int index)
        {
            var primary = index == 0;
            if (_shown == null || !(primary ? !string.IsNullOrEmpty(PrimaryButtonText) && IsPrimaryButtonEnabled
                                            : index == 1 && !string.IsNullOrEmpty(SecondaryButtonText) && IsSecondaryButtonEnabled)) return false;
            var args = new ContentDialogButtonClickEventArgs();
            // Only the primary button raises a click event here; Windows also has
            // SecondaryButtonClick, whose handlers can cancel the close as well.
            if (primary) PrimaryButtonClick?.Invoke(this, args);
            if (!args.Cancel) Close(primary ? ContentDialogResult.Primary : ContentDialogResult.Secondary);
            return true;
        }

        internal void Close(ContentDialogResult result)
        {
            if (_shown == null) return;
            // These args carry only Cancel; on Windows they also carry the Result the dialog is
            // closing with.
            var args = new ContentDialogClosingEventArgs();
            Closing?.Invoke(this, args);
            if (args.Cancel || _shown == null) return;
            var shown = _shown;
            _shown = null;
            HostScreen.CloseDialog(this);
            SetLive(false);
            shown.TrySetResult(result);
        }

        internal override IEnumerable<UIElement> VisualChildren() => _title is UIElement t ? base.VisualChildren().Prepend(t) : base.VisualChildren();
    }

    // ---------------------------------------------------------------- flyouts

    public class MenuFlyoutItem : Control
    {
        public string Text { get; set; } = "";

        public global::System.Windows.Input.ICommand Command { get; set; }
        public object CommandParameter { get; set; }

        public event RoutedEventHandler Click;

        internal void Invoke()
        {
            Click?.Invoke(this, new RoutedEventArgs { OriginalSource = this });
            if (Command?.CanExecute(CommandParameter) == true) Command.Execute(CommandParameter);
        }
    }

    // Its items get the DataContext of the element the flyout is shown at; the host chooses among the visible ones.
    [ContentProperty(Name = "Items")]
    public sealed class MenuFlyout : FlyoutBase
    {
        public MenuFlyout() { Items = new MenuItems(this); }

        public IList<MenuFlyoutItem> Items { get; }

        internal IList<MenuFlyoutItem> ShownItems => Items.Where(i => i.Visibility == Visibility.Visible).ToList();

        internal override bool Choose(int index)
        {
            var shown = ShownItems;
            if (index < 0 || index >= shown.Count || !shown[index].IsEnabled) return false;
            Close();
            shown[index].Invoke();
            return true;
        }

        internal override IEnumerable<DependencyObject> InheritanceChildren() => Items;

        private sealed class MenuItems : Collection<MenuFlyoutItem>
        {
            private readonly MenuFlyout _owner;

            public MenuItems(MenuFlyout owner) { _owner = owner; }

            protected override void InsertItem(int index, MenuFlyoutItem item)
            {
                base.InsertItem(index, item);
                item.InheritanceParent = _owner;
                item.OnInheritedDataContextChanged();
            }
        }
    }

    public sealed class PickerConfirmedEventArgs : DependencyObject
    {
    }

    // Shows its Content with accept (menu 0) and cancel (menu 1).
    [ContentProperty(Name = "Content")]
    public sealed class PickerFlyout : PickerFlyoutBase
    {
        private UIElement _content;
        private TaskCompletionSource<bool> _result;

        public UIElement Content
        {
            get => _content;
            set
            {
                _content = value;
                if (value == null) return;
                value.InheritanceParent = this;
                value.OnInheritedDataContextChanged();
            }
        }

        public bool ConfirmationButtonsVisible { get; set; }

        public event TypedEventHandler<PickerFlyout, PickerConfirmedEventArgs> Confirmed;

        public IAsyncOperation<bool> ShowAtAsync(FrameworkElement target)
        {
            _result = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            var task = _result.Task;
            ShowAt(target);
            return task.AsAsyncOperation();
        }

        internal override void OnOpening() => _content?.SetLive(true);

        internal override void OnClosed(object result)
        {
            _content?.SetLive(false);
            _result?.TrySetResult(result is true);
            _result = null;
        }

        internal bool Confirm()
        {
            if (!IsOpen) return false;
            Confirmed?.Invoke(this, new PickerConfirmedEventArgs());
            Close(true);
            return true;
        }

        internal override bool Choose(int index)
        {
            if (index == 0) return Confirm();
            if (index == 1) Close();
            return index == 1;
        }

        internal override IEnumerable<DependencyObject> InheritanceChildren()
        {
            if (_content != null) yield return _content;
        }
    }

    public enum ListPickerFlyoutSelectionMode { Single = 0, Multiple = 1 }

    // A list to pick from: while open its items are shown by a ListView; the host's "menu <index>" picks one.
    public sealed class ListPickerFlyout : PickerFlyoutBase
    {
        private TaskCompletionSource<IReadOnlyList<object>> _result;

        public object ItemsSource { get; set; }
        public DataTemplate ItemTemplate { get; set; }
        public ListPickerFlyoutSelectionMode SelectionMode { get; set; }
        public int SelectedIndex { get; set; } = -1;

        internal ListView Presenter { get; private set; }

        public IAsyncOperation<IReadOnlyList<object>> ShowAtAsync(FrameworkElement target)
        {
            _result = new TaskCompletionSource<IReadOnlyList<object>>(TaskCreationOptions.RunContinuationsAsynchronously);
            var task = _result.Task;
            ShowAt(target);
            return task.AsAsyncOperation();
        }

        internal override void OnOpening()
        {
            Presenter = new ListView { ItemTemplate = ItemTemplate, SelectionMode = ListViewSelectionMode.None };
            Presenter.InheritanceParent = this;
            Presenter.ItemsSource = ItemsSource;
            Presenter.SetLive(true);
        }

        internal override void OnClosed(object result)
        {
            Presenter?.SetLive(false);
            Presenter = null;
            _result?.TrySetResult(result as IReadOnlyList<object> ?? new List<object>());
            _result = null;
        }

        internal override bool Choose(int index)
        {
            var items = (ItemsSource as IEnumerable)?.Cast<object>().ToList() ?? new List<object>();
            if (index < 0 || index >= items.Count) return false;
            SelectedIndex = index;
            // SelectionMode is not consulted: one item is picked and the flyout closes, while
            // Windows in Multiple mode lets several be selected before confirming.
            Close(new List<object> { items[index] });
            return true;
        }

        internal override IEnumerable<DependencyObject> InheritanceChildren()
        {
            if (Presenter != null) yield return Presenter;
        }
    }
}
