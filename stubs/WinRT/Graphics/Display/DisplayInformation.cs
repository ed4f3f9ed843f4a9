// Part of the plain stand-in of the Windows Runtime: the display's orientation (Windows.Graphics.Display).
using System;
using System.Linq;
using Windows.Foundation;
using Windows.UI.Xaml;

namespace Windows.Graphics.Display
{
    [Flags]
    public enum DisplayOrientations { None = 0, Landscape = 1, Portrait = 2, LandscapeFlipped = 4, PortraitFlipped = 8 }

    // Portrait until the host rotates the phone (HostScreen.Rotate), which AutoRotationPreferences may forbid.
    public sealed class DisplayInformation
    {
        private static readonly DisplayInformation s_current = new DisplayInformation();

        private DisplayInformation() { }

        public static DisplayInformation GetForCurrentView() => s_current;

        public static DisplayOrientations AutoRotationPreferences { get; set; }

        public DisplayOrientations CurrentOrientation { get; private set; } = DisplayOrientations.Portrait;

        public event TypedEventHandler<DisplayInformation, object> OrientationChanged;

        // Turns the phone a quarter: portrait to landscape or back, when the app allows it.
        internal bool Rotate()
        {
            var allowed = AutoRotationPreferences == DisplayOrientations.None ? DisplayOrientations.Landscape | DisplayOrientations.Portrait | DisplayOrientations.LandscapeFlipped | DisplayOrientations.PortraitFlipped : AutoRotationPreferences;
            var toLandscape = (CurrentOrientation & (DisplayOrientations.Portrait | DisplayOrientations.PortraitFlipped)) != 0;
            var choices = toLandscape ? new[] { DisplayOrientations.Landscape, DisplayOrientations.LandscapeFlipped } : new[] { DisplayOrientations.Portrait, DisplayOrientations.PortraitFlipped };
            var next = choices.FirstOrDefault(o => (allowed & o) != 0);
            if (next == DisplayOrientations.None) return false;
            CurrentOrientation = next;
            Window.Current.Bounds = toLandscape ? new Rect(0, 0, Window.PortraitHeight, Window.PortraitWidth) : new Rect(0, 0, Window.PortraitWidth, Window.PortraitHeight);
            OrientationChanged?.Invoke(this, null);
            return true;
        }
    }
}
