// Part of the plain stand-in of the Windows Runtime: the phone's hardware buttons (Windows.Phone.UI.Input).
using System;

namespace Windows.Phone.UI.Input
{
    public sealed class BackPressedEventArgs
    {
        internal BackPressedEventArgs() { }
        public bool Handled { get; set; }
    }

    // The host's "back" raises BackPressed (HostScreen.Back).
    public static class HardwareButtons
    {
        public static event EventHandler<BackPressedEventArgs> BackPressed;

        internal static bool RaiseBackPressed()
        {
            var args = new BackPressedEventArgs();
            BackPressed?.Invoke(null, args);
            return args.Handled;
        }
    }
}
