// Part of the plain stand-in of the Windows Runtime: ScrollViewer, Image, CaptureElement, MediaElement (Windows.UI.Xaml.Controls).
using System;
using Windows.Media.Capture;
using Windows.Storage.Streams;
using Windows.UI.Xaml.Media;

namespace Windows.UI.Xaml.Controls
{
    public sealed class ScrollViewerViewChangedEventArgs
    {
    }

    public sealed class ScrollViewer : ContentControl
    {
    }

    public sealed class Image : FrameworkElement
    {
        public ImageSource Source { get; set; }
    }

    // Shows a camera preview; here it only holds the capture it was given.
    public sealed class CaptureElement : FrameworkElement
    {
        public MediaCapture Source { get; set; }
        public Stretch Stretch { get; set; } = Stretch.Uniform;
    }

    public enum MediaElementState { Closed = 0, Opening = 1, Playing = 3 }

    // Plays nothing: what it is given to play becomes a line on the host's screen ("media: plays ...").
    public sealed class MediaElement : FrameworkElement
    {
        private Uri _source;
        private string _pending;
        private bool _announced;

        public Uri Source
        {
            get => _source;
            set
            {
                _source = value;
                Given(value?.ToString());
            }
        }

        public MediaElementState CurrentState { get; private set; }

        public void SetSource(IRandomAccessStream stream, string mimeType) =>
            Given((string.IsNullOrEmpty(mimeType) ? "stream" : mimeType) + " (" + (stream == null ? 0 : stream.Size) + " bytes)");

        private void Given(string description)
        {
            _pending = description;
            _announced = false;
            CurrentState = description == null ? MediaElementState.Closed : MediaElementState.Opening;
            Play();
        }

        public void Play()
        {
            if (_pending == null) return;
            if (!_announced) System.HostLog.AddLine("media: plays " + _pending);
            _announced = true;
            CurrentState = MediaElementState.Playing;
        }
    }
}
