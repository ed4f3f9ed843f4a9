using Windows.ApplicationModel.Activation;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;

namespace Quavefen.Common
{
    /// <summary>
    /// Hands the result of a picker that suspended the app (PickFolderAndContinue) to the page on
    /// screen when the app is activated again with it.
    /// </summary>
    public class ContinuationManager
    {
        /// <summary>
        /// The continuation delivered last; forgotten when the app suspends.
        /// </summary>
        private IContinuationActivatedEventArgs _args;

        /// <summary>
        /// Gives a folder picker's result to the current page of the window's frame when that page
        /// is IFolderPickerContinuable. The same continuation is delivered only once.
        /// </summary>
        public void Continue(IContinuationActivatedEventArgs args)
        {
            if (args == null || ReferenceEquals(args, _args))
            {
                return;
            }
            _args = args;

            var rootFrame = Window.Current.Content as Frame;
            if (rootFrame == null)
            {
                return;
            }

            var folderPickerArgs = args as FolderPickerContinuationEventArgs;
            var folderPickerPage = rootFrame.Content as IFolderPickerContinuable;
            if (folderPickerArgs != null && folderPickerPage != null)
            {
                folderPickerPage.ContinueFolderPicker(folderPickerArgs);
            }
        }

        /// <summary>
        /// Called when the app suspends: the continuation delivered so far is stale, and the next
        /// one is delivered afresh.
        /// </summary>
        public void MarkAsStale()
        {
            _args = null;
        }
    }
}
