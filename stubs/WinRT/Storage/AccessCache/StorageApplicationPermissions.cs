// Part of the plain stand-in of the Windows Runtime: the future-access list of Windows.Storage.AccessCache.
using System;
using System.Collections.Generic;

namespace Windows.Storage.AccessCache
{
    public static class StorageApplicationPermissions
    {
        public static StorageItemAccessList FutureAccessList { get; } = new StorageItemAccessList();
    }

    /// <summary>The items the app may open again, by token.</summary>
    public sealed class StorageItemAccessList
    {
        private readonly Dictionary<string, string> _paths = new Dictionary<string, string>();

        internal StorageItemAccessList() { }

        public string Add(IStorageItem file)
        {
            var token = Guid.NewGuid().ToString("B").ToUpperInvariant();
            lock (_paths) _paths[token] = file.Path;
            return token;
        }
    }
}
