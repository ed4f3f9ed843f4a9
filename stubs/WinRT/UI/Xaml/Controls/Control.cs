// Part of the plain stand-in of the Windows Runtime: Control, ContentControl, UserControl (Windows.UI.Xaml.Controls).
using System.Collections.Generic;
using Windows.UI.Xaml.Markup;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Media.Animation;

namespace Windows.UI.Xaml.Controls
{
    public enum Orientation { Vertical = 0, Horizontal = 1 }

    public class Control : FrameworkElement
    {
        private static Control s_focused;
        private bool _isEnabled = true;

        public Brush Foreground { get; set; } = new SolidColorBrush(Colors.White);
        public Brush Background { get; set; }
        public ControlTemplate Template { get; set; }

        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                _isEnabled = value;
                if (!value && s_focused == this) s_focused = null;
            }
        }

        // Moves the focus here; GotFocus is raised when it was elsewhere.
        public bool Focus(FocusState value)
        {
            // The value argument is ignored here; Windows does not accept FocusState.Unfocused for
            // it and keeps the state in the control's FocusState.
            if (!IsEnabled || Visibility != Visibility.Visible) return false;
            if (s_focused == this) return true;
            s_focused = this;
            RaiseRoutedEvent(GotFocusEvent, new RoutedEventArgs());
            return true;
        }
    }

    // Shows its Content: through ContentTemplate (the content as DataContext), as itself when it is an element, else as text.
    [ContentProperty(Name = "Content")]
    public class ContentControl : Control
    {
        private object _content;
        private DataTemplate _template;

        public object Content
        {
            get => _content;
            set { if (!Equals(_content, value)) SetContentAndTemplate(value, _template); }
        }

        public DataTemplate ContentTemplate
        {
            get => _template;
            set { if (_template != value) SetContentAndTemplate(_content, value); }
        }

        public TransitionCollection ContentTransitions { get; set; }

        public UIElement ContentTemplateRoot { get; private set; }

        internal void SetContentAndTemplate(object content, DataTemplate template)
        {
            _content = content;
            _template = template;
            var old = ContentTemplateRoot;
            UIElement root;
            if (template != null)
            {
                root = template.Instantiate() as UIElement;
                if (root is FrameworkElement fe && content != null && !(content is UIElement)) fe.DataContext = content;
            }
            else root = content as UIElement ?? (content == null ? null : new TextBlock { Text = content.ToString() });
            ContentTemplateRoot = root;
            if (old != null && old != root) DetachChild(old);
            if (root != null) AttachChild(root);
        }

        internal override IEnumerable<UIElement> VisualChildren()
        {
            if (ContentTemplateRoot != null) yield return ContentTemplateRoot;
        }
    }

    [ContentProperty(Name = "Content")]
    public class UserControl : Control
    {
        private UIElement _content;

        public UIElement Content
        {
            get => _content;
            set => _content = Swap(_content, value);
        }

        internal override IEnumerable<UIElement> VisualChildren()
        {
            if (_content != null) yield return _content;
        }
    }
}
