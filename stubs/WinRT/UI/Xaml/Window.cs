// Part of the plain stand-in of the Windows Runtime: the phone's one window (Windows.UI.Xaml.Window).
using Windows.Foundation;
using Windows.UI.Core;

namespace Windows.UI.Xaml
{
    public delegate void WindowVisibilityChangedEventHandler(object sender, VisibilityChangedEventArgs e);

    // The screen: 400 x 640 view pixels in portrait; the host's Rotate swaps them.
    public sealed class Window
    {
        internal const double PortraitWidth = 400, PortraitHeight = 640;
        private UIElement _content;
        private bool _visible;

        private Window() { }

        public static Window Current { get; } = new Window();

        public UIElement Content
        {
            get => _content;
            set
            {
                if (_content == value) return;
                _content?.SetLive(false);
                _content = value;
                value?.SetLive(true);
            }
        }

        public Rect Bounds { get; internal set; } = new Rect(0, 0, PortraitWidth, PortraitHeight);

        public event WindowVisibilityChangedEventHandler VisibilityChanged;

        public void Activate() => _visible = true;

        internal void SetVisible(bool visible)
        {
            if (_visible == visible) return;
            _visible = visible;
            VisibilityChanged?.Invoke(this, new VisibilityChangedEventArgs(visible));
        }
    }
}
