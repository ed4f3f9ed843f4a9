// Part of the plain stand-in of the Windows Runtime: panels and Border, which hold children and lay nothing out (Windows.UI.Xaml.Controls).
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Windows.UI.Xaml.Markup;
using Windows.UI.Xaml.Media;

namespace Windows.UI.Xaml.Controls
{
    // A panel's children: adding one attaches it to the panel, removing one detaches it.
    public sealed class UIElementCollection : Collection<UIElement>
    {
        private readonly UIElement _owner;

        internal UIElementCollection(UIElement owner) { _owner = owner; }

        protected override void InsertItem(int index, UIElement item)
        {
            base.InsertItem(index, item);
            _owner.AttachChild(item);
        }

        protected override void RemoveItem(int index)
        {
            var item = this[index];
            base.RemoveItem(index);
            _owner.DetachChild(item);
        }

        protected override void SetItem(int index, UIElement item)
        {
            _owner.DetachChild(this[index]);
            base.SetItem(index, item);
            _owner.AttachChild(item);
        }

        protected override void ClearItems()
        {
            var old = new List<UIElement>(this);
            base.ClearItems();
            foreach (var item in old) _owner.DetachChild(item);
        }
    }

    [ContentProperty(Name = "Children")]
    public class Panel : FrameworkElement
    {
        public Panel() { Children = new UIElementCollection(this); }
        public UIElementCollection Children { get; }
        public Brush Background { get; set; }
        internal override IEnumerable<UIElement> VisualChildren() => Children;
    }

    public sealed class RowDefinition : DependencyObject
    {
        public GridLength Height { get; set; } = new GridLength(1, GridUnitType.Star);
    }

    public sealed class ColumnDefinition : DependencyObject
    {
        public GridLength Width { get; set; } = new GridLength(1, GridUnitType.Star);
        public double MinWidth { get; set; }
    }

    public class Grid : Panel
    {
        /// <summary>
        /// RowProperty is internal here, and Grid has no SetRow, GetRow or GetColumn, while on the
        /// platform RowProperty is public and all of these exist; Canvas below likewise lacks
        /// SetLeft and SetTop.
        /// </summary>
        internal static DependencyProperty RowProperty { get; } = new DependencyProperty("Row", typeof(int), 0, true);
        public static DependencyProperty ColumnProperty { get; } = new DependencyProperty("Column", typeof(int), 0, true);

        public IList<RowDefinition> RowDefinitions { get; } = new Collection<RowDefinition>();
        public IList<ColumnDefinition> ColumnDefinitions { get; } = new Collection<ColumnDefinition>();

        public static void SetColumn(FrameworkElement element, int value) => element.SetValue(ColumnProperty, value);
    }

    public class StackPanel : Panel
    {
        public Orientation Orientation { get; set; }
    }

    // The panel a ListView's item containers sit in.
    public sealed class ItemsStackPanel : Panel
    {
    }

    public class Canvas : Panel
    {
        public static DependencyProperty LeftProperty { get; } = new DependencyProperty("Left", typeof(double), 0.0, true);
        public static DependencyProperty TopProperty { get; } = new DependencyProperty("Top", typeof(double), 0.0, true);
    }

    [ContentProperty(Name = "Child")]
    public sealed class Border : FrameworkElement
    {
        private UIElement _child;

        public UIElement Child
        {
            get => _child;
            set => _child = Swap(_child, value);
        }

        public Brush Background { get; set; }

        internal override IEnumerable<UIElement> VisualChildren()
        {
            if (_child != null) yield return _child;
        }
    }
}
