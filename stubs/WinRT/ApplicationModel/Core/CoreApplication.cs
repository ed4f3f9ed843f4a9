// Part of the plain stand-in of the Windows Runtime: Windows.ApplicationModel.Core.
using Windows.UI.Core;

namespace Windows.ApplicationModel.Core
{
    public static class CoreApplication
    {
        /// <summary>The phone's one view.</summary>
        public static CoreApplicationView MainView { get; } = new CoreApplicationView();
    }

    public sealed class CoreApplicationView
    {
        internal CoreApplicationView() { }
        public CoreWindow CoreWindow => CoreWindow.GetForCurrentThread();
    }
}
