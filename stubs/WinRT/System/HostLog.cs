// Part of the plain stand-in of the Windows Runtime: what the non-UI half shows on, or asks of, the host's screen.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Windows.ApplicationModel.Activation;
using Windows.Foundation;
using Windows.Storage;
using Windows.Storage.Pickers;

namespace Windows.System
{
    /// <summary>The host-facing side of the non-UI stand-in: lines the host should show, and the folder picker open on the screen.</summary>
    public static class HostLog
    {
        private static readonly List<string> s_unread = new List<string>();

        /// <summary>Adds a line for the host to show, e.g. "launch: http://...".</summary>
        public static void AddLine(string line)
        {
            lock (s_unread) s_unread.Add(line);
        }

        /// <summary>The lines added since the last call, then forgets them.</summary>
        public static IReadOnlyList<string> TakeLines()
        {
            lock (s_unread)
            {
                var result = s_unread.ToArray();
                s_unread.Clear();
                return result;
            }
        }

        /// <summary>The folder picker open on the screen (FolderPicker.PickFolderAndContinue), or null.</summary>
        public static FolderPicker PendingFolderPicker { get; private set; }

        internal static void OpenFolderPicker(FolderPicker picker) => PendingFolderPicker = picker;

        /// <summary>Closes the open folder picker with the folder chosen (null: cancelled): the arguments for the app's OnActivated.</summary>
        public static FolderPickerContinuationEventArgs AnswerFolderPicker(string folderPath, ApplicationExecutionState previousExecutionState = ApplicationExecutionState.Running)
        {
            if (PendingFolderPicker == null) throw new InvalidOperationException("No folder picker is open.");
            var folder = string.IsNullOrEmpty(folderPath) ? null
                : Directory.Exists(folderPath) ? new StorageFolder(folderPath) : throw new DirectoryNotFoundException("No such folder: " + Path.GetFullPath(folderPath));
            PendingFolderPicker = null;
            return new FolderPickerContinuationEventArgs(folder, previousExecutionState);
        }
    }

    public static class Launcher
    {
        /// <summary>Shows the URI on the host's screen ("launch: &lt;uri&gt;") and answers true.</summary>
        public static IAsyncOperation<bool> LaunchUriAsync(Uri uri)
        {
            HostLog.AddLine("launch: " + uri.OriginalString);
            return Task.FromResult(true).AsAsyncOperation();
        }
    }
}
