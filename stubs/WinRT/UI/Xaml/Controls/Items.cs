// Part of the plain stand-in of the Windows Runtime: items controls, selection, lists, pivots (Windows.UI.Xaml.Controls).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Windows.Foundation;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Data;
using Windows.UI.Xaml.Markup;

namespace Windows.UI.Xaml.Controls
{
    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);
    public delegate void ItemClickEventHandler(object sender, ItemClickEventArgs e);

    /// <summary>
    /// Carries no AddedItems or RemovedItems here, unlike the platform's class, which lists the
    /// items that entered and left the selection; handlers can only read SelectedItem or
    /// SelectedItems from the sender.
    /// </summary>
    public sealed class SelectionChangedEventArgs : RoutedEventArgs
    {
    }

    public sealed class ItemClickEventArgs : RoutedEventArgs
    {
        public object ClickedItem { get; internal set; }
    }

    // The items of an items control: its own items, or (read-only) those of ItemsSource.
    public sealed class ItemCollection : Collection<object>, IEnumerable<object>
    {
        private readonly ItemsControl _owner;

        internal ItemCollection(ItemsControl owner) { _owner = owner; }

        internal IList<object> Local => Items;

        public new object this[int index] => _owner.CurrentItems[index];
        public new int Count => _owner.CurrentItems.Count;
        public new IEnumerator<object> GetEnumerator() => _owner.CurrentItems.GetEnumerator();
        IEnumerator<object> IEnumerable<object>.GetEnumerator() => GetEnumerator();

        protected override void InsertItem(int index, object item)
        {
            CheckWritable();
            base.InsertItem(index, item);
            _owner.Inserted(index, item);
        }

        protected override void RemoveItem(int index)
        {
            CheckWritable();
            base.RemoveItem(index);
            _owner.Removed(index);
        }

        protected override void SetItem(int index, object item)
        {
            CheckWritable();
            base.SetItem(index, item);
            _owner.Regenerate();
        }

        protected override void ClearItems()
        {
            CheckWritable();
            base.ClearItems();
            _owner.Regenerate();
        }

        private void CheckWritable()
        {
            if (_owner.ItemsSource != null) throw new InvalidOperationException("Items cannot be changed while ItemsSource is in use.");
        }
    }

    public sealed class GroupStyle
    {
        public DataTemplate HeaderTemplate { get; set; }
        public bool HidesIfEmpty { get; set; }
    }

    // Shows each item as a container (ItemTemplate, the item as DataContext) in its panel; containers are made at once.
    [ContentProperty(Name = "Items")]
    public class ItemsControl : Control
    {
        private object _itemsSource;
        private DataTemplate _itemTemplate;
        private List<object> _items = new List<object>();
        private List<DependencyObject> _containers = new List<DependencyObject>();
        private readonly List<UIElement> _groupHeaders = new List<UIElement>();
        private Panel _panel;

        public ItemsControl()
        {
            Items = new ItemCollection(this);
        }

        public object ItemsSource
        {
            get => _itemsSource;
            set
            {
                if (Equals(_itemsSource, value)) return;
                if (_itemsSource is INotifyCollectionChanged old) old.CollectionChanged -= OnSourceCollectionChanged;
                _itemsSource = value;
                if (value is INotifyCollectionChanged now) now.CollectionChanged += OnSourceCollectionChanged;
                Regenerate();
            }
        }

        public DataTemplate ItemTemplate
        {
            get => _itemTemplate;
            set { if (_itemTemplate != value) { _itemTemplate = value; Regenerate(); } }
        }

        public ItemCollection Items { get; }
        public IList<GroupStyle> GroupStyle { get; } = new List<GroupStyle>();

        // The panel holding the item containers (and group headers) in order.
        internal Panel ItemsPanelRoot
        {
            // Built at first use from CreatePanel, so it is never null here; on the platform
            // ItemsPanelRoot is null until the ItemsPanel template has produced the panel.
            get
            {
                if (_panel == null) AttachChild(_panel = CreatePanel());
                return _panel;
            }
        }

        internal virtual Panel CreatePanel() => new StackPanel();

        internal IList<object> CurrentItems => _items;
        internal IReadOnlyList<DependencyObject> Containers => _containers;

        public DependencyObject ContainerFromIndex(int index) => index >= 0 && index < _containers.Count ? _containers[index] : null;

        public int IndexFromContainer(DependencyObject container) => _containers.IndexOf(container);

        internal virtual ContentControl CreateContainer() => new ContentControl();

        private DependencyObject Prepare(object item)
        {
            var container = CreateContainer();
            if (item?.GetType() == container.GetType()) return (DependencyObject)item;
            if (!(item is UIElement)) container.DataContext = item;
            container.SetContentAndTemplate(item, ItemTemplate);
            if (this is Pivot && container is PivotItem pi) pi.Header = item;
            return container;
        }

        private void OnSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if ((ItemsSource as ICollectionView)?.CollectionGroups != null || _groupHeaders.Count > 0) Regenerate();
            else if (e.Action == NotifyCollectionChangedAction.Add && e.NewStartingIndex >= 0)
                for (var i = 0; i < e.NewItems.Count; i++) Inserted(e.NewStartingIndex + i, e.NewItems[i]);
            else if (e.Action == NotifyCollectionChangedAction.Remove && e.OldStartingIndex >= 0)
                for (var i = 0; i < e.OldItems.Count; i++) Removed(e.OldStartingIndex);
            else Regenerate();
        }

        internal void Inserted(int index, object item)
        {
            index = Math.Min(index, _items.Count);
            var container = Prepare(item);
            _items.Insert(index, item);
            _containers.Insert(index, container);
            if (container is UIElement u) ItemsPanelRoot.Children.Insert(index, u);
            ContainerRealized(container, item, index);
            OnItemsChangedCore();
        }

        internal void Removed(int index)
        {
            if (index >= 0 && index < _items.Count)
            {
                var container = _containers[index];
                var item = _items[index];
                _items.RemoveAt(index);
                _containers.RemoveAt(index);
                ContainerRecycled(container, item);
                if (container is UIElement u) ItemsPanelRoot.Children.Remove(u);
            }
            OnItemsChangedCore();
        }

        // Rebuilds every container from the current items (with a header per group when grouped).
        internal void Regenerate()
        {
            var panel = ItemsPanelRoot;
            for (var i = 0; i < _containers.Count; i++) ContainerRecycled(_containers[i], _items[i]);
            panel.Children.Clear();
            foreach (var header in _groupHeaders) header.DetachBindingsDeep();
            _groupHeaders.Clear();

            _items = ItemsSource == null ? Items.Local.ToList() : (ItemsSource as IEnumerable)?.Cast<object>().ToList() ?? new List<object>();
            _containers = _items.Select(Prepare).ToList();
            var index = 0;
            var style = GroupStyle.FirstOrDefault();
            if (style != null && (ItemsSource as ICollectionView)?.CollectionGroups is IList<object> groups)
                foreach (CollectionViewGroup g in groups)
                {
                    if (g.GroupItems.Count > 0 || !style.HidesIfEmpty)
                    {
                        var header = new ListViewHeaderItem { DataContext = g.Group };
                        header.SetContentAndTemplate(g.Group, style.HeaderTemplate);
                        _groupHeaders.Add(header);
                        panel.Children.Add(header);
                    }
                    for (var i = 0; i < g.GroupItems.Count && index < _containers.Count; i++) panel.Children.Add((UIElement)_containers[index++]);
                }
            foreach (var c in _containers.Skip(index)) panel.Children.Add((UIElement)c);
            for (var i = 0; i < _containers.Count; i++) ContainerRealized(_containers[i], _items[i], i);
            OnItemsChangedCore();
        }

        internal virtual void ContainerRealized(DependencyObject container, object item, int index) { }

        internal virtual void ContainerRecycled(DependencyObject container, object item)
        {
            if (container != item) container.DetachBindingsDeep();
        }

        internal virtual void OnItemsChangedCore() { }

        internal override IEnumerable<UIElement> VisualChildren()
        {
            yield return ItemsPanelRoot;
        }
    }

    public sealed class ListViewItem : SelectorItem { }
    public sealed class ComboBoxItem : SelectorItem { }
    public class ListViewBaseHeaderItem : ContentControl { }
    public sealed class ListViewHeaderItem : ListViewBaseHeaderItem { }

    /// <summary>
    /// Has no Extended member, which the platform's enum has (value 3).
    /// </summary>
    public enum ListViewSelectionMode { None = 0, Single = 1, Multiple = 2 }
    public enum ListViewReorderMode { Disabled = 0, Enabled = 1 }

    /// <summary>
    /// Declares no members here; the platform's interface carries the view-switching members, such
    /// as IsActiveView and InitializeViewChange, that SemanticZoom calls.
    /// </summary>
    public interface ISemanticZoomInformation
    {
    }

    public sealed class ContainerContentChangingEventArgs
    {
        internal TypedEventHandler<ListViewBase, ContainerContentChangingEventArgs> Callback;

        internal ContainerContentChangingEventArgs(SelectorItem container, object item, bool inRecycleQueue)
        {
            ItemContainer = container;
            Item = item;
            InRecycleQueue = inRecycleQueue;
        }

        public bool Handled { get; set; }
        public bool InRecycleQueue { get; }
        public object Item { get; }
        public SelectorItem ItemContainer { get; }
        public uint Phase { get; internal set; }

        public void RegisterUpdateCallback(TypedEventHandler<ListViewBase, ContainerContentChangingEventArgs> callback) => Callback = callback;
    }

    public class ListViewBase : Selector, ISemanticZoomInformation
    {
        private readonly List<object> _selected = new List<object>();
        private ListViewSelectionMode _mode = ListViewSelectionMode.Single;
        private ContentControl _footer;

        public ListViewSelectionMode SelectionMode
        {
            get => _mode;
            set
            {
                if (_mode == value) return;
                _mode = value;
                if (_selected.Count == 0 || value == ListViewSelectionMode.Multiple) return;
                _selected.Clear();
                if (SelectedIndex >= 0) SelectedIndex = -1;
                foreach (var si in Containers.OfType<SelectorItem>()) si.IsSelected = false;
                RaiseSelectionChanged();
            }
        }

        public bool IsItemClickEnabled { get; set; }

        public DataTemplate FooterTemplate
        {
            get => _footer?.ContentTemplate;
            set
            {
                if (_footer == null) AttachChild(_footer = new ContentControl());
                _footer.ContentTemplate = value;
            }
        }

        /// <summary>
        /// A plain list here: adding to it or removing from it neither marks containers nor raises
        /// SelectionChanged, while on the platform editing SelectedItems changes the selection.
        /// Only ClickItem, OnSelectionCore and the cleanup in OnItemsChangedCore keep it up to
        /// date.
        /// </summary>
        public IList<object> SelectedItems => _selected;
        public ListViewReorderMode ReorderMode { get; set; }

        public event ItemClickEventHandler ItemClick;
        public event TypedEventHandler<ListViewBase, ContainerContentChangingEventArgs> ContainerContentChanging;

        internal override Panel CreatePanel() => new ItemsStackPanel();

        // What a finger on item index does: ItemClick when enabled, else selection.
        internal bool ClickItem(int index)
        {
            if (index < 0 || index >= CurrentItems.Count) return false;
            var item = CurrentItems[index];
            if (IsItemClickEnabled) ItemClick?.Invoke(this, new ItemClickEventArgs { ClickedItem = item, OriginalSource = ContainerFromIndex(index) });
            else if (SelectionMode == ListViewSelectionMode.Single) SelectedIndex = index;
            else if (SelectionMode == ListViewSelectionMode.Multiple)
            {
                if (!_selected.Remove(item)) _selected.Add(item);
                for (var i = 0; i < Containers.Count; i++)
                    if (Containers[i] is SelectorItem si) si.IsSelected = _selected.Contains(CurrentItems[i]);
                RaiseSelectionChanged();
            }
            else return false;
            return true;
        }

        internal override bool IsExtraSelected(object item) => SelectionMode == ListViewSelectionMode.Multiple && _selected.Contains(item);

        internal override void OnSelectionCore(object newItem)
        {
            if (SelectionMode != ListViewSelectionMode.Multiple) _selected.Clear();
            if (newItem != null && !_selected.Contains(newItem)) _selected.Add(newItem);
        }

        internal override void OnItemsChangedCore()
        {
            base.OnItemsChangedCore();
            _selected.RemoveAll(i => !CurrentItems.Contains(i));
        }

        internal override void ContainerRealized(DependencyObject container, object item, int index)
        {
            base.ContainerRealized(container, item, index);
            var handler = ContainerContentChanging;
            if (handler == null || !(container is SelectorItem si)) return;
            var args = new ContainerContentChangingEventArgs(si, item, false);
            handler(this, args);
            // Each callback registered through RegisterUpdateCallback runs at once, in this loop,
            // with Phase raised by one before each call, until a call registers none; the platform
            // runs these phase callbacks later, spread over idle time. Example: a handler that
            // registers a callback, whose callback registers one more, is called with Phase 0, 1
            // and 2 before this method returns.
            while (args.Callback is TypedEventHandler<ListViewBase, ContainerContentChangingEventArgs> next)
            {
                args.Callback = null;
                args.Phase++;
                next(this, args);
            }
        }

        internal override void ContainerRecycled(DependencyObject container, object item)
        {
            base.ContainerRecycled(container, item);
            if (container is SelectorItem si) ContainerContentChanging?.Invoke(this, new ContainerContentChangingEventArgs(si, item, true));
        }

        internal override IEnumerable<UIElement> VisualChildren() => _footer == null ? base.VisualChildren() : base.VisualChildren().Append(_footer);
    }

    public class ListView : ListViewBase
    {
        internal override ContentControl CreateContainer() => new ListViewItem();
    }

    public class ComboBox : Selector
    {
        public object Header { get; set; }

        internal override ContentControl CreateContainer() => new ComboBoxItem();
    }

    // ---------------------------------------------------------------- pivot

    public class PivotItem : ContentControl
    {
        private object _header;

        public object Header
        {
            get => _header;
            set => _header = Swap(_header, value);
        }

        internal override IEnumerable<UIElement> VisualChildren() => _header is UIElement h ? base.VisualChildren().Prepend(h) : base.VisualChildren();
    }

    // Its items are PivotItems; the first is selected as soon as there is one, and SelectionChanged is raised for it when loaded.
    public class Pivot : Selector
    {
        private object _title;
        private bool _announced;

        public object Title
        {
            get => _title;
            set => _title = Swap(_title, value);
        }

        internal override ContentControl CreateContainer() => new PivotItem();

        internal override bool AcceptsNull => false;

        internal override void RaiseSelectionChanged()
        {
            _announced = true;
            base.RaiseSelectionChanged();
        }

        internal override void OnItemsChangedCore()
        {
            var index = SelectedItem == null ? -1 : CurrentItems.IndexOf(SelectedItem);
            if (index < 0) Select(CurrentItems.Count > 0 ? 0 : -1, _announced);
            else if (index != SelectedIndex) Select(index, false);
        }

        internal override void OnLoadedCore()
        {
            if (_announced || SelectedIndex < 0) return;
            RaiseSelectionChanged();
        }

        internal override IEnumerable<UIElement> VisualChildren() => _title is UIElement t ? base.VisualChildren().Prepend(t) : base.VisualChildren();
    }

    // ---------------------------------------------------------------- semantic zoom

    // The zoomed-in view is the one on the screen; the zoomed-out one only inherits the DataContext.
    public sealed class SemanticZoom : Control
    {
        private ISemanticZoomInformation _in, _out;

        public ISemanticZoomInformation ZoomedInView
        {
            get => _in;
            set => _in = Swap(_in, value);
        }

        public ISemanticZoomInformation ZoomedOutView
        {
            get => _out;
            set
            {
                DetachChild(_out as DependencyObject);
                _out = value;
                if (!(value is DependencyObject d)) return;
                d.InheritanceParent = this;
                d.OnInheritedDataContextChanged();
            }
        }

        internal override IEnumerable<UIElement> VisualChildren()
        {
            if (_in is UIElement u) yield return u;
        }

        internal override IEnumerable<DependencyObject> ExtraInheritanceChildren()
        {
            if (_out is DependencyObject d) yield return d;
        }
    }
}

namespace Windows.UI.Xaml.Controls.Primitives
{
    public class SelectorItem : ContentControl
    {
        /// <summary>
        /// A plain flag here: setting it changes neither SelectedIndex nor SelectedItem of the
        /// owning Selector, while on the platform setting IsSelected on a container selects its
        /// item. Selector.Select and ContainerRealized write it from the selection.
        /// </summary>
        public bool IsSelected { get; set; }
    }

    // Keeps SelectedIndex and SelectedItem in step and raises SelectionChanged.
    public class Selector : ItemsControl
    {
        private int _index = -1;
        private object _item;

        public int SelectedIndex
        {
            get => _index;
            set
            {
                if (value == _index) return;
                if (value < -1 || value >= CurrentItems.Count) throw new ArgumentException("Value does not fall within the expected range.");
                Select(value, true);
            }
        }

        public object SelectedItem
        {
            get => _item;
            set
            {
                if (Equals(value, _item)) return;
                var index = value == null ? -1 : CurrentItems.IndexOf(value);
                if (index >= 0 || value == null && AcceptsNull) Select(index, true);
            }
        }

        internal virtual bool AcceptsNull => true;

        public event SelectionChangedEventHandler SelectionChanged;

        internal void Select(int index, bool raise)
        {
            var old = _item;
            _index = index;
            _item = index < 0 ? null : CurrentItems[index];
            for (var i = 0; i < Containers.Count; i++)
                if (Containers[i] is SelectorItem si) si.IsSelected = i == index || IsExtraSelected(CurrentItems[i]);
            OnSelectionCore(_item);
            if (raise && !Equals(old, _item)) RaiseSelectionChanged();
        }

        internal virtual bool IsExtraSelected(object item) => false;

        internal virtual void OnSelectionCore(object newItem) { }

        internal virtual void RaiseSelectionChanged() => SelectionChanged?.Invoke(this, new SelectionChangedEventArgs { OriginalSource = this });

        // After the items change: keeps the selected item if it is still there, else clears it.
        internal override void OnItemsChangedCore()
        {
            if (_item == null && _index < 0) return;
            var index = _item == null ? -1 : CurrentItems.IndexOf(_item);
            Select(index, index < 0);
        }

        internal override void ContainerRealized(DependencyObject container, object item, int index)
        {
            if (container is SelectorItem si) si.IsSelected = index == _index || IsExtraSelected(item);
        }
    }
}
