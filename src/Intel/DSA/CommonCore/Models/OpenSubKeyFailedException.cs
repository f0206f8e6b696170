/*
 * Exception for a failed sub-key open; it adds no members, so it only lets code in this assembly
 * catch this case apart from other errors.
 */
using System;

namespace Intel.DSA.CommonCore.Models
{
    /// <summary>
    /// RegistryKey.OpenSubKey
    /// </summary>
    internal class OpenSubKeyFailedException : Exception
    {
        internal OpenSubKeyFailedException()
        { }

        internal OpenSubKeyFailedException(string message)
                : base(message)
        { }

        internal OpenSubKeyFailedException(string message,
            Exception inner)
                : base(message, inner)
        { }
    }
}
