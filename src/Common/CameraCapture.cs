using System;
using System.Threading.Tasks;
using Windows.Media.Capture;
using Windows.Media.Devices;
using Windows.Media.MediaProperties;
using Windows.Storage;

namespace Quavefen.Common
{
    /// <summary>
    /// The camera as the barcode page uses it: a preview source for its CaptureElement, and photos
    /// taken into the temporary folder.
    /// </summary>
    public class CameraCapture : IDisposable
    {
        private MediaCapture _mediaCapture;

        /// <summary>
        /// Opens the camera for the given use and returns it as the source of a preview element.
        /// </summary>
        public async Task<MediaCapture> Initialize(CaptureUse primaryUse)
        {
            _mediaCapture = new MediaCapture();
            await _mediaCapture.InitializeAsync();
            _mediaCapture.VideoDeviceController.PrimaryUse = primaryUse;
            return _mediaCapture;
        }

        public async Task StartPreview()
        {
            await _mediaCapture.StartPreviewAsync();
        }

        /// <summary>
        /// Takes a JPEG photo into the temporary folder under the given name, replacing the file
        /// an earlier photo left there.
        /// </summary>
        public async Task<StorageFile> CapturePhoto(string fileName)
        {
            var photoStorageFile = await ApplicationData.Current.TemporaryFolder.CreateFileAsync(fileName, CreationCollisionOption.ReplaceExisting);
            await _mediaCapture.CapturePhotoToStorageFileAsync(ImageEncodingProperties.CreateJpeg(), photoStorageFile);
            return photoStorageFile;
        }

        public async Task StopPreview()
        {
            await _mediaCapture.StopPreviewAsync();
        }

        public void Dispose()
        {
            if (_mediaCapture != null)
            {
                _mediaCapture.Dispose();
                _mediaCapture = null;
            }
        }
    }
}
