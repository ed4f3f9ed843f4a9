// Part of the plain stand-in of the Windows Runtime: TextBlock, TextBox, PasswordBox (Windows.UI.Xaml.Controls).
using System;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;

namespace Windows.UI.Xaml.Controls
{
    public delegate void TextChangedEventHandler(object sender, TextChangedEventArgs e);

    public sealed class TextChangedEventArgs : RoutedEventArgs
    {
    }

    public sealed class TextBlock : FrameworkElement
    {
        private string _text = "";

        public static DependencyProperty TextProperty { get; } = new DependencyProperty("Text", typeof(string), "");

        /// <summary>
        /// Text is kept in a field of its own, not in TextProperty as on the platform, so the two
        /// are not linked in this stub.
        /// </summary>
        public string Text
        {
            get => _text;
            set => _text = value ?? "";
        }

        public double FontSize { get; set; } = 15.0;
        public Brush Foreground { get; set; } = new SolidColorBrush(Colors.White);
        public TextWrapping TextWrapping { get; set; } = TextWrapping.NoWrap;
        public TextTrimming TextTrimming { get; set; }
    }

    // Holds its text; every change of Text raises TextChanged.
    public class TextBox : Control
    {
        private string _text = "";
        private int _start, _length;

        public string Text
        {
            get => _text;
            set
            {
                if (_text == (value ??= "")) return;
                _text = value;
                _start = Math.Min(_start, value.Length);
                _length = Math.Min(_length, value.Length - _start);
                // Raised at once, inside the setter; the platform raises TextChanged
                // asynchronously, after Text has been set.
                TextChanged?.Invoke(this, new TextChangedEventArgs { OriginalSource = this });
            }
        }

        public bool IsReadOnly { get; set; }
        public object Header { get; set; }
        public bool AcceptsReturn { get; set; }
        public TextWrapping TextWrapping { get; set; } = TextWrapping.NoWrap;
        public InputScope InputScope { get; set; }
        public bool IsTextPredictionEnabled { get; set; } = true;

        public int SelectionStart
        {
            get => _start;
            set
            {
                _start = Math.Max(0, Math.Min(value, _text.Length));
                _length = Math.Min(_length, _text.Length - _start);
            }
        }

        public int SelectionLength
        {
            get => _length;
            set => _length = Math.Max(0, Math.Min(value, _text.Length - _start));
        }

        public event TextChangedEventHandler TextChanged;

        public void SelectAll()
        {
            SelectionStart = 0;
            SelectionLength = _text.Length;
        }
    }

    public sealed class PasswordBox : Control
    {
        private string _password = "";

        public string Password
        {
            get => _password;
            set
            {
                if (_password == (value ??= "")) return;
                _password = value;
                PasswordChanged?.Invoke(this, new RoutedEventArgs { OriginalSource = this });
            }
        }

        public object Header { get; set; }

        public event RoutedEventHandler PasswordChanged;
    }
}
