// Part of the plain stand-in of the Windows Runtime: the UI thread's dispatcher and the core window (Windows.UI.Core).
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Windows.Foundation;

namespace Windows.UI.Core
{
    public enum CoreDispatcherPriority { Normal = 0 }

    public delegate void DispatchedHandler();

    // The one UI queue: RunAsync (from any thread) enqueues; the host runs what is queued on the UI thread.
    public sealed class CoreDispatcher
    {
        internal static readonly CoreDispatcher Main = new CoreDispatcher();

        private readonly Queue<Action> _queue = new Queue<Action>();
        private readonly SemaphoreSlim _signal = new SemaphoreSlim(0);

        private CoreDispatcher() { }

        // Exceptions thrown by queued work.
        internal event Action<Exception> UnhandledException;

        public IAsyncAction RunAsync(CoreDispatcherPriority priority, DispatchedHandler agileCallback)
        {
            var tcs = new TaskCompletionSource<object>(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(() =>
            {
                try
                {
                    agileCallback();
                    tcs.TrySetResult(null);
                }
                catch (Exception e)
                {
                    tcs.TrySetException(e);
                    throw;
                }
            });
            return tcs.Task.AsAsyncAction();
        }

        internal void Post(Action work)
        {
            lock (_queue) _queue.Enqueue(work);
            _signal.Release();
        }

        private int PendingCount
        {
            get { lock (_queue) return _queue.Count; }
        }

        // Runs the work queued so far; work queued meanwhile waits for the next call.
        internal int RunAllPending()
        {
            var count = 0;
            for (var limit = PendingCount; count < limit; count++)
            {
                Action work;
                lock (_queue) work = _queue.Dequeue();
                _signal.Wait(0);
                try
                {
                    work();
                }
                catch (Exception e) when (UnhandledException != null)
                {
                    UnhandledException(e);
                }
            }
            return count;
        }

        internal bool WaitForWork(int millisecondsTimeout)
        {
            if (PendingCount > 0) return true;
            if (!_signal.Wait(millisecondsTimeout)) return PendingCount > 0;
            _signal.Release();
            return true;
        }
    }

    // The SynchronizationContext the UI thread runs under: posts go to the dispatcher's queue.
    internal sealed class DispatcherSynchronizationContext : SynchronizationContext
    {
        public override void Post(SendOrPostCallback d, object state) => CoreDispatcher.Main.Post(() => d(state));
    }

    public sealed class VisibilityChangedEventArgs
    {
        internal VisibilityChangedEventArgs(bool visible) { Visible = visible; }
        public bool Visible { get; }
    }

    // The phone's one window, as the core layer sees it.
    public sealed class CoreWindow
    {
        private static readonly CoreWindow s_main = new CoreWindow();

        private CoreWindow() { }

        public static CoreWindow GetForCurrentThread() => s_main;

        public CoreDispatcher Dispatcher => CoreDispatcher.Main;
    }
}
