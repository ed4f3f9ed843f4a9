// Part of the plain stand-in of the Windows Runtime: background downloads of Windows.Networking.BackgroundTransfer, done for real over HTTP.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Storage;
using Windows.Web;

namespace Windows.Networking.BackgroundTransfer
{
    /// <summary>
    /// This stub never sets PausedCostedNetwork or PausedNoNetwork, so a lost connection ends a
    /// download with Error, where Windows pauses it and goes on when the network returns.
    /// </summary>
    public enum BackgroundTransferStatus { Idle, Running, PausedByApplication, PausedCostedNetwork, PausedNoNetwork, Completed, Canceled, Error }

    public struct BackgroundDownloadProgress
    {
        public ulong BytesReceived;
        public ulong TotalBytesToReceive;
        public BackgroundTransferStatus Status;
    }

    /// <summary>
    /// In this stub GetStatus gives NotFound for 404, UnexpectedStatusCode for every other HTTP
    /// status, CannotConnect for a failed connection and Unknown otherwise; the Windows Runtime
    /// names more HTTP statuses, such as Forbidden for 403.
    /// </summary>
    public static class BackgroundTransferError
    {
        internal const int HResultHttpBase = unchecked((int)0x80190000);
        internal const int HResultCannotConnect = unchecked((int)0x80072EFD);

        /// <summary>The web error of a failed transfer's HRESULT (HTTP status errors are 0x8019xxxx).</summary>
        public static WebErrorStatus GetStatus(int hresult) =>
            hresult == (HResultHttpBase | 404) ? WebErrorStatus.NotFound
            : (hresult & unchecked((int)0xFFFF0000)) == HResultHttpBase ? WebErrorStatus.UnexpectedStatusCode
            : hresult == HResultCannotConnect ? WebErrorStatus.CannotConnect : WebErrorStatus.Unknown;
    }

    public sealed class BackgroundDownloader
    {
        /// <summary>A download of <paramref name="uri"/> into <paramref name="resultFile"/>; StartAsync starts it.</summary>
        public DownloadOperation CreateDownload(Uri uri, IStorageFile resultFile)
        {
            var op = new DownloadOperation(Guid.NewGuid(), uri, resultFile.Path, BackgroundTransferStatus.Idle);
            DownloadRegistry.Add(op);
            return op;
        }

        /// <summary>The downloads not yet finished, including those an earlier run of the app left behind.</summary>
        public static IAsyncOperation<IReadOnlyList<DownloadOperation>> GetCurrentDownloadsAsync() => Task.Run(DownloadRegistry.Current).AsAsyncOperation();
    }

    /// <summary>One download, run from StartAsync (or AttachAsync for one of an earlier run); Resume goes on with a Range request.</summary>
    public sealed class DownloadOperation
    {
        private readonly object _gate = new object();
        private readonly TaskCompletionSource<DownloadOperation> _finished = new TaskCompletionSource<DownloadOperation>(TaskCreationOptions.RunContinuationsAsynchronously);
        private readonly List<IProgress<DownloadOperation>> _listeners = new List<IProgress<DownloadOperation>>();
        private BackgroundTransferStatus _status;
        private ulong _received, _total;
        private bool _started;
        private CancellationTokenSource _run;
        private Task _runTask = Task.CompletedTask;

        internal DownloadOperation(Guid guid, Uri uri, string path, BackgroundTransferStatus status)
        {
            Guid = guid;
            RequestedUri = uri;
            FilePath = path;
            _status = status;
            _received = File.Exists(path) ? (ulong)new FileInfo(path).Length : 0;
        }

        public Guid Guid { get; }
        public Uri RequestedUri { get; }
        public string Group => "";
        public IStorageFile ResultFile => new StorageFile(FilePath);
        internal string FilePath { get; }

        public BackgroundDownloadProgress Progress
        {
            get { lock (_gate) return new BackgroundDownloadProgress { BytesReceived = _received, TotalBytesToReceive = _total, Status = _status }; }
        }

        public IAsyncOperationWithProgress<DownloadOperation, DownloadOperation> StartAsync()
        {
            lock (_gate)
            {
                if (_started) throw new InvalidOperationException("The download has already been started.");
                _started = true;
            }
            var op = Listen();
            BeginTransfer();
            return op;
        }

        public IAsyncOperationWithProgress<DownloadOperation, DownloadOperation> AttachAsync()
        {
            // Windows keeps such downloads running while the app is closed; in this stub a
            // download from an earlier run makes no progress until the app attaches to it.
            bool start;
            lock (_gate)
            {
                // A download left behind by an earlier run goes on once the app attaches to it.
                start = !_started && _status == BackgroundTransferStatus.Idle;
                _started = true;
            }
            var op = Listen();
            if (start) BeginTransfer();
            return op;
        }

        public void Pause() => Stop(BackgroundTransferStatus.PausedByApplication);

        public void Resume()
        {
            if (Progress.Status == BackgroundTransferStatus.PausedByApplication) BeginTransfer();
        }

        private IAsyncOperationWithProgress<DownloadOperation, DownloadOperation> Listen() =>
            new TaskAsyncOperationWithProgress<DownloadOperation, DownloadOperation>(async (ct, progress) =>
            {
                lock (_gate) _listeners.Add(progress);
                try
                {
                    using (ct.Register(() => { if (Stop(BackgroundTransferStatus.Canceled)) _finished.TrySetCanceled(); }))
                        return await _finished.Task.ConfigureAwait(false);
                }
                finally
                {
                    lock (_gate) _listeners.Remove(progress);
                }
            });

        private bool Ended => _status == BackgroundTransferStatus.Completed || _status == BackgroundTransferStatus.Error || _status == BackgroundTransferStatus.Canceled;

        /// <summary>Stops a pausable or running transfer with <paramref name="status"/> (paused or cancelled).</summary>
        private bool Stop(BackgroundTransferStatus status)
        {
            lock (_gate)
            {
                if (Ended || (status == BackgroundTransferStatus.PausedByApplication && _status != BackgroundTransferStatus.Running)) return false;
                _status = status;
                _run?.Cancel();
            }
            if (status == BackgroundTransferStatus.Canceled) DownloadRegistry.Remove(this);
            else
            {
                DownloadRegistry.Save();
                Report();
            }
            return true;
        }

        private void BeginTransfer()
        {
            lock (_gate)
            {
                if (Ended) return;
                _status = BackgroundTransferStatus.Running;
                var run = _run = new CancellationTokenSource();
                // One transfer at a time: a resumed one waits until the paused one has let go of the file.
                _runTask = _runTask.ContinueWith(_ => TransferAsync(run.Token), TaskScheduler.Default).Unwrap();
            }
            DownloadRegistry.Save();
        }

        private async Task TransferAsync(CancellationToken ct)
        {
            if (ct.IsCancellationRequested) return;
            try
            {
                using (var client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan })
                {
                    var offset = Math.Min(Progress.BytesReceived, (ulong)new FileInfo(FilePath).Length);
                    var request = new HttpRequestMessage(HttpMethod.Get, RequestedUri);
                    if (offset > 0) request.Headers.Range = new global::System.Net.Http.Headers.RangeHeaderValue((long)offset, null);
                    using (var response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, ct).ConfigureAwait(false))
                    {
                        var code = (int)response.StatusCode;
                        if (code < 200 || code >= 300)
                            throw new Exception($"The server answered {code} {response.ReasonPhrase} for {RequestedUri}.") { HResult = BackgroundTransferError.HResultHttpBase | code };
                        if (code != 206) offset = 0;
                        lock (_gate)
                        {
                            _received = offset;
                            var length = response.Content.Headers.ContentLength;
                            _total = length.HasValue ? offset + (ulong)length.Value : 0;
                        }
                        Report();
                        using (var body = await response.Content.ReadAsStreamAsync(ct).ConfigureAwait(false))
                        using (var file = new FileStream(FilePath, FileMode.OpenOrCreate, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete))
                        {
                            file.SetLength((long)offset);
                            file.Position = (long)offset;
                            var buffer = new byte[64 * 1024];
                            var lastReport = DateTime.UtcNow;
                            var lastBytes = offset;
                            int n;
                            while ((n = await body.ReadAsync(buffer, ct).ConfigureAwait(false)) > 0)
                            {
                                await file.WriteAsync(buffer.AsMemory(0, n), ct).ConfigureAwait(false);
                                ulong received, total;
                                lock (_gate)
                                {
                                    received = _received += (ulong)n;
                                    total = _total;
                                }
                                // Reports every 100 ms or each 1 % of the file.
                                if ((DateTime.UtcNow - lastReport).TotalMilliseconds >= 100 || (total > 0 && (received - lastBytes) * 100 >= total))
                                {
                                    await file.FlushAsync(ct).ConfigureAwait(false);
                                    lastReport = DateTime.UtcNow;
                                    lastBytes = received;
                                    Report();
                                }
                            }
                        }
                    }
                }
                if (!Finish(BackgroundTransferStatus.Completed)) return;
                Report();
                _finished.TrySetResult(this);
            }
            catch (Exception) when (ct.IsCancellationRequested)
            {
                // Paused or cancelled: Stop has set the state.
            }
            catch (Exception e)
            {
                if (!Finish(BackgroundTransferStatus.Error)) return;
                Report();
                _finished.TrySetException(e is HttpRequestException || (e is IOException && !(e is FileNotFoundException))
                    ? new Exception(e.Message, e) { HResult = BackgroundTransferError.HResultCannotConnect } : e);
            }
        }

        /// <summary>Ends a running transfer with <paramref name="status"/>; false when it is no longer running.</summary>
        private bool Finish(BackgroundTransferStatus status)
        {
            lock (_gate)
            {
                if (_status != BackgroundTransferStatus.Running) return false;
                _status = status;
                if (_total < _received) _total = _received;
            }
            DownloadRegistry.Remove(this);
            return true;
        }

        /// <summary>Tells the listeners.</summary>
        private void Report()
        {
            IProgress<DownloadOperation>[] listeners;
            lock (_gate) listeners = _listeners.ToArray();
            foreach (var l in listeners) l.Report(this);
        }
    }

    /// <summary>The downloads not yet finished, kept in downloads.json under the app's data folder so a later run finds them.</summary>
    internal static class DownloadRegistry
    {
        private sealed record Entry(Guid Guid, string Uri, string Path, bool Paused);

        private static readonly object s_gate = new object();
        private static List<DownloadOperation> s_ops;

        private static string FilePath => global::System.IO.Path.Combine(ApplicationData.Current.RootPath, "downloads.json");

        internal static void Add(DownloadOperation op) => Change(() => s_ops.Add(op));
        internal static void Remove(DownloadOperation op) => Change(() => s_ops.Remove(op));
        internal static void Save() => Change(() => { });

        internal static IReadOnlyList<DownloadOperation> Current()
        {
            lock (s_gate) return Loaded().ToList();
        }

        private static List<DownloadOperation> Loaded()
        {
            if (s_ops != null) return s_ops;
            var entries = File.Exists(FilePath) ? JsonSerializer.Deserialize<List<Entry>>(File.ReadAllText(FilePath)) : new List<Entry>();
            return s_ops = entries.Select(e => new DownloadOperation(e.Guid, new Uri(e.Uri), e.Path,
                e.Paused ? BackgroundTransferStatus.PausedByApplication : BackgroundTransferStatus.Idle)).ToList();
        }

        private static void Change(Action change)
        {
            lock (s_gate)
            {
                Loaded();
                change();
                var entries = s_ops.Select(op => new Entry(op.Guid, op.RequestedUri.AbsoluteUri, op.FilePath, op.Progress.Status == BackgroundTransferStatus.PausedByApplication));
                File.WriteAllText(FilePath + ".tmp", JsonSerializer.Serialize(entries));
                File.Move(FilePath + ".tmp", FilePath, true);
            }
        }
    }
}
