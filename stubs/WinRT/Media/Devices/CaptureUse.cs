// Part of the plain stand-in of the Windows Runtime: Windows.Media.Devices.
namespace Windows.Media.Devices
{
    public enum CaptureUse { None = 0, Photo = 1 }

    public sealed class VideoDeviceController
    {
        internal VideoDeviceController() { }
        public CaptureUse PrimaryUse { get; set; }
    }
}
