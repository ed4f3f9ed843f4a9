// Part of the plain stand-in of the Windows Runtime: the host-facing side of its UI half (not a Windows Runtime type).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Windows.ApplicationModel.Activation;
using Windows.Graphics.Display;
using Windows.Phone.UI.Input;
using Windows.System;
using Windows.UI.Core;
using Windows.UI.Popups;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Input;

namespace Windows.UI.Xaml
{
    // What the phone host needs that the visual tree does not give it:
    //   - the UI thread: AttachUiThread (done by Application.Start), RunPending, WaitForWork, and the errors of UI work (TakeErrors);
    //   - the app's life: Launch, Activate, Suspend, Resume, ExitRequested;
    //   - what is open: Dialogs, Flyouts (FlyoutContent shows what one displays), Popups, and the toasts shown (TakeToasts);
    //   - the web pages the WebViews hold (WebPageOf);
    //   - what a finger does: Tap, Hold, Key, Type, ClickItem, AnswerDialog, ChooseMenu, ConfirmFlyout, Back, Rotate, FollowLink, Notify.
    // Lines for the screen (Launcher URIs, media) and the pending folder picker are in Windows.System.HostLog.
    public static class HostScreen
    {
        private static readonly object s_gate = new object();
        private static readonly List<object> s_dialogs = new List<object>();
        private static readonly List<FlyoutBase> s_flyouts = new List<FlyoutBase>();
        private static readonly List<Popup> s_popups = new List<Popup>();
        private static readonly List<string> s_toasts = new List<string>();
        private static readonly List<Exception> s_errors = new List<Exception>();

        static HostScreen()
        {
            CoreDispatcher.Main.UnhandledException += e => { lock (s_gate) s_errors.Add(e); };
        }

        // ---------------------------------------------------------------- the UI thread

        // Makes the calling thread the UI thread, under a SynchronizationContext that posts to its queue.
        internal static void AttachUiThread()
        {
            SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext());
        }

        // Runs the work queued so far for the UI thread; answers how much ran.
        public static int RunPending() => CoreDispatcher.Main.RunAllPending();

        // Waits until work is queued for the UI thread, or the time is up.
        public static bool WaitForWork(int millisecondsTimeout) => CoreDispatcher.Main.WaitForWork(millisecondsTimeout);

        // Exceptions thrown by work run on the UI thread (which would end the app on the phone) since the last call.
        public static IReadOnlyList<Exception> TakeErrors() => Take(s_errors);

        private static T[] Take<T>(List<T> list)
        {
            lock (s_gate)
            {
                var r = list.ToArray();
                list.Clear();
                return r;
            }
        }

        // ---------------------------------------------------------------- the app's life

        public static void Launch(LaunchActivatedEventArgs args) => Application.Current.InvokeLaunched(args);

        public static void Activate(IActivatedEventArgs args) => Application.Current.InvokeActivated(args);

        // The window becomes invisible, then Suspending is raised; the task ends when its deferrals are completed.
        public static Task Suspend()
        {
            Window.Current.SetVisible(false);
            return Application.Current.RaiseSuspending();
        }

        public static void Resume() => Window.Current.SetVisible(true);

        public static bool ExitRequested { get; internal set; }

        // ---------------------------------------------------------------- what is open

        // The open dialogs, oldest first: ContentDialog or MessageDialog.
        public static IReadOnlyList<object> Dialogs => Copy(s_dialogs);
        public static IReadOnlyList<FlyoutBase> Flyouts => Copy(s_flyouts);
        public static IReadOnlyList<Popup> Popups => Copy(s_popups);

        private static T[] Copy<T>(List<T> list)
        {
            lock (s_gate) return list.ToArray();
        }

        // What a flyout shows: a PickerFlyout's Content, the list of a ListPickerFlyout; null for a MenuFlyout (see its Items).
        public static UIElement FlyoutContent(FlyoutBase flyout) => (flyout as PickerFlyout)?.Content ?? (flyout as ListPickerFlyout)?.Presenter;

        // The toasts shown since the last call.
        public static IReadOnlyList<string> TakeToasts() => Take(s_toasts);

        internal static void AddToast(string text) => Change(s_toasts, text, true);
        internal static void OpenDialog(object dialog) => Change(s_dialogs, dialog, true);
        internal static void CloseDialog(object dialog) => Change(s_dialogs, dialog, false);
        internal static void OpenFlyout(FlyoutBase flyout) => Change(s_flyouts, flyout, true);
        internal static void CloseFlyout(FlyoutBase flyout) => Change(s_flyouts, flyout, false);
        internal static void OpenPopup(Popup popup) => Change(s_popups, popup, true);
        internal static void ClosePopup(Popup popup) => Change(s_popups, popup, false);

        private static void Change<T>(List<T> list, T item, bool add)
        {
            lock (s_gate)
                if (!add) list.Remove(item);
                else list.Add(item);
        }

        // ---------------------------------------------------------------- a finger

        // A tap: raises Tapped (bubbling); then a button is clicked, a toggle switch flips, a text box gets the focus,
        // a list item is clicked, a menu item is chosen.
        public static void Tap(UIElement element)
        {
            if (element is Control c && !c.IsEnabled) return;
            if (element is MenuFlyoutItem menuItem)
            {
                var menu = menuItem.InheritanceParent as MenuFlyout;
                var index = menu?.ShownItems.IndexOf(menuItem) ?? -1;
                if (index < 0 || !menu.Choose(index)) menuItem.Invoke();
                return;
            }
            if (element.IsTapEnabled && element.IsHitTestVisible) element.RaiseRoutedEvent(UIElement.TappedEvent, new TappedRoutedEventArgs());
            switch (element)
            {
                case ButtonBase button:
                    button.PerformClick();
                    break;
                case ToggleSwitch toggle:
                    toggle.IsOn = !toggle.IsOn;
                    break;
                case TextBox _:
                case PasswordBox _:
                    ((Control)element).Focus(FocusState.Pointer);
                    break;
                case SelectorItem item:
                    for (var p = item.InheritanceParent; p != null; p = p.InheritanceParent)
                    {
                        if (p is ListViewBase list) list.ClickItem(list.IndexFromContainer(item));
                        else if (p is Selector selector) selector.SelectedIndex = selector.IndexFromContainer(item);
                        else continue;
                        break;
                    }
                    break;
            }
        }

        // A finger held on the element: raises Holding, bubbling.
        public static void Hold(UIElement element)
        {
            if (element.IsHoldingEnabled) element.RaiseRoutedEvent(UIElement.HoldingEvent, new HoldingRoutedEventArgs());
        }

        // A key pressed and released on the element: KeyDown then KeyUp, bubbling.
        public static void Key(UIElement element, VirtualKey key)
        {
            element.RaiseRoutedEvent(UIElement.KeyDownEvent, new KeyRoutedEventArgs(key));
            element.RaiseRoutedEvent(UIElement.KeyUpEvent, new KeyRoutedEventArgs(key));
        }

        // Typing into a TextBox or PasswordBox: it gets the focus and its text becomes text.
        public static bool Type(UIElement box, string text)
        {
            switch (box)
            {
                case TextBox t when t.IsEnabled && !t.IsReadOnly:
                    t.Focus(FocusState.Keyboard);
                    t.Text = text;
                    t.SelectionStart = t.Text.Length;
                    return true;
                case PasswordBox p when p.IsEnabled:
                    p.Focus(FocusState.Keyboard);
                    p.Password = text;
                    return true;
                default:
                    return false;
            }
        }

        // A finger on list item index: ItemClick when IsItemClickEnabled, else selection.
        public static bool ClickItem(ListViewBase list, int index) => list.ClickItem(index);

        // Touches a command of the newest open dialog: for a ContentDialog 0 = primary, 1 = secondary button.
        public static bool AnswerDialog(int index)
        {
            switch (Dialogs.LastOrDefault())
            {
                case ContentDialog cd: return cd.Answer(index);
                case MessageDialog md: return md.Answer(index);
                default: return false;
            }
        }

        // Touches the command of the newest open dialog whose label is label.
        public static bool AnswerDialog(string label)
        {
            switch (Dialogs.LastOrDefault())
            {
                case ContentDialog cd: return cd.Answer(cd.PrimaryButtonText == label ? 0 : cd.SecondaryButtonText == label ? 1 : -1);
                case MessageDialog md: return md.Answer(md.Commands.ToList().FindIndex(c => c.Label == label));
                default: return false;
            }
        }

        // Chooses in the newest open flyout: a menu's shown item, a list picker's item, a picker's accept (0) or cancel (1).
        public static bool ChooseMenu(int index) => Flyouts.LastOrDefault()?.Choose(index) == true;

        // The accept button of the newest open PickerFlyout.
        public static bool ConfirmFlyout() => Flyouts.LastOrDefault() is PickerFlyout p && p.Confirm();

        // The hardware back button: closes the newest dialog or flyout, else raises BackPressed; answers whether it was handled.
        public static bool Back()
        {
            switch (Dialogs.LastOrDefault())
            {
                case ContentDialog cd:
                    cd.Close(ContentDialogResult.None);
                    return true;
                case MessageDialog md:
                    md.Cancel();
                    return true;
            }
            var flyout = Flyouts.LastOrDefault();
            flyout?.Close();
            return flyout != null || HardwareButtons.RaiseBackPressed();
        }

        // Turns the phone a quarter if the app allows it; answers whether it turned.
        public static bool Rotate() => DisplayInformation.GetForCurrentView().Rotate();

        // ---------------------------------------------------------------- web views

        // The page a WebView shows: its address, HTML, text, links and the scripts invoked on it.
        public sealed class WebPage
        {
            private string _text;
            private IReadOnlyList<KeyValuePair<string, string>> _links;

            internal WebPage(Uri uri, string html, bool isSuccess)
            {
                Uri = uri;
                Html = html;
                IsSuccess = isSuccess;
            }

            public Uri Uri { get; }
            public string Html { get; }
            public bool IsSuccess { get; }
            public IList<string> ScriptCalls { get; } = new List<string>();

            // The text a reader sees: no tags, scripts or styles; one line per block.
            public string Text => _text ??= ToText(Html);

            // The links (text, absolute address) in page order.
            public IReadOnlyList<KeyValuePair<string, string>> Links => _links ??= FindLinks();

            private static string ToText(string html)
            {
                var s = Regex.Replace(html, @"<(script|style|head)[^>]*>.*?</\1\s*>", " ", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                s = Regex.Replace(s, @"<!--.*?-->", " ", RegexOptions.Singleline);
                s = Regex.Replace(s, @"<(br|/p|/div|/li|/h[1-6]|/tr|/dt|/dd|p|div|li|tr|h[1-6])(\s[^>]*)?/?>", "\n", RegexOptions.IgnoreCase);
                s = WebUtility.HtmlDecode(Regex.Replace(s, @"<[^>]+>", " "));
                return string.Join("\n", s.Split('\n').Select(l => Regex.Replace(l, @"[ \t\r\f\v\u00A0]+", " ").Trim()).Where(l => l.Length > 0));
            }

            private IReadOnlyList<KeyValuePair<string, string>> FindLinks()
            {
                var result = new List<KeyValuePair<string, string>>();
                foreach (Match m in Regex.Matches(Html, @"<a\s[^>]*?href\s*=\s*(?:""([^""]*)""|'([^']*)'|([^\s>]+))[^>]*>(.*?)</a\s*>", RegexOptions.IgnoreCase | RegexOptions.Singleline))
                {
                    var href = WebUtility.HtmlDecode(m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Success ? m.Groups[2].Value : m.Groups[3].Value);
                    var text = Regex.Replace(WebUtility.HtmlDecode(Regex.Replace(m.Groups[4].Value, @"<[^>]+>", " ")), @"\s+", " ").Trim();
                    if (Uri != null && Uri.TryCreate(Uri, href, out var absolute)) href = absolute.ToString();
                    result.Add(new KeyValuePair<string, string>(text, href));
                }
                return result;
            }
        }

        public static WebPage WebPageOf(WebView view) => view?.Page;

        // Follows a link in the page (relative to it): NavigationStarting, then the page is fetched unless cancelled.
        public static void FollowLink(WebView view, string href)
        {
            if (!Uri.TryCreate(href, UriKind.Absolute, out var target) && (view.Source == null || !Uri.TryCreate(view.Source, href, out target)))
                throw new ArgumentException("Not a link: " + href);
            view.Navigate(target);
        }

        // The page's script sends value (ScriptNotify).
        public static void Notify(WebView view, string value) => view.RaiseScriptNotify(value);
    }
}
