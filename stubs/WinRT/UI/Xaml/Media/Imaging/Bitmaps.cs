// Part of the plain stand-in of the Windows Runtime: bitmaps of Windows.UI.Xaml.Media.Imaging, decoded with StbImageSharp.
using System;
using System.Threading.Tasks;
using StbImageSharp;
using Windows.Foundation;
using Windows.Storage.Streams;

namespace Windows.UI.Xaml.Media.Imaging
{
    public abstract class BitmapSource : ImageSource
    {
        public int PixelWidth { get; private protected set; }
        public int PixelHeight { get; private protected set; }

        /// <summary>The pixels of the last picture decoded: BGRA, premultiplied alpha, row by row, as the phone keeps them.</summary>
        internal byte[] Pixels { get; private protected set; }

        /// <summary>Decodes the picture in the stream (from its position on).</summary>
        public void SetSource(IRandomAccessStream streamSource) => Decode(((NetRandomAccessStream)streamSource).ReadToEnd());

        public IAsyncAction SetSourceAsync(IRandomAccessStream streamSource)
        {
            var bytes = ((NetRandomAccessStream)streamSource).ReadToEnd();
            return Task.Run(() => Decode(bytes)).AsAsyncAction();
        }

        private void Decode(byte[] data)
        {
            ImageResult image;
            try { image = ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha); }
            catch (Exception e) { throw new Exception("The image cannot be decoded. " + e.Message, e) { HResult = unchecked((int)0x88982F50) }; }
            var px = image.Data;
            var bgra = new byte[px.Length];
            for (int i = 0; i < bgra.Length; i += 4)
            {
                int a = px[i + 3];
                bgra[i] = (byte)(px[i + 2] * a / 255);
                bgra[i + 1] = (byte)(px[i + 1] * a / 255);
                bgra[i + 2] = (byte)(px[i] * a / 255);
                bgra[i + 3] = (byte)a;
            }
            Pixels = bgra;
            PixelWidth = image.Width;
            PixelHeight = image.Height;
        }
    }

    public sealed class BitmapImage : BitmapSource
    {
        public Uri UriSource { get; set; }
    }

    public sealed class WriteableBitmap : BitmapSource
    {
                public WriteableBitmap(int pixelWidth, int pixelHeight)
        {
            PixelWidth = pixelWidth;
            PixelHeight = pixelHeight;
            Pixels = new byte[pixelWidth * pixelHeight * 4];
        }
    }
}
