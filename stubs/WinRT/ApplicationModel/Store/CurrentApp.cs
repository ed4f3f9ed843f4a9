// Part of the plain stand-in of the Windows Runtime: the store of Windows.ApplicationModel.Store.
using System;

namespace Windows.ApplicationModel.Store
{
    public static class CurrentApp
    {
        public static Guid AppId { get; } = Guid.Empty;
    }
}
