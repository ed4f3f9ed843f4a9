// Part of the plain stand-in of the Windows Runtime: the bridge between its asynchronous operations and streams and .NET's.
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Storage.Streams;

namespace System
{
    public static class WindowsRuntimeSystemExtensions
    {
        public static IAsyncAction AsAsyncAction(this Task source) => new TaskAsyncAction(async _ => { await source; return null; });

        public static IAsyncOperation<TResult> AsAsyncOperation<TResult>(this Task<TResult> source) => new TaskAsyncOperation<TResult>(_ => source);

        public static Task<TResult> AsTask<TResult, TProgress>(this IAsyncOperationWithProgress<TResult, TProgress> source, CancellationToken cancellationToken, IProgress<TProgress> progress)
        {
            // Only operations made by this stub are accepted here; any other
            // IAsyncOperationWithProgress throws InvalidCastException, unlike
            // System.Runtime.WindowsRuntime, which converts any implementation.
            var op = (TaskAsyncOperationWithProgress<TResult, TProgress>)source;
            op.Progress = progress;
            if (cancellationToken.CanBeCanceled && !op.Task.IsCompleted)
            {
                var registration = cancellationToken.Register(op.Cancel);
                op.Task.ContinueWith(_ => registration.Dispose(), TaskScheduler.Default);
            }
            return op.Task;
        }

        /// <summary>
        /// These awaiters accept only this stub's own operations and throw InvalidCastException for
        /// any other implementation, unlike System.Runtime.WindowsRuntime.
        /// </summary>
        public static TaskAwaiter GetAwaiter(this IAsyncAction source) => ((Task)((TaskAsyncAction)source).Task).GetAwaiter();

        public static TaskAwaiter<TResult> GetAwaiter<TResult>(this IAsyncOperation<TResult> source) => ((TaskAsyncInfo<TResult>)source).Task.GetAwaiter();

        public static TaskAwaiter<TResult> GetAwaiter<TResult, TProgress>(this IAsyncOperationWithProgress<TResult, TProgress> source) => ((TaskAsyncInfo<TResult>)source).Task.GetAwaiter();
    }
}

namespace System.IO
{
    public static class WindowsRuntimeStreamExtensions
    {
        /// <summary>
        /// Only this stub's NetRandomAccessStream is accepted; any other IInputStream throws
        /// InvalidCastException, unlike System.IO.WindowsRuntimeStreamExtensions, which wraps any
        /// input stream.
        /// </summary>
        public static Stream AsStreamForRead(this IInputStream windowsRuntimeStream) => new ReadAdapter((NetRandomAccessStream)windowsRuntimeStream);

        /// <summary>A forward-only .NET stream reading a stream of the stand-in.</summary>
        private sealed class ReadAdapter : Stream
        {
            private readonly NetRandomAccessStream _inner;
            public ReadAdapter(NetRandomAccessStream inner) { _inner = inner; }
            public override bool CanRead => true;
            public override bool CanSeek => false;
            public override bool CanWrite => false;
            public override long Length => throw new NotSupportedException();
            public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
            public override int Read(byte[] buffer, int offset, int count) => _inner.Read(buffer, offset, count);
            public override void Flush() { }
            public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
            public override void SetLength(long value) => throw new NotSupportedException();
            public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();
            protected override void Dispose(bool disposing) { if (disposing) _inner.Dispose(); base.Dispose(disposing); }
        }
    }
}

namespace System.Runtime.InteropServices.WindowsRuntime
{
    /// <summary>Every asynchronous operation of the stand-in: a task; Completed runs in the context the operation started in.</summary>
    internal abstract class TaskAsyncInfo<TResult> : IAsyncInfo
    {
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();
        private readonly SynchronizationContext _context = SynchronizationContext.Current;
        private volatile Action<AsyncStatus> _handler;
        private int _fired;

        internal Task<TResult> Task { get; private set; }

        protected void Start(Func<CancellationToken, Task<TResult>> start)
        {
            Task = start(_cts.Token);
            Task.ContinueWith(_ => Fire(true), CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
        }

        public void Cancel() => _cts.Cancel();

        public TResult GetResults() => Task.IsCompleted ? Task.GetAwaiter().GetResult() : throw new InvalidOperationException("The asynchronous operation has not completed.");

        /// <summary>Sets the Completed handler; it runs at once when the operation has already ended.</summary>
        protected void OnCompleted(Action<AsyncStatus> handler)
        {
            // Assigning Completed a second time silently replaces the handler here, and no handler
            // runs again once one has run; the Windows Runtime throws when Completed is assigned
            // twice.
            _handler = handler;
            Fire(false);
        }

        private void Fire(bool fromCompletion)
        {
            var handler = _handler;
            if (handler == null || !Task.IsCompleted || Interlocked.Exchange(ref _fired, 1) == 1) return;
            var status = Task.IsCanceled ? AsyncStatus.Canceled : Task.IsFaulted ? AsyncStatus.Error : AsyncStatus.Completed;
            if (fromCompletion && _context != null && SynchronizationContext.Current != _context) _context.Post(_ => handler(status), null);
            else handler(status);
        }
    }

    internal sealed class TaskAsyncAction : TaskAsyncInfo<object>, IAsyncAction
    {
        private AsyncActionCompletedHandler _completed;
        public TaskAsyncAction(Func<CancellationToken, Task<object>> start) { Start(start); }
        public AsyncActionCompletedHandler Completed { get => _completed; set { _completed = value; OnCompleted(s => value?.Invoke(this, s)); } }
    }

    internal sealed class TaskAsyncOperation<TResult> : TaskAsyncInfo<TResult>, IAsyncOperation<TResult>
    {
        private AsyncOperationCompletedHandler<TResult> _completed;
        public TaskAsyncOperation(Func<CancellationToken, Task<TResult>> start) { Start(start); }
        public AsyncOperationCompletedHandler<TResult> Completed { get => _completed; set { _completed = value; OnCompleted(s => value?.Invoke(this, s)); } }
    }

    internal sealed class TaskAsyncOperationWithProgress<TResult, TProgress> : TaskAsyncInfo<TResult>, IAsyncOperationWithProgress<TResult, TProgress>, IProgress<TProgress>
    {
        public TaskAsyncOperationWithProgress(Func<CancellationToken, IProgress<TProgress>, Task<TResult>> start) { Start(ct => start(ct, this)); }
        internal IProgress<TProgress> Progress { get; set; }
        void IProgress<TProgress>.Report(TProgress value) => Progress?.Report(value);
    }
}
