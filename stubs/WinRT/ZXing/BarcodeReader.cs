// Part of the plain stand-in of the Windows Runtime: ZXing.Net's barcode reader bound to its WriteableBitmap, as ZXing.Net provides it for the phone.
using Windows.UI.Xaml.Media.Imaging;

namespace ZXing
{
    /// <summary>A barcode reader over a WriteableBitmap's pixels (BGRA).</summary>
    public class BarcodeReader : BarcodeReader<WriteableBitmap>
    {
        public BarcodeReader() : base(null, b => new RGBLuminanceSource(b.Pixels, b.PixelWidth, b.PixelHeight, RGBLuminanceSource.BitmapFormat.BGRA32), null) { }

        /// <summary>Spend more time to find a code (DecodingOptions.TryHarder).</summary>
        public bool TryHarder
        {
            get => Options.TryHarder;
            set => Options.TryHarder = value;
        }
    }
}
