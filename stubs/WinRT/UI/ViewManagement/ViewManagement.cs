// Part of the plain stand-in of the Windows Runtime: the status bar (Windows.UI.ViewManagement).
namespace Windows.UI.ViewManagement
{
    // The phone's status bar: it holds what it is told.
    public sealed class StatusBar
    {
        private static readonly StatusBar s_current = new StatusBar();

        private StatusBar() { }

        public static StatusBar GetForCurrentView() => s_current;

        public Color? ForegroundColor { get; set; }
    }
}
