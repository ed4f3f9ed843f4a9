using System;

namespace Quavefen.Common
{
    /// <summary>
    /// Raised by SuspensionManager when the session state cannot be saved or restored.
    /// </summary>
    public class SuspensionManagerException : Exception
    {
        public SuspensionManagerException(Exception e)
            : base("SuspensionManager failed", e)
        {
        }
    }
}
