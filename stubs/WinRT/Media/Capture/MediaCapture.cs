// Part of the plain stand-in of the Windows Runtime: the camera (Windows.Media.Capture), a device whose photos are image files from a folder.
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Media.Devices;
using Windows.Media.MediaProperties;
using Windows.Storage;

namespace Windows.Media.Capture
{
    /// <summary>The phone's camera: its photos are the image files of the folder PHONE_CAMERA_DIR, in name order, round and round.</summary>
    public sealed class MediaCapture : IDisposable
    {
        private const int HResultNoCaptureDevices = unchecked((int)0xC00DABE0);
        private static int s_next;
        private bool _initialized;

        public VideoDeviceController VideoDeviceController { get; } = new VideoDeviceController();

        public IAsyncAction InitializeAsync() => Task.Run(() =>
        {
            if (Photos().Length == 0) throw new Exception("No capture devices are available.") { HResult = HResultNoCaptureDevices };
            _initialized = true;
        }).AsAsyncAction();

        public IAsyncAction StartPreviewAsync() => Task.Run(() => Ready()).AsAsyncAction();

        public IAsyncAction StopPreviewAsync() => Task.Run(() => Ready()).AsAsyncAction();

        /// <summary>Takes a photo: the camera's next image file, copied into <paramref name="file"/> after the tenth of a second a phone's camera takes.</summary>
        public IAsyncAction CapturePhotoToStorageFileAsync(ImageEncodingProperties type, IStorageFile file) => Task.Run(async () =>
        {
            await Task.Delay(100);
            var photos = Ready();
            File.Copy(photos[(Interlocked.Increment(ref s_next) - 1) % photos.Length], file.Path, true);
        }).AsAsyncAction();

        public void Dispose() => _initialized = false;

        private static string[] Photos()
        {
            var folder = Environment.GetEnvironmentVariable("PHONE_CAMERA_DIR");
            return string.IsNullOrEmpty(folder) || !Directory.Exists(folder) ? new string[0]
                : Directory.GetFiles(folder).Where(f => new[] { ".jpg", ".jpeg", ".png", ".bmp", ".gif" }.Contains(Path.GetExtension(f).ToLowerInvariant())).OrderBy(f => f, StringComparer.Ordinal).ToArray();
        }

        /// <summary>The camera's pictures; throws when it is not initialized or has none left.</summary>
        private string[] Ready()
        {
            if (!_initialized) throw new InvalidOperationException("The camera is not initialized.");
            var photos = Photos();
            return photos.Length > 0 ? photos : throw new Exception("The camera has no more pictures.") { HResult = HResultNoCaptureDevices };
        }
    }
}
