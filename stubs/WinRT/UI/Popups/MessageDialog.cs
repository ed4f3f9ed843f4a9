// Part of the plain stand-in of the Windows Runtime: message dialogs (Windows.UI.Popups).
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.UI.Xaml;

namespace Windows.UI.Popups
{
    public delegate void UICommandInvokedHandler(IUICommand command);

    public interface IUICommand
    {
        UICommandInvokedHandler Invoked { get; set; }
        string Label { get; set; }
    }

    public sealed class UICommand : IUICommand
    {
        public UICommand(string label) { Label = label; }
        public UICommand(string label, UICommandInvokedHandler action) { Label = label; Invoked = action; }

        public UICommandInvokedHandler Invoked { get; set; }
        public string Label { get; set; }
    }

    // Open on the host's screen from ShowAsync until one of its commands is touched: that command's Invoked runs,
    // then ShowAsync completes with it. A dialog without commands shows one "Close" command.
    public sealed class MessageDialog
    {
        private TaskCompletionSource<IUICommand> _shown;

        public MessageDialog(string content, string title)
        {
            Content = content;
            Title = title;
        }

        public string Content { get; set; }
        public string Title { get; set; }
        public IList<IUICommand> Commands { get; } = new List<IUICommand>();
        public uint CancelCommandIndex { get; set; } = uint.MaxValue;

        public IAsyncOperation<IUICommand> ShowAsync()
        {
            if (Commands.Count == 0) Commands.Add(new UICommand("Close"));
            _shown = new TaskCompletionSource<IUICommand>(TaskCreationOptions.RunContinuationsAsynchronously);
            var task = _shown.Task;
            HostScreen.OpenDialog(this);
            return task.AsAsyncOperation();
        }

        internal bool Answer(int index)
        {
            if (_shown == null || index < 0 || index >= Commands.Count) return false;
            Finish(Commands[index]);
            return true;
        }

        // The back button: the cancel command when there is one, else no command.
        internal void Cancel()
        {
            if (_shown != null) Finish(CancelCommandIndex < Commands.Count ? Commands[(int)CancelCommandIndex] : null);
        }

        private void Finish(IUICommand command)
        {
            var shown = _shown;
            _shown = null;
            HostScreen.CloseDialog(this);
            command?.Invoked?.Invoke(command);
            shown.TrySetResult(command);
        }
    }
}
