// Part of the plain stand-in of the Windows Runtime: the buffers and streams of Windows.Storage.Streams.
using System;
using System.IO;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Windows.Foundation;

namespace Windows.Storage.Streams
{
    public interface IBuffer
    {
        uint Length { get; }
    }

    /// <summary>A buffer over a byte array (shared, not copied).</summary>
    internal sealed class Buffer : IBuffer
    {
        internal Buffer(byte[] data) { Data = data; Length = (uint)data.Length; }
        internal byte[] Data { get; }
        /// <summary>
        /// Length can be set to any value with no check against the array's size, whereas the
        /// Windows Runtime's Buffer throws when Length exceeds its Capacity.
        /// </summary>
        public uint Length { get; set; }
        internal byte[] ToArray() => Data.AsSpan(0, (int)Length).ToArray();
    }

    public enum InputStreamOptions : uint { None = 0 }

    public interface IInputStream : IDisposable
    {
        IAsyncOperationWithProgress<IBuffer, uint> ReadAsync(IBuffer buffer, uint count, InputStreamOptions options);
    }

    public interface IOutputStream : IDisposable
    {
        IAsyncOperationWithProgress<uint, uint> WriteAsync(IBuffer buffer);
    }

    public interface IRandomAccessStream : IInputStream, IOutputStream
    {
        ulong Size { get; }
        IInputStream GetInputStreamAt(ulong position);
        IOutputStream GetOutputStreamAt(ulong position);
        void Seek(ulong position);
    }

    public interface IRandomAccessStreamWithContentType : IRandomAccessStream
    {
    }

    /// <summary>The one stream of the stand-in: a .NET stream (a file) shared by the stream and its input/output views, each with its own position.</summary>
    internal sealed class NetRandomAccessStream : IRandomAccessStreamWithContentType
    {
        private sealed class Shared
        {
            public Stream Stream;
            public int Users = 1;
        }

        private readonly Shared _shared;
        private ulong _position;
        private bool _disposed;

        internal NetRandomAccessStream(Stream stream) : this(new Shared { Stream = stream }, 0) { }

        private NetRandomAccessStream(Shared shared, ulong position)
        {
            _shared = shared;
            _position = position;
        }

        public ulong Size { get { lock (_shared) return (ulong)_shared.Stream.Length; } }
        public void Seek(ulong position) => _position = position;
        public IInputStream GetInputStreamAt(ulong position) => View(position);
        public IOutputStream GetOutputStreamAt(ulong position) => View(position);

        private NetRandomAccessStream View(ulong position)
        {
            lock (_shared) _shared.Users++;
            return new NetRandomAccessStream(_shared, position);
        }

        public IAsyncOperationWithProgress<IBuffer, uint> ReadAsync(IBuffer buffer, uint count, InputStreamOptions options) => Run<IBuffer>(() =>
        {
            var b = (Buffer)buffer;
            b.Length = (uint)Read(b.Data, 0, (int)count);
            return b;
        });

        public IAsyncOperationWithProgress<uint, uint> WriteAsync(IBuffer buffer) => Run(() =>
        {
            var b = (Buffer)buffer;
            return Access(s => { s.Write(b.Data, 0, (int)b.Length); return b.Length; });
        });

        private static IAsyncOperationWithProgress<T, uint> Run<T>(Func<T> work) => new TaskAsyncOperationWithProgress<T, uint>((ct, _) => Task.Run(work, ct));

        /// <summary>Reads from the position on until <paramref name="count"/> bytes are read or the stream ends.</summary>
        internal int Read(byte[] data, int offset, int count) => Access(s => s.ReadAtLeast(data.AsSpan(offset, count), count, false));

        internal byte[] ReadToEnd() => Access(s => { var ms = new MemoryStream(); s.CopyTo(ms); return ms.ToArray(); });

        private T Access<T>(Func<Stream, T> work)
        {
            lock (_shared)
            {
                if (_disposed) throw new ObjectDisposedException(nameof(IRandomAccessStream));
                _shared.Stream.Position = (long)_position;
                var result = work(_shared.Stream);
                _position = (ulong)_shared.Stream.Position;
                return result;
            }
        }

        /// <summary>Closes the .NET stream for every view of it.</summary>
        internal void Close()
        {
            lock (_shared) _shared.Stream.Dispose();
        }

        public void Dispose()
        {
            lock (_shared)
            {
                if (_disposed) return;
                _disposed = true;
                if (--_shared.Users == 0) _shared.Stream.Dispose();
            }
        }
    }

    public sealed class DataReader
    {
        private byte[] _data;
        private int _pos;

        public static DataReader FromBuffer(IBuffer buffer) => new DataReader { _data = ((Buffer)buffer).ToArray() };

        public void ReadBytes(byte[] value)
        {
            if (value.Length > _data.Length - _pos) throw new InvalidOperationException("The operation attempted to access data outside the valid range.");
            Array.Copy(_data, _pos, value, 0, value.Length);
            _pos += value.Length;
        }
    }

    public sealed class DataWriter : IDisposable
    {
        private readonly MemoryStream _pending = new MemoryStream();

        public void WriteBytes(byte[] value) => _pending.Write(value);

        public IBuffer DetachBuffer()
        {
            var buffer = new Buffer(_pending.ToArray());
            _pending.SetLength(0);
            return buffer;
        }

        public void Dispose() { }
    }
}
