// Part of the plain stand-in of the Windows Runtime: the activation arguments of Windows.ApplicationModel.Activation.
using System;
using Windows.Storage;

namespace Windows.ApplicationModel.Activation
{
    public enum ActivationKind { Launch = 0, Protocol = 4, PickFolderContinuation = 1002 }

    public enum ApplicationExecutionState { NotRunning = 0, Running = 1, Terminated = 3, ClosedByUser = 4 }

    public interface IActivatedEventArgs
    {
        ActivationKind Kind { get; }
        ApplicationExecutionState PreviousExecutionState { get; }
    }

    public interface IContinuationActivatedEventArgs : IActivatedEventArgs
    {
    }

    /// <summary>The app started from its tile (the host's start without a URI).</summary>
    public sealed class LaunchActivatedEventArgs(string arguments = "", ApplicationExecutionState previousExecutionState = ApplicationExecutionState.NotRunning) : IActivatedEventArgs
    {
        public string Arguments { get; } = arguments ?? "";
        public ActivationKind Kind => ActivationKind.Launch;
        public ApplicationExecutionState PreviousExecutionState => previousExecutionState;
    }

    /// <summary>The app opened by a URI of its protocol.</summary>
    public sealed class ProtocolActivatedEventArgs(Uri uri, ApplicationExecutionState previousExecutionState = ApplicationExecutionState.NotRunning) : IActivatedEventArgs
    {
        public Uri Uri => uri;
        public ActivationKind Kind => ActivationKind.Protocol;
        public ApplicationExecutionState PreviousExecutionState => previousExecutionState;
    }

    /// <summary>The answer of a folder picker opened with PickFolderAndContinue (Folder is null when cancelled).</summary>
    public sealed class FolderPickerContinuationEventArgs(StorageFolder folder, ApplicationExecutionState previousExecutionState = ApplicationExecutionState.Running) : IContinuationActivatedEventArgs
    {
        public StorageFolder Folder => folder;
        public ActivationKind Kind => ActivationKind.PickFolderContinuation;
        public ApplicationExecutionState PreviousExecutionState => previousExecutionState;
    }
}
