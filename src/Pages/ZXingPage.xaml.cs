/*
 * Shows a live camera preview and keeps capturing still photos, decoding each one for a barcode
 * until a static verifier accepts the text. After navigation in, a delayed background task starts
 * the first decode round on the UI dispatcher. Each round captures "photo.jpg", loads it into a
 * WriteableBitmap, decodes it with a lazily built ZXing reader and deletes the file; it then
 * either starts the next round or hands the text to the verifier. The shared _needStopDecode flag
 * ends the loop: it is set on leaving the page, on a successful verification and on navigating
 * back, and each round checks it first. TryReleaseCamera stops the preview and disposes the
 * capture on the UI thread, while a separate button only collects captured photos into a list.
 */
using Quavefen.Common;
using Quavefen.Support.UI;
using System;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Windows.ApplicationModel;
using Windows.Graphics.Display;
using Windows.Storage;
using Windows.Storage.Streams;
using Windows.UI.Core;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Media.Imaging;
using Windows.UI.Xaml.Navigation;
using ZXing;
using ZXing.Common;
using ZXing.Multi;

namespace Quavefen.Pages
{
    public sealed partial class ZXingPage : Page
    {
        /// <summary>
        /// When this is null, SendDelegateAction returns false, so decoded codes are never accepted
        /// and rounds keep going.
        /// </summary>
        public static IVerifyFinishDelegagte VerifyFinishDelegagte = null;

        public interface IVerifyFinishDelegagte
        {
            /// <summary>
            /// A true result is taken as acceptance and makes the page navigate back; the page
            /// always passes showFailToast as false.
            /// </summary>
            Task<bool> VerifyFinish(string code, bool showFailToast);
        }

        /// <summary>
        /// Holds the latest decode result; null means the last image held no readable barcode.
        /// </summary>
        private Result _result;
        private readonly NavigationHelper _navigationHelper;
        private CameraCapture _cameraCapture;

        private ZXing.BarcodeReader _barcodeReader;

        /// <summary>
        /// Read at the start of every decode round and before navigating back after a success; the
        /// shown code never sets it back to false.
        /// </summary>
        private bool _needStopDecode;

        public ZXingPage()
        {
            this.InitializeComponent();
            _navigationHelper = new NavigationHelper(this, false);
        }

        protected override async void OnNavigatedTo(NavigationEventArgs e)
        {
            // Locks the page to landscape while the camera runs; OnNavigatedFrom hands rotation
            // back to App.UpdateRotationAction.
            DisplayInformation.AutoRotationPreferences = DisplayOrientations.Landscape;
            try
            {
                _cameraCapture = new CameraCapture();
                PreviewElement.Source = await _cameraCapture.Initialize(Windows.Media.Devices.CaptureUse.Photo);
                await _cameraCapture.StartPreview();

                _isPreviewing = true;

                // Runs off the UI thread and is not awaited; the 2000 ms wait lets the preview
                // settle before the first capture, and the flag check skips the start if the page
                // was left during the wait.
                var t = new Task(async () =>
                {
                    await Task.Delay(2000);
                    if (_needStopDecode)
                        return;
                    // Capture and bitmap work must run on the UI thread, so the first round is
                    // queued on the dispatcher.
                    await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, AutoDecodePreviewImageAction);
                });
                t.Start();
            }

            catch (Exception ex)
            {
                // If the camera fails to start, the page releases it, shows a toast and leaves at
                // once.
                _cameraCapture.Dispose();
                App.ShowTextToast("Camera error!", false);
                NavigateBackAction();
                App.WpLog(ex);
            }
        }

        /// <summary>
        /// 当该页面即将成为不再活动的导航目标时进行特殊处理。
        /// </summary>
        /// <param name="e">描述如何到达此页的事件数据。</param>
        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            App.UpdateRotationAction();
            // When NavigateBackAction has set this flag, it has already released the camera, so
            // the release is not repeated here. Otherwise the flag is set so that no decode round
            // goes on after the page is left.
            if (_needStopDecode)
                return;

            _needStopDecode = true;
            TryReleaseCamera();
        }


        private int _totalDecodeCount = 0;//仅用于调试，记录一共进行了多少次Decode操作。没有实际意义

        //主窗口
        private void NavigateBackAction()
        {
            try
            {
                _needStopDecode = true;
                TryReleaseCamera();
                _navigationHelper.GoBack();
            }
            catch (Exception ex)
            {
                App.WpLog(ex);
            }
        }

        //实时预览窗口
        private bool _isPreviewing;

        //解码预览图片
        async void AutoDecodePreviewImageAction()
        {
            try
            {
                if (_needStopDecode)
                    return;

                _totalDecodeCount += 1;
                App.WpLog("Decode: " + _totalDecodeCount);

                // Every round reuses the same file name, and the file is deleted after decoding,
                // before the next round captures again.
                var photoStorageFile = await _cameraCapture.CapturePhoto("photo.jpg");

                // The file is opened on a background task, while building the bitmap is sent back
                // to the UI dispatcher because WriteableBitmap is a UI object.
                var t = new Task(async () =>
                {
                    try
                    {
                        IRandomAccessStreamWithContentType stream = await photoStorageFile.OpenReadAsync();

                        await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, async () =>
                        {
                            try
                            {
                                // The first SetSource on a 1x1 bitmap only reveals the pixel size;
                                // a bitmap of that size is then created and the stream rewound to
                                // 0 so the pixels load again at full size, so a 1280x720 photo
                                // gives a 1280x720 bitmap.
                                WriteableBitmap writeableBitmap = new WriteableBitmap(1, 1);
                                writeableBitmap.SetSource(stream);
                                writeableBitmap = new WriteableBitmap(writeableBitmap.PixelWidth, writeableBitmap.PixelHeight);
                                stream.Seek(0);
                                writeableBitmap.SetSource(stream);

                                _result = DecodeImageBitmap(writeableBitmap);
                                stream.Dispose();

                                await photoStorageFile.DeleteAsync();
                                if (_result == null)
                                {
                                    // With no barcode found, the next round starts at once, so the
                                    // loop is paced only by capture and decode time.
                                    AutoDecodePreviewImageAction();
                                }
                                else
                                {
                                    var success = await SendDelegateAction(_result.Text);
                                    // A page already left does not navigate back again.
                                    if (success && !_needStopDecode)
                                    {
                                        _needStopDecode = true;
                                        NavigateBackAction();
                                    }
                                    else
                                    {
                                        // A rejected code, a missing verifier or a page already
                                        // left all lead here and start another round, which
                                        // returns at once if the flag is set.
                                        AutoDecodePreviewImageAction();
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                App.WpLog(ex);
                                // An error inside a round releases the camera and starts no
                                // further round.
                                TryReleaseCamera();
                            }
                        });
                    }
                    catch (Exception ex)
                    {
                        App.WpLog(ex);
                        TryReleaseCamera();
                    }
                });
                t.Start();
            }
            catch (Exception ex)
            {
                App.WpLog(ex);
            }
        }

        /// <summary>
        /// 卸载实时预览窗口
        /// </summary>
        private async void TryReleaseCamera()
        {
            try
            {
                // Both OnNavigatedFrom and NavigateBackAction can call this, so a camera already
                // released or never previewed is skipped.
                if (!_isPreviewing || _cameraCapture == null)
                    return;

                await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, async () =>
                {
                    try
                    {
                        // Checked again inside the dispatched callback, since an earlier queued
                        // release may already have cleared the field.
                        if (_cameraCapture != null)
                        {
                            await _cameraCapture.StopPreview();
                            PreviewElement.Source = null;
                            _cameraCapture.Dispose();
                            _cameraCapture = null;
                        }

                        _isPreviewing = false;
                    }
                    catch (Exception er)
                    {
                        App.WpLog(er);
                    }
                });

                // Cleared here as well, so a second call made after this one returns at the guard
                // above.
                _isPreviewing = false;
            }
            catch (Exception er)
            {
                App.WpLog(er);
            }
        }

        private ZXing.Result DecodeImageBitmap(WriteableBitmap sourceImageBitmap)
        {
            var reader = GetReader();
            return reader.Decode(sourceImageBitmap);
        }

        private ZXing.BarcodeReader GetReader()
        {
            // Built once and reused by every round; TryHarder spends more time searching each
            // image and AutoRotate also tries rotated orientations.
            return _barcodeReader ?? (_barcodeReader = new ZXing.BarcodeReader
            {
                TryHarder = true,
                AutoRotate = true
            });
        }

        /// <summary>
        /// 静态图像指定文件解析
        /// </summary>
        private async Task DecodeStaticResource()
        {
            // Decodes a packaged test image with the same two-step bitmap loading and stores the
            // outcome in _result.
            var file = await Package.Current.InstalledLocation.GetFileAsync(@"Assets\TestZXing.jpg");
            var stream = await file.OpenReadAsync();
            WriteableBitmap writeableBitmap = new WriteableBitmap(1, 1);
            writeableBitmap.SetSource(stream);
            writeableBitmap = new WriteableBitmap(writeableBitmap.PixelWidth, writeableBitmap.PixelHeight);
            stream.Seek(0);
            writeableBitmap.SetSource(stream);
            _result = DecodeImageBitmap(writeableBitmap);
        }

        private async void BtnCapturePhoto_Click(object sender, RoutedEventArgs e)
        {
            // The button stays disabled during capture so that repeated clicks cannot start
            // overlapping captures; it is enabled again after success or failure.
            BtnCapturePhoto.IsEnabled = false;

            try
            {
                var photoStorageFile = await _cameraCapture.CapturePhoto("photo.jpg");
                BitmapImage bitmap = new BitmapImage();
                // The stream is disposed once the BitmapImage has read it, and this photo file is
                // not deleted.
                using (var stream = await photoStorageFile.OpenReadAsync())
                {
                    await bitmap.SetSourceAsync(stream);
                }
                PhotoListView.Items.Add(bitmap);
            }
            catch (Exception ex)
            {
                App.WpLog(ex);
            }
            BtnCapturePhoto.IsEnabled = true;
        }

        private async Task<bool> SendDelegateAction(string code)
        {
            if (VerifyFinishDelegagte == null)
                return false;
            return await VerifyFinishDelegagte.VerifyFinish(code, false);
        }
    }
}
