// Part of the plain stand-in of the Windows Runtime: page navigation arguments (Windows.UI.Xaml.Navigation).
using System;

namespace Windows.UI.Xaml.Navigation
{
    public enum NavigationMode { New = 0, Back = 1, Forward = 2, Refresh = 3 }
    public enum NavigationCacheMode { Disabled = 0, Required = 1, Enabled = 2 }

    public delegate void NavigatedEventHandler(object sender, NavigationEventArgs e);

    /// <summary>
    /// Has no Content or SourcePageType, unlike the Windows Runtime class, and Uri is never set, so
    /// it stays null.
    /// </summary>
    public sealed class NavigationEventArgs
    {
        internal NavigationEventArgs(object parameter, NavigationMode mode)
        {
            Parameter = parameter;
            NavigationMode = mode;
        }

        public object Parameter { get; }
        public NavigationMode NavigationMode { get; }
        public Uri Uri { get; }
    }
}
