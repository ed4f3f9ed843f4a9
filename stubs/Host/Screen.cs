// Part of the phone host stand-in: what the phone's screen shows, as lines of text, and the elements a finger can touch.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Windows.Graphics.Display;
using Windows.Storage.Pickers;
using Windows.System;
using Windows.UI.Popups;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Media.Imaging;

namespace PhoneHost
{
    /// <summary>
    /// One look at the screen: the current page's visible elements in tree order, the app bar, open
    /// popups, dialogs and flyouts. Each element shown gets an id: its x:Name, or Type#N (the N-th visible
    /// element of that type on the screen, counting from 0, including ones not printed).
    /// </summary>
    internal sealed class Screen
    {
        private readonly StringBuilder _text = new StringBuilder();
        private readonly Dictionary<string, int> _counts = new Dictionary<string, int>();
        private readonly Dictionary<string, UIElement> _byIndex = new Dictionary<string, UIElement>();
        private readonly List<UIElement> _elements = new List<UIElement>();
        private readonly Dictionary<UIElement, string> _display = new Dictionary<UIElement, string>();

        public string Text => _text.ToString();

        public static Screen Look()
        {
            var screen = new Screen();
            screen.Build();
            return screen;
        }

        /// <summary>The element a command names: an x:Name (the first visible one) or Type#N.</summary>
        public UIElement Find(string target)
        {
            if (string.IsNullOrEmpty(target)) return null;
            if (_byIndex.TryGetValue(target, out var byIndex)) return byIndex;
            return _elements.FirstOrDefault(e => e is FrameworkElement fe && fe.Name == target);
        }

        public static object CurrentPage()
        {
            var content = Window.Current.Content;
            return content is Frame frame ? frame.Content : content;
        }

        private void Build()
        {
            var page = CurrentPage();
            Line(0, "page: " + (page == null ? "(none)" : page.GetType().Name));
            var orientation = DisplayInformation.GetForCurrentView().CurrentOrientation;
            if (orientation != DisplayOrientations.Portrait) Line(0, "orientation: " + orientation);
            Line(0, "phone: theme " + Application.Current?.RequestedTheme + ", rotation " + DisplayInformation.AutoRotationPreferences
                + ", status bar " + Windows.UI.ViewManagement.StatusBar.GetForCurrentView().ForegroundColor);
            if (Window.Current.Content != null) Walk(Window.Current.Content, 0, false);

            var appBar = (page as Page)?.BottomAppBar;
            if (appBar != null && appBar.Visibility == Visibility.Visible) ShowAppBar(appBar);

            foreach (var popup in HostScreen.Popups)
            {
                if (!popup.IsOpen) continue;
                Line(0, "popup: " + Id(popup));
                if (popup.Child != null) Walk(popup.Child, 1, false);
            }
            foreach (var dialog in HostScreen.Dialogs) ShowDialog(dialog);
            foreach (var flyout in HostScreen.Flyouts) ShowFlyout(flyout);
            if (HostLog.PendingFolderPicker != null) Line(0, "folder picker: open");
        }

        // ---------------------------------------------------------------- ids

        private string Id(UIElement element)
        {
            if (_display.TryGetValue(element, out var known)) return known;
            var type = element.GetType().Name;
            _counts.TryGetValue(type, out var n);
            _counts[type] = n + 1;
            var id = type + "#" + n;
            _byIndex[id] = element;
            _elements.Add(element);
            var name = Named(element);
            var display = name != null ? name + " (" + type + ")" : id;
            _display[element] = display;
            return display;
        }

        private static string Named(UIElement element)
        {
            var name = (element as FrameworkElement)?.Name;
            return string.IsNullOrEmpty(name) ? null : name;
        }

        private void Line(int indent, string text)
        {
            _text.Append(' ', indent * 2).Append(text).Append('\n');
        }

        private static string Quote(string s) => "\"" + (s ?? "").Replace("\r\n", "\\n").Replace("\n", "\\n").Replace("\r", "\\n") + "\"";

        // ---------------------------------------------------------------- the tree

        /// <param name="quiet">inside a list item or a button: counted, but summed up by the owner's line</param>
        private void Walk(UIElement element, int indent, bool quiet)
        {
            // Only Visibility is checked, so an element with an Opacity of 0 or placed off the
            // screen is still printed, though the phone shows nothing there.
            if (element == null || element.Visibility != Visibility.Visible) return;
            if (element is Popup popup)
            {
                Id(popup); // shown, when open, after the page
                return;
            }
            var id = Id(element);
            var disabled = element is Control c && !c.IsEnabled ? " disabled" : "";
            var childQuiet = quiet;
            var childIndent = indent;

            switch (element)
            {
                case TextBlock tb:
                    if (!quiet) Line(indent, id + " " + Quote(tb.Text));
                    break;
                case TextBox box:
                    if (!quiet) Line(indent, id + " " + Quote(box.Text) + Header(box.Header) + (box.IsReadOnly ? " readonly" : "") + disabled);
                    break;
                case PasswordBox pwd:
                    if (!quiet) Line(indent, id + " " + Quote(new string('*', pwd.Password?.Length ?? 0)) + Header(pwd.Header) + disabled);
                    break;
                case ToggleSwitch toggle:
                    if (!quiet) Line(indent, id + " " + (toggle.IsOn ? "on" : "off") + Header(toggle.Header) + disabled);
                    break;
                case ToggleButton toggleButton:
                    if (!quiet) Line(indent, id + " " + Quote(TextOf(toggleButton)) + (toggleButton.IsChecked == true ? " checked" : " unchecked") + disabled);
                    childQuiet = true;
                    break;
                case HyperlinkButton link:
                    if (!quiet) Line(indent, id + " " + Quote(TextOf(link)) + (link.NavigateUri != null ? " -> " + link.NavigateUri : "") + disabled);
                    childQuiet = true;
                    break;
                case AppBarButton appBarButton:
                    if (!quiet) Line(indent, id + " " + Quote(Label(appBarButton)) + disabled);
                    childQuiet = true;
                    break;
                case ButtonBase button:
                    if (!quiet) Line(indent, id + " " + Quote(TextOf(button)) + disabled);
                    childQuiet = true;
                    break;
                case ProgressRing ring:
                    if (!ring.IsActive) return;
                    if (!quiet) Line(indent, id + " active");
                    break;
                case ProgressBar bar:
                    if (!quiet) Line(indent, id + (bar.IsIndeterminate ? " indeterminate" : " " + bar.Value + "/" + bar.Maximum));
                    break;
                case Pivot pivot:
                    ShowPivot(pivot, id, indent, quiet);
                    return;
                case ListViewBase list:
                    if (!quiet) Line(indent, id + " " + Count(list.Items.Count) + (list.SelectedIndex >= 0 ? " selected=" + list.SelectedIndex : "") + disabled);
                    childIndent = indent + 1;
                    break;
                case ComboBox combo:
                    if (!quiet) Line(indent, id + " " + Quote(combo.SelectedIndex >= 0 ? TextOf(combo.ContainerFromIndex(combo.SelectedIndex) as UIElement) : "")
                                     + " selected=" + combo.SelectedIndex + Header(combo.Header) + disabled);
                    childIndent = indent + 1;
                    break;
                case ListViewBaseHeaderItem groupHeader:
                    if (!quiet) Line(indent, "group: " + Quote(TextOf(groupHeader)));
                    childQuiet = true;
                    break;
                case SelectorItem item:
                    ShowItem(item, indent, quiet);
                    childQuiet = true;
                    break;
                case WebView web:
                    ShowWebView(web, id, indent, quiet);
                    return;
                case Slider slider:
                    if (!quiet) Line(indent, id + " value=" + slider.Value + disabled);
                    break;
                case MediaElement media:
                    if (!quiet) Line(indent, id + " " + (media.Source != null ? media.Source.ToString() : "(no source)") + " " + media.CurrentState);
                    break;
                case CaptureElement capture:
                    if (!quiet) Line(indent, id + (capture.Source != null ? " preview" : " (no preview)"));
                    break;
                case Image image:
                    if (!quiet && Named(image) != null) Line(indent, id + ((image.Source as BitmapImage)?.UriSource is Uri u ? " " + u : ""));
                    break;
            }

            var count = VisualTreeHelper.GetChildrenCount(element);
            for (var i = 0; i < count; i++)
                Walk(VisualTreeHelper.GetChild(element, i) as UIElement, childIndent, childQuiet);
        }

        private static string Header(object header)
        {
            var text = header is UIElement e ? TextOf(e) : header?.ToString();
            return string.IsNullOrEmpty(text) ? "" : " header=" + Quote(text);
        }

        private static string Count(int n) => n == 1 ? "1 item" : n + " items";

        private void ShowPivot(Pivot pivot, string id, int indent, bool quiet)
        {
            var headers = new List<string>();
            for (var i = 0; i < pivot.Items.Count; i++)
            {
                var pi = pivot.ContainerFromIndex(i) as PivotItem ?? pivot.Items[i] as PivotItem;
                var header = pi?.Header;
                var text = header is UIElement e ? TextOf(e) : header?.ToString() ?? "";
                headers.Add((i == pivot.SelectedIndex ? "*" : "") + text);
            }
            if (!quiet) Line(indent, id + ": " + string.Join(" | ", headers));
            if (pivot.Title is UIElement title) Walk(title, indent, quiet);
            if (pivot.SelectedIndex < 0) return;
            // Only the selected item is on the screen; its header is in the line above.
            var selected = pivot.ContainerFromIndex(pivot.SelectedIndex) as PivotItem;
            if (selected == null || selected.Visibility != Visibility.Visible) return;
            Id(selected);
            Walk(selected.ContentTemplateRoot, indent, quiet);
        }

        private void ShowItem(SelectorItem item, int indent, bool quiet)
        {
            if (quiet) return;
            var owner = Owner(item);
            var index = owner?.IndexFromContainer(item) ?? -1;
            var selected = item.IsSelected || (owner is Selector s && s.SelectedIndex >= 0 && s.SelectedIndex == index);
            Line(indent, (selected ? "*" : "") + "[" + index + "] " + TextOf(item));
        }

        private static ItemsControl Owner(DependencyObject item)
        {
            for (var p = VisualTreeHelper.GetParent(item); p != null; p = VisualTreeHelper.GetParent(p))
                if (p is ItemsControl ic) return ic;
            return null;
        }

        private void ShowWebView(WebView web, string id, int indent, bool quiet)
        {
            if (quiet) return;
            var page = HostScreen.WebPageOf(web);
            if (page == null)
            {
                Line(indent, id + " (blank)");
                return;
            }
            Line(indent, id + " " + page.Uri + (page.IsSuccess ? "" : " (failed)"));
            foreach (var line in page.Text.Split('\n'))
                if (line.Length > 0) Line(indent + 1, "| " + line);
            foreach (var link in page.Links)
                Line(indent + 1, "link: " + Quote(link.Key) + " -> " + link.Value);
            foreach (var call in page.ScriptCalls)
                Line(indent + 1, "script: " + call);
        }

        /// <summary>What an element shows as text: its TextBlocks' texts (joined by " | "), else its icons.</summary>
        public static string TextOf(UIElement element)
        {
            if (element == null) return "";
            var texts = new List<string>();
            var icons = new List<string>();
            Collect(element, texts, icons);
            if (texts.Count > 0) return string.Join(" | ", texts);
            if (icons.Count > 0) return string.Join(" ", icons.Select(i => "[" + i + "]"));
            if (element is ContentControl cc && cc.Content != null && !(cc.Content is UIElement)) return cc.Content.ToString();
            return "";
        }

        private static void Collect(UIElement element, List<string> texts, List<string> icons)
        {
            if (element == null || element.Visibility != Visibility.Visible) return;
            switch (element)
            {
                case TextBlock tb:
                    if (!string.IsNullOrEmpty(tb.Text)) texts.Add(tb.Text.Replace("\n", "\\n"));
                    return;
                case TextBox box:
                    if (!string.IsNullOrEmpty(box.Text)) texts.Add(box.Text.Replace("\n", "\\n"));
                    return;
                case SymbolIcon icon:
                    icons.Add(icon.Symbol.ToString());
                    return;
                case ToggleSwitch toggle:
                    texts.Add(toggle.IsOn ? "on" : "off");
                    return;
            }
            var count = VisualTreeHelper.GetChildrenCount(element);
            for (var i = 0; i < count; i++) Collect(VisualTreeHelper.GetChild(element, i) as UIElement, texts, icons);
        }

        // ---------------------------------------------------------------- app bar, dialogs, flyouts

        private static string Label(AppBarButton button)
        {
            if (!string.IsNullOrEmpty(button.Label)) return button.Label;
            return button.Icon is SymbolIcon icon ? "[" + icon.Symbol + "]" : "";
        }

        private void ShowAppBar(AppBar appBar)
        {
            Line(0, "appbar:");
            if (appBar is CommandBar bar)
            {
                ShowCommands(bar.PrimaryCommands, "");
                ShowCommands(bar.SecondaryCommands, " secondary");
            }
            else if (appBar.Content is UIElement content)
            {
                Walk(content, 1, false);
            }
        }

        private void ShowCommands(IList<ICommandBarElement> commands, string mark)
        {
            foreach (var command in commands)
            {
                var element = command as UIElement;
                if (element == null || element.Visibility != Visibility.Visible) continue;
                var id = Id(element);
                var disabled = element is Control c && !c.IsEnabled ? " disabled" : "";
                switch (element)
                {
                    case AppBarButton b:
                        Line(1, id + " " + Quote(Label(b)) + mark + disabled);
                        break;
                    case AppBarToggleButton t:
                        Line(1, id + " " + Quote(t.Label) + (t.IsChecked == true ? " checked" : " unchecked") + mark + disabled);
                        break;
                }
            }
        }

        private void ShowDialog(object dialog)
        {
            switch (dialog)
            {
                case ContentDialog cd:
                {
                    var title = cd.Title is UIElement t ? TextOf(t) : cd.Title?.ToString() ?? "";
                    Line(0, "dialog: " + Quote(title));
                    Id(cd);
                    if (cd.ContentTemplateRoot != null) Walk(cd.ContentTemplateRoot, 1, false);
                    var commands = new List<string>();
                    if (!string.IsNullOrEmpty(cd.PrimaryButtonText))
                        commands.Add("[0] " + cd.PrimaryButtonText + (cd.IsPrimaryButtonEnabled ? "" : " (disabled)"));
                    if (!string.IsNullOrEmpty(cd.SecondaryButtonText))
                        commands.Add("[1] " + cd.SecondaryButtonText + (cd.IsSecondaryButtonEnabled ? "" : " (disabled)"));
                    Line(1, "commands: " + string.Join(" | ", commands));
                    break;
                }
                case MessageDialog md:
                {
                    Line(0, "dialog: " + Quote(md.Title));
                    Line(1, Quote(md.Content));
                    var commands = md.Commands.Count == 0
                        ? new List<string> { "[0] Close" }
                        : md.Commands.Select((c, i) => "[" + i + "] " + c.Label).ToList();
                    Line(1, "commands: " + string.Join(" | ", commands));
                    break;
                }
            }
        }

        private void ShowFlyout(FlyoutBase flyout)
        {
            switch (flyout)
            {
                case MenuFlyout menu:
                {
                    Line(0, "menu:");
                    var index = 0;
                    foreach (var item in menu.Items.OfType<MenuFlyoutItem>())
                    {
                        if (item.Visibility != Visibility.Visible) continue;
                        Id(item);
                        Line(1, "[" + index++ + "] " + item.Text + (item.IsEnabled ? "" : " (disabled)"));
                    }
                    break;
                }
                case ListPickerFlyout picker:
                    Line(0, "picker: " + Quote(picker.Title) + (picker.SelectionMode == ListPickerFlyoutSelectionMode.Multiple ? " multiple" : "")
                            + (picker.SelectedIndex >= 0 ? " selected=" + picker.SelectedIndex : ""));
                    Walk(HostScreen.FlyoutContent(picker), 1, false);
                    break;
                case PickerFlyout pf:
                    Line(0, "flyout: " + Quote(pf.Title));
                    Walk(HostScreen.FlyoutContent(pf), 1, false);
                    if (pf.ConfirmationButtonsVisible) Line(1, "commands: [0] accept | [1] cancel");
                    break;
                default:
                    Line(0, "flyout:");
                    Walk(HostScreen.FlyoutContent(flyout), 1, false);
                    break;
            }
        }
    }
}
