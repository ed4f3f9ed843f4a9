// Part of the plain stand-in of the Windows Runtime: the installed package of Windows.ApplicationModel.
using System;
using System.Reflection;
using Windows.Storage;

namespace Windows.ApplicationModel
{
    public struct PackageVersion
    {
        public ushort Major, Minor, Build, Revision;
    }

    public sealed class PackageId
    {
        internal PackageId() { }
        public PackageVersion Version { get; internal set; }
    }

    /// <summary>The installed app: its folder is the app's output folder (ms-appx:///), its version the entry assembly's.</summary>
    public sealed class Package
    {
        private Package()
        {
            var v = Assembly.GetEntryAssembly()?.GetName().Version ?? new Version(1, 0, 0, 0);
            Id.Version = new PackageVersion { Major = (ushort)v.Major, Minor = (ushort)v.Minor, Build = (ushort)Math.Max(0, v.Build), Revision = (ushort)Math.Max(0, v.Revision) };
        }

        public static Package Current { get; } = new Package();
        public PackageId Id { get; } = new PackageId();
        public StorageFolder InstalledLocation => new StorageFolder(AppContext.BaseDirectory);
    }
}
