using System;

namespace Quavefen.Support.UI
{
    /// <summary>
    /// The buttons a MessageBoxHelper dialog offers. Flags, so YesNo offers both Yes and No.
    /// </summary>
    [Flags]
    public enum MessageBoxButton
    {
        OK = 1,
        Yes = 2,
        No = 4,
        Cancel = 8,
        YesNo = Yes | No
    }
}
