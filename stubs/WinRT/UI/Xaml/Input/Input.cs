// Part of the plain stand-in of the Windows Runtime: touch and key events and input scopes (Windows.UI.Xaml.Input).
using System.Collections.Generic;
using Windows.System;

namespace Windows.UI.Xaml.Input
{
    public delegate void TappedEventHandler(object sender, TappedRoutedEventArgs e);
    public delegate void HoldingEventHandler(object sender, HoldingRoutedEventArgs e);
    public delegate void KeyEventHandler(object sender, KeyRoutedEventArgs e);

    public sealed class TappedRoutedEventArgs : RoutedEventArgs
    {
        public bool Handled { get; set; }
        internal override bool IsHandled => Handled;
    }

    public sealed class HoldingRoutedEventArgs : RoutedEventArgs
    {
        public bool Handled { get; set; }
        internal override bool IsHandled => Handled;
    }

    public sealed class KeyRoutedEventArgs : RoutedEventArgs
    {
        internal KeyRoutedEventArgs(VirtualKey key) { Key = key; }
        public bool Handled { get; set; }
        public VirtualKey Key { get; }
        internal override bool IsHandled => Handled;
    }

    /// <summary>
    /// Only EmailSmtpAddress is defined here, while the Windows Runtime enum has many input scopes,
    /// so parsing any other scope name fails.
    /// </summary>
    public enum InputScopeNameValue { EmailSmtpAddress = 5 }

    public sealed class InputScopeName : DependencyObject
    {
        public InputScopeNameValue NameValue { get; set; }
    }

    public sealed class InputScope : DependencyObject
    {
        public IList<InputScopeName> Names { get; } = new List<InputScopeName>();
    }
}
