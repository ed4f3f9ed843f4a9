// Part of the plain stand-in of the Windows Runtime: Windows.System.Profile.
using System.IO;
using System.Security.Cryptography;
using Windows.Storage;
using Windows.Storage.Streams;

namespace Windows.System.Profile
{
    public sealed class HardwareToken
    {
        internal HardwareToken(IBuffer id) { Id = id; }
        public IBuffer Id { get; }
    }

    public static class HardwareIdentification
    {
        /// <summary>The phone's identity for this app: 16 random bytes made once and kept in device.id under the app's data folder.</summary>
        public static HardwareToken GetPackageSpecificToken(IBuffer nonce)
        {
            var file = Path.Combine(ApplicationData.Current.RootPath, "device.id");
            lock (typeof(HardwareIdentification))
            {
                if (!File.Exists(file) || new FileInfo(file).Length != 16) File.WriteAllBytes(file, RandomNumberGenerator.GetBytes(16));
                return new HardwareToken(new Buffer(File.ReadAllBytes(file)));
            }
        }
    }
}
