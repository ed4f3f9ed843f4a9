/*
 * Shows modal MessageDialog prompts and maps the chosen command back to a MessageBoxResult.
 * ShowAsync builds the dialog from MessageBoxButton flags. ShowTipsAsync wraps it with a tips
 * caption and logging. ShowToastTips wraps it with a warning caption and is not awaitable.
 */
using System;
using System.Threading.Tasks;
using Windows.UI.Popups;

namespace Quavefen.Support.UI
{
    public static class MessageBoxHelper
    {
        public async static Task<MessageBoxResult> ShowAsync(string messageBoxText, string caption, MessageBoxButton button)
        {
            MessageDialog dialog = new MessageDialog(messageBoxText, caption);
            var result = MessageBoxResult.None;
            // Flags are tested independently, so commands are added in the fixed order OK, Yes,
            // No, Cancel. OK reuses the yes label.
            if (button.HasFlag(MessageBoxButton.OK))
                dialog.Commands.Add(new UICommand(LocalizedStrings.AlertYES, o => { result = MessageBoxResult.OK; }));
            if (button.HasFlag(MessageBoxButton.Yes))
                dialog.Commands.Add(new UICommand(LocalizedStrings.AlertYES, o => { result = MessageBoxResult.Yes; }));
            if (button.HasFlag(MessageBoxButton.No))
                dialog.Commands.Add(new UICommand(LocalizedStrings.AlertNO, o => { result = MessageBoxResult.No; }));
            if (button.HasFlag(MessageBoxButton.Cancel))
            {
                // Cancel reuses the no label and is the last command added, so CancelCommandIndex
                // points at it.
                dialog.Commands.Add(new UICommand(LocalizedStrings.AlertNO, o => { result = MessageBoxResult.Cancel; }));
                dialog.CancelCommandIndex = (uint)dialog.Commands.Count - 1;
            }

            // Result is set only by the invoked command's handler and stays None if no handler
            // runs.
            await dialog.ShowAsync();
            return result;
        }

        public static async Task<MessageBoxResult> ShowTipsAsync(string messageBoxText)
        {
            try
            {
                return await MessageBoxHelper.ShowAsync(messageBoxText, LocalizedStrings.GetText("Alert_Tips"), MessageBoxButton.OK);
            }
            catch (Exception err)
            {
                // Any failure while showing is logged, and the caller gets None instead of an
                // exception.
                App.WpLog(err);
            }
            return MessageBoxResult.None;
        }

        /// <summary>
        /// Async void, so callers cannot await it or observe its exceptions.
        /// </summary>
        public async static void ShowToastTips(string messageBoxText)
        {
            await MessageBoxHelper.ShowAsync(messageBoxText, LocalizedStrings.GetText("Alert_Warning"), MessageBoxButton.OK);
        }
    }

}
