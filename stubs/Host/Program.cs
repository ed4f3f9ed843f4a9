// Part of the phone host stand-in: starts the app as the phone does and runs touch commands read from standard input.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Quavefen;
using Windows.ApplicationModel.Activation;
using Windows.System;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;

namespace PhoneHost
{
    /// <summary>
    /// The phone's side: the main thread is the UI thread. The app is started (Application.Start, then
    /// OnLaunched, or OnActivated by protocol when a URI is given), then each line of standard input is a
    /// touch command; after each the UI queue runs until quiet and the screen is printed, ending with
    /// "--- end of screen ---".
    /// </summary>
    internal static class Program
    {
        private const string EndOfScreen = "--- end of screen ---";
        private const int QuietMs = 200;
        private const int SettleLimitMs = 10000;

        private static string s_markerPath;
        private static bool s_suspended;
        private static readonly StringBuilder s_notes = new StringBuilder();

        private static int Main(string[] args)
        {
            Console.OutputEncoding = new UTF8Encoding(false);
            var dataDir = Environment.GetEnvironmentVariable("PHONE_APPDATA_DIR");
            if (string.IsNullOrEmpty(dataDir)) dataDir = "appdata";
            Directory.CreateDirectory(dataDir);
            s_markerPath = Path.Combine(Path.GetFullPath(dataDir), "host-last-exit");
            var previous = PreviousState();

            Application.Start(p => new App());
            Run(() =>
            {
                if (args.Length > 0)
                    HostScreen.Activate(new ProtocolActivatedEventArgs(new Uri(args[0]), previous));
                else
                    HostScreen.Launch(new LaunchActivatedEventArgs("", previous));
            });
            Settle(QuietMs);
            Print();

            var input = new BlockingCollection<string>();
            var reader = new Thread(() =>
            {
                var stdin = new StreamReader(Console.OpenStandardInput(), new UTF8Encoding(false));
                string line;
                while ((line = stdin.ReadLine()) != null) input.Add(line);
                input.CompleteAdding();
            }) { IsBackground = true };
            reader.Start();

            while (true)
            {
                HostScreen.RunPending();
                if (HostScreen.ExitRequested) return Exit("closed", "app: exited");
                if (!input.TryTake(out var line, 20))
                {
                    if (input.IsCompleted) return Exit("closed", null);
                    continue;
                }
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                var result = Command(line);
                if (result != null) return result.Value;
                Settle(QuietMs);
                if (HostScreen.ExitRequested) return Exit("closed", "app: exited");
                Print();
            }
        }

        // ---------------------------------------------------------------- the app's life

        /// <summary>How the last run ended: after terminate (a suspended app the phone ended), or closed.</summary>
        private static ApplicationExecutionState PreviousState()
        {
            string last = null;
            try
            {
                if (File.Exists(s_markerPath)) last = File.ReadAllText(s_markerPath).Trim();
                File.Delete(s_markerPath);
            }
            catch (IOException)
            {
            }
            switch (last)
            {
                case "terminated": return ApplicationExecutionState.Terminated;
                case "closed": return ApplicationExecutionState.ClosedByUser;
                default: return ApplicationExecutionState.NotRunning;
            }
        }

        private static int Exit(string how, string note)
        {
            try
            {
                File.WriteAllText(s_markerPath, how);
            }
            catch (IOException)
            {
            }
            if (note != null)
            {
                Console.Out.Write(note + "\n" + EndOfScreen + "\n");
                Console.Out.Flush();
            }
            return 0;
        }

        private static bool Suspend()
        {
            if (s_suspended) return true;
            Task done = null;
            Run(() => done = HostScreen.Suspend());
            if (done == null) return false;
            var clock = Stopwatch.StartNew();
            while (!done.IsCompleted && clock.ElapsedMilliseconds < SettleLimitMs)
            {
                if (HostScreen.RunPending() == 0) HostScreen.WaitForWork(20);
            }
            // The phone ends an app that overruns its suspension deadline. Here the overrun is
            // only noted, and the host carries on as suspended.
            if (!done.IsCompleted) Note("error: the app did not complete its suspension in time");
            s_suspended = true;
            return true;
        }

        // ---------------------------------------------------------------- the UI queue

        /// <summary>Runs queued UI work until none has come for <paramref name="quietMs"/> (at most ten seconds).</summary>
        private static void Settle(int quietMs)
        {
            var clock = Stopwatch.StartNew();
            var lastWork = 0L;
            while (clock.ElapsedMilliseconds < SettleLimitMs)
            {
                if (HostScreen.RunPending() > 0)
                {
                    lastWork = clock.ElapsedMilliseconds;
                    continue;
                }
                var idle = clock.ElapsedMilliseconds - lastWork;
                if (idle >= quietMs) break;
                HostScreen.WaitForWork((int)Math.Max(1, quietMs - idle));
            }
        }

        /// <summary>Runs a touch on the UI thread (this one); what it throws is shown as an error line.</summary>
        private static void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                ShowError(e);
            }
        }

        private static void ShowError(Exception e)
        {
            while (e is AggregateException && e.InnerException != null) e = e.InnerException;
            if (e is System.Reflection.TargetInvocationException && e.InnerException != null) e = e.InnerException;
            Note("error: " + e.GetType().Name + ": " + FirstLine(e.Message));
            Console.Error.WriteLine(e);
        }

        private static string FirstLine(string s) => (s ?? "").Split('\n')[0].Trim();

        private static void Note(string line) => s_notes.Append(line).Append('\n');

        private static void Print()
        {
            var text = new StringBuilder();
            text.Append(s_notes);
            s_notes.Clear();
            foreach (var e in HostScreen.TakeErrors())
            {
                var inner = e;
                while ((inner is AggregateException || inner is System.Reflection.TargetInvocationException) && inner.InnerException != null) inner = inner.InnerException;
                text.Append("error: " + inner.GetType().Name + ": " + FirstLine(inner.Message) + "\n");
                Console.Error.WriteLine(inner);
            }
            if (s_suspended) text.Append("(suspended)\n");
            try
            {
                text.Append(Screen.Look().Text);
            }
            catch (Exception e)
            {
                text.Append("error: the screen could not be read: " + e.GetType().Name + ": " + FirstLine(e.Message) + "\n");
                Console.Error.WriteLine(e);
            }
            foreach (var line in HostLog.TakeLines()) text.Append(line + "\n");
            foreach (var toast in HostScreen.TakeToasts()) text.Append("toast: " + toast + "\n");
            text.Append(EndOfScreen + "\n");
            Console.Out.Write(text.ToString());
            Console.Out.Flush();
        }

        // ---------------------------------------------------------------- the commands

        /// <summary>Runs one command line; answers the exit code when the host ends, else null.</summary>
        private static int? Command(string line)
        {
            var space = line.IndexOf(' ');
            var verb = (space < 0 ? line : line.Substring(0, space)).ToLowerInvariant();
            var rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            var (first, tail) = Split(rest);

            switch (verb)
            {
                case "quit":
                    return Exit("closed", null);
                case "screen":
                    return null;
                case "wait":
                    if (!int.TryParse(rest, out var ms) || ms < 0) return Fail("wait <milliseconds>");
                    Settle(ms);
                    return null;
                case "suspend":
                    Suspend();
                    return null;
                case "resume":
                    if (!s_suspended) return Fail("the app is not suspended");
                    s_suspended = false;
                    Run(HostScreen.Resume);
                    return null;
                case "terminate":
                    if (!s_suspended) return Fail("terminate comes after suspend");
                    // As on the phone, termination runs no app code. Only the exit marker is
                    // written, so the next start reports Terminated.
                    return Exit("terminated", "app: terminated");
                case "back":
                    return Back();
                case "rotate":
                    Run(() =>
                    {
                        if (!HostScreen.Rotate()) Note("rotate: the app keeps its orientation");
                    });
                    return null;
                case "pick":
                    if (HostLog.PendingFolderPicker == null) return Fail("no folder picker is open");
                    Run(() => HostScreen.Activate(HostLog.AnswerFolderPicker(rest)));
                    return null;
                case "menu":
                    if (rest == "ok" || rest == "accept")
                    {
                        Touch(() => HostScreen.ConfirmFlyout(), "no open picker to confirm");
                        return null;
                    }
                    if (!int.TryParse(rest, out var menuIndex)) return Fail("menu <index>");
                    if (HostScreen.Flyouts.Count == 0) return Fail("no menu or picker is open");
                    Touch(() => HostScreen.ChooseMenu(menuIndex), "no item " + menuIndex + " in the open menu");
                    return null;
                case "answer":
                    if (HostScreen.Dialogs.Count == 0) return Fail("no dialog is open");
                    if (int.TryParse(rest, out var answerIndex))
                        Touch(() => HostScreen.AnswerDialog(answerIndex), "the dialog has no command " + answerIndex);
                    else
                        Touch(() => HostScreen.AnswerDialog(rest), "the dialog has no command " + rest);
                    return null;
            }

            // Commands on an element of the screen.
            if (verb != "type" && verb != "key" && verb != "tap" && verb != "toggle" && verb != "choose"
                && verb != "click" && verb != "hold" && verb != "drag" && verb != "navigate" && verb != "notify")
                return Fail("unknown command: " + verb);
            if (first.Length == 0) return Fail(verb + ": which element?");
            var element = Screen.Look().Find(first);
            if (element == null) return Fail("not on the screen: " + first);
            int index;

            switch (verb)
            {
                case "type":
                    var typed = tail.Length > 1 && tail[0] == '"' && tail[^1] == '"' ? tail[1..^1] : tail;
                    Touch(() => HostScreen.Type(element, typed), first + " is not a text box that takes text");
                    break;
                case "key":
                    if (!Enum.TryParse<VirtualKey>(tail, true, out var key)) return Fail("unknown key: " + tail);
                    Run(() => HostScreen.Key(element, key));
                    break;
                case "tap":
                    if (element is Control c && !c.IsEnabled) return Fail(first + " is disabled");
                    Run(() => HostScreen.Tap(element));
                    break;
                case "toggle":
                    if (!(element is ToggleSwitch) && !(element is ToggleButton)) return Fail(first + " is not a toggle");
                    if (!((Control)element).IsEnabled) return Fail(first + " is disabled");
                    Run(() => HostScreen.Tap(element));
                    break;
                case "choose":
                    if (!int.TryParse(tail, out index)) return Fail("choose <target> <index>");
                    switch (element)
                    {
                        case Pivot pivot:
                            Run(() => pivot.SelectedIndex = index);
                            break;
                        case Selector selector:
                            Run(() => selector.SelectedIndex = index);
                            break;
                        default:
                            return Fail(first + " has nothing to choose");
                    }
                    break;
                case "click":
                    if (!(element is ListViewBase list)) return Fail(first + " is not a list");
                    if (!int.TryParse(tail, out index)) return Fail("click <list> <index>");
                    Touch(() => HostScreen.ClickItem(list, index), first + " has no item " + tail);
                    break;
                case "hold":
                    if (tail.Length == 0)
                    {
                        Run(() => HostScreen.Hold(element));
                        break;
                    }
                    if (!(element is ItemsControl items) || !int.TryParse(tail, out index)) return Fail("hold <list> <index>");
                    var container = items.ContainerFromIndex(index) as UIElement;
                    if (container == null) return Fail(first + " has no item " + tail);
                    var content = (container as ContentControl)?.ContentTemplateRoot ?? container;
                    Run(() => HostScreen.Hold(content));
                    break;
                case "drag":
                    var (from, to) = Split(tail);
                    if (!(element is ListViewBase reordered) || reordered.ReorderMode != ListViewReorderMode.Enabled || !(reordered.ItemsSource is System.Collections.IList source))
                        return Fail(first + " is not a list in reorder mode");
                    if (!int.TryParse(from, out var at) || !int.TryParse(to, out index) || at < 0 || index < 0 || at >= source.Count || index >= source.Count)
                        return Fail("drag <list> <from> <to>");
                    Run(() =>
                    {
                        var item = source[at];
                        source.RemoveAt(at);
                        source.Insert(index, item);
                    });
                    break;
                case "navigate":
                    if (!(element is WebView web)) return Fail(first + " is not a web view");
                    Run(() => HostScreen.FollowLink(web, tail));
                    break;
                case "notify":
                    if (!(element is WebView view)) return Fail(first + " is not a web view");
                    Run(() => HostScreen.Notify(view, tail));
                    break;
            }
            return null;
        }

        private static (string, string) Split(string s)
        {
            var space = s.IndexOf(' ');
            return space < 0 ? (s, "") : (s.Substring(0, space), s.Substring(space + 1));
        }

        private static int? Fail(string message)
        {
            Note("error: " + message);
            return null;
        }

        private static void Touch(Func<bool> touch, string whenRefused)
        {
            Run(() =>
            {
                if (!touch()) Note("error: " + whenRefused);
            });
        }

        /// <summary>
        /// The hardware back button: an open dialog or flyout closes, else BackPressed is raised; when the app
        /// does not handle it, the root frame goes back, and on the first page the app closes.
        /// </summary>
        private static int? Back()
        {
            var handled = true;
            Run(() => handled = HostScreen.Back());
            if (handled) return null;
            var frame = Window.Current.Content as Frame;
            if (frame != null && frame.CanGoBack)
            {
                Run(frame.GoBack);
                return null;
            }
            // As on the phone, leaving the first page with back suspends the app before it closes.
            // The next start then reports ClosedByUser.
            Suspend();
            return Exit("closed", "app: closed by the back button");
        }
    }
}
