using Windows.ApplicationModel.Activation;

namespace Quavefen.Common
{
    /// <summary>
    /// A page that opens a folder picker and takes its result when the app is continued.
    /// </summary>
    public interface IFolderPickerContinuable
    {
        void ContinueFolderPicker(FolderPickerContinuationEventArgs args);
    }
}
