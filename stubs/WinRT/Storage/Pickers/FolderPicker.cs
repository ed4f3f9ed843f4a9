// Part of the plain stand-in of the Windows Runtime: the folder picker of Windows.Storage.Pickers.
using System.Collections.Generic;

namespace Windows.Storage.Pickers
{
    public enum PickerLocationId { DocumentsLibrary = 0 }

    /// <summary>PickFolderAndContinue opens the picker on the host's screen; the answer comes back through Application.OnActivated.</summary>
    public sealed class FolderPicker
    {
        public PickerLocationId SuggestedStartLocation { get; set; }
        public IList<string> FileTypeFilter { get; } = new List<string>();
        public void PickFolderAndContinue() => Windows.System.HostLog.OpenFolderPicker(this);
    }
}
