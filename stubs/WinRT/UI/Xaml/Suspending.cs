// Part of the plain stand-in of the Windows Runtime: the arguments of Application.Suspending (Windows.ApplicationModel).
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Windows.ApplicationModel
{
    public sealed class SuspendingEventArgs
    {
        internal SuspendingEventArgs(SuspendingOperation operation) { SuspendingOperation = operation; }
        public SuspendingOperation SuspendingOperation { get; }
    }

    // A suspension; it is over when the handlers have returned and every deferral taken has been completed.
    public sealed class SuspendingOperation
    {
        private readonly TaskCompletionSource<object> _done = new TaskCompletionSource<object>(TaskCreationOptions.RunContinuationsAsynchronously);
        private int _open = 1;

        public SuspendingDeferral GetDeferral()
        {
            Interlocked.Increment(ref _open);
            return new SuspendingDeferral(Release);
        }

        private void Release()
        {
            if (Interlocked.Decrement(ref _open) == 0) _done.TrySetResult(null);
        }

        internal Task HandlersReturned()
        {
            Release();
            return _done.Task;
        }
    }

    public sealed class SuspendingDeferral
    {
        private Action _complete;

        internal SuspendingDeferral(Action complete) { _complete = complete; }

        public void Complete() => Interlocked.Exchange(ref _complete, null)?.Invoke();
    }
}
