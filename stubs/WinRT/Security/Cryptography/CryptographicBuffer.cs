// Part of the plain stand-in of the Windows Runtime: CryptographicBuffer of Windows.Security.Cryptography.
using System;
using System.Security.Cryptography;
using System.Text;
using Windows.Storage.Streams;
using Buffer = Windows.Storage.Streams.Buffer;

namespace Windows.Security.Cryptography
{
    public enum BinaryStringEncoding { Utf8 = 0 }

    public static class CryptographicBuffer
    {
        public static IBuffer DecodeFromBase64String(string value) => new Buffer(Convert.FromBase64String(value));

        /// <summary>Lower-case hex, two digits a byte.</summary>
        public static string EncodeToHexString(IBuffer buffer) => Convert.ToHexString(((Buffer)buffer).ToArray()).ToLowerInvariant();

        public static string ConvertBinaryToString(BinaryStringEncoding encoding, IBuffer buffer) => Encoding.UTF8.GetString(((Buffer)buffer).ToArray());

        public static IBuffer GenerateRandom(uint length) => new Buffer(RandomNumberGenerator.GetBytes((int)length));
    }
}
