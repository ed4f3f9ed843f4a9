// Part of the plain stand-in of the Windows Runtime: buttons, toggles, icons, app bars and progress controls (Windows.UI.Xaml.Controls).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Markup;

namespace Windows.UI.Xaml.Controls
{
    public class Button : ButtonBase
    {
    }

    // A click shows on the host's screen the address it would open.
    public class HyperlinkButton : ButtonBase
    {
        public Uri NavigateUri { get; set; }
    }

    public sealed class ToggleSwitch : Control
    {
        private bool _isOn;

        public bool IsOn
        {
            get => _isOn;
            set
            {
                if (_isOn == value) return;
                _isOn = value;
                Data.BindingExpression.UpdateSource(this, nameof(IsOn), value);
                Toggled?.Invoke(this, new RoutedEventArgs { OriginalSource = this });
            }
        }

        public object Header { get; set; }

        public event RoutedEventHandler Toggled;
    }

    public class IconElement : FrameworkElement
    {
    }

    public sealed class SymbolIcon : IconElement
    {
        public SymbolIcon() { }
        public SymbolIcon(Symbol symbol) { Symbol = symbol; }
        public Symbol Symbol { get; set; }
        /// <summary>
        /// Gives the symbol's name; on Windows, ToString of a SymbolIcon gives its runtime type
        /// name.
        /// </summary>
        public override string ToString() => Symbol.ToString();
    }

    public enum Symbol
    {
        /// <summary>
        /// Only these members, numbered from zero; the Windows enum has many more, whose values are
        /// glyph code points, so numeric values do not match it.
        /// </summary>
        Previous, Next, Save, Delete, Add, Cancel, Accept, Home, Favorite, Sync, Download, Find, Stop, Library, Manage, Sort,
        Switch, Volume, Clock, Import, UnFavorite,
    }

    public interface ICommandBarElement
    {
    }

    public class AppBarButton : Button, ICommandBarElement
    {
        public IconElement Icon { get; set; }
        public string Label { get; set; } = "";
    }

    public class AppBarToggleButton : ToggleButton, ICommandBarElement
    {
        public string Label { get; set; } = "";
    }

    public class AppBar : ContentControl
    {
    }

    [ContentProperty(Name = "PrimaryCommands")]
    public class CommandBar : AppBar
    {
        public CommandBar()
        {
            PrimaryCommands = Owned();
            SecondaryCommands = Owned();
        }

        public IList<ICommandBarElement> PrimaryCommands { get; }
        public IList<ICommandBarElement> SecondaryCommands { get; }

        // Adding a command makes the bar its parent.
        private ObservableCollection<ICommandBarElement> Owned()
        {
            var c = new ObservableCollection<ICommandBarElement>();
            c.CollectionChanged += (s, e) =>
            {
                foreach (var old in e.OldItems ?? Array.Empty<object>()) DetachChild(old as DependencyObject);
                foreach (var now in e.NewItems ?? Array.Empty<object>()) AttachChild(now as DependencyObject);
            };
            return c;
        }

        internal override IEnumerable<UIElement> VisualChildren() => base.VisualChildren().Concat(PrimaryCommands.Concat(SecondaryCommands).OfType<UIElement>());
    }

    public class ProgressBar : RangeBase
    {
        public ProgressBar() { Maximum = 100; }
        public bool IsIndeterminate { get; set; }
    }

    public sealed class ProgressRing : Control
    {
        public bool IsActive { get; set; }
    }

    public class Slider : RangeBase
    {
        public Slider() { Maximum = 100; }
    }
}
