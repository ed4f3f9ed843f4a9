// Part of the plain stand-in of the Windows Runtime: files and folders of Windows.Storage, doing real file work.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Storage.FileProperties;
using Windows.Storage.Streams;
using IOPath = System.IO.Path;

namespace Windows.Storage
{
    public enum CreationCollisionOption { ReplaceExisting = 1 }

    public enum FileAccessMode { Read = 0 }

    public interface IStorageItem
    {
        string Name { get; }
        string Path { get; }
        IAsyncAction DeleteAsync();
    }

    public interface IStorageFile : IStorageItem
    {
    }

    /// <summary>Runs file work off the caller's thread.</summary>
    internal static class StorageIO
    {
        internal static IAsyncOperation<T> Run<T>(Func<T> work) => new TaskAsyncOperation<T>(ct => Task.Run(work, ct));

        internal static IAsyncAction Run(Action work) => new TaskAsyncAction(ct => Task.Run(() => { work(); return (object)null; }, ct));

        internal static string Existing(string path) => File.Exists(path) ? path : throw new FileNotFoundException("The system cannot find the file specified. (" + path + ")", path);
    }

    public sealed class StorageFile : IStorageFile
    {
        internal StorageFile(string path) { Path = IOPath.GetFullPath(path); }

        public string Path { get; }
        public string Name => IOPath.GetFileName(Path);
        /// <summary>
        /// Only .wav and .mp3 get a MIME type here, and every other extension reads
        /// application/octet-stream, where the Windows Runtime uses the type the system registers
        /// for the extension.
        /// </summary>
        public string ContentType => IOPath.GetExtension(Path).ToLowerInvariant() switch { ".wav" => "audio/wav", ".mp3" => "audio/mpeg", _ => "application/octet-stream" };

        /// <summary>ms-appdata:///local/x and ms-appdata:///temp/x are in the data folders; any other URI (ms-appx:///x) in the app's folder.</summary>
        public static IAsyncOperation<StorageFile> GetFileFromApplicationUriAsync(Uri uri) => StorageIO.Run(() =>
        {
            var rest = Uri.UnescapeDataString(uri.AbsolutePath).TrimStart('/');
            var data = ApplicationData.Current;
            var path = uri.Scheme != "ms-appdata" ? IOPath.Combine(AppContext.BaseDirectory, rest)
                : rest.StartsWith("local/") ? IOPath.Combine(data.LocalFolder.Path, rest.Substring(6))
                : rest.StartsWith("temp/") ? IOPath.Combine(data.TemporaryFolder.Path, rest.Substring(5))
                : throw new ArgumentException("The URI names no data folder. (" + uri + ")");
            return new StorageFile(StorageIO.Existing(path));
        });

        public IAsyncOperation<IRandomAccessStream> OpenAsync(FileAccessMode accessMode) => StorageIO.Run(() => (IRandomAccessStream)Open());
        public IAsyncOperation<IRandomAccessStreamWithContentType> OpenReadAsync() => StorageIO.Run(() => (IRandomAccessStreamWithContentType)Open());
        public IAsyncOperation<IInputStream> OpenSequentialReadAsync() => StorageIO.Run(() => (IInputStream)Open());
        public IAsyncOperation<StorageStreamTransaction> OpenTransactedWriteAsync() => StorageIO.Run(() => new StorageStreamTransaction(Path));

        private NetRandomAccessStream Open() => new NetRandomAccessStream(new FileStream(Path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete));

        /// <summary>
        /// File.Delete does nothing for a file that is already gone, so this completes where the
        /// Windows Runtime fails with a file-not-found error.
        /// </summary>
        public IAsyncAction DeleteAsync() => StorageIO.Run(() => File.Delete(Path));

        public IAsyncOperation<BasicProperties> GetBasicPropertiesAsync() => StorageIO.Run(() => new BasicProperties((ulong)new FileInfo(Path).Length));
    }

    public sealed class StorageFolder : IStorageItem
    {
        internal StorageFolder(string path) { Path = IOPath.TrimEndingDirectorySeparator(IOPath.GetFullPath(path)); }

        public string Path { get; }
        public string Name => IOPath.GetFileName(Path);

        /// <summary>Creates the file, empty, in place of any file of that name.</summary>
        public IAsyncOperation<StorageFile> CreateFileAsync(string desiredName, CreationCollisionOption options) => StorageIO.Run(() =>
        {
            // The collision option is ignored, and any file of that name is always overwritten,
            // where the Windows Runtime follows the option passed.
            var path = IOPath.Combine(Path, desiredName);
            File.WriteAllBytes(path, Array.Empty<byte>());
            return new StorageFile(path);
        });

        /// <summary>The file of that name (a relative path, either separator) below the folder.</summary>
        public IAsyncOperation<StorageFile> GetFileAsync(string name) => StorageIO.Run(() => new StorageFile(StorageIO.Existing(IOPath.Combine(Path, name.Replace('\\', '/')))));

        public IAsyncOperation<IReadOnlyList<StorageFile>> GetFilesAsync() =>
            StorageIO.Run(() => (IReadOnlyList<StorageFile>)Directory.GetFiles(Path).OrderBy(p => p, StringComparer.OrdinalIgnoreCase).Select(p => new StorageFile(p)).ToList());

        public IAsyncAction DeleteAsync() => StorageIO.Run(() => Directory.Delete(Path, true));
    }

    /// <summary>A write that becomes visible at the file only on CommitAsync: the stream is a copy beside it, dropped on Dispose when not committed.</summary>
    public sealed class StorageStreamTransaction : IDisposable
    {
        private readonly string _target;
        private readonly string _temp;
        private readonly NetRandomAccessStream _stream;

        internal StorageStreamTransaction(string target)
        {
            _target = target;
            _temp = target + "." + Guid.NewGuid().ToString("N") + ".~tx";
            File.Copy(target, _temp, true);
            _stream = new NetRandomAccessStream(new FileStream(_temp, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite | FileShare.Delete));
        }

        public IRandomAccessStream Stream => _stream;

        public IAsyncAction CommitAsync() => StorageIO.Run(() =>
        {
            _stream.Close();
            File.Move(_temp, _target, true);
        });

        public void Dispose()
        {
            _stream.Close();
            File.Delete(_temp);
        }
    }

    public static class FileIO
    {
        public static IAsyncOperation<string> ReadTextAsync(IStorageFile file) => StorageIO.Run(() => File.ReadAllText(file.Path));

        public static IAsyncAction WriteTextAsync(IStorageFile file, string contents) => StorageIO.Run(() => File.WriteAllText(file.Path, contents));
    }
}

namespace Windows.Storage.FileProperties
{
    public sealed class BasicProperties
    {
        internal BasicProperties(ulong size) { Size = size; }
        public ulong Size { get; }
    }
}
