// Part of the plain stand-in of the Windows Runtime: Windows.Media.MediaProperties.
namespace Windows.Media.MediaProperties
{
    public sealed class ImageEncodingProperties
    {
        public static ImageEncodingProperties CreateJpeg() => new ImageEncodingProperties();
    }
}
