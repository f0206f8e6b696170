/*
 * Exception type for a failed attempt to open a registry subkey; its internal constructors mean
 * only this assembly can raise it.
 */
using System;

namespace Intel.DSA.CommonCore.Models.Exceptions {
    /// <summary>
    /// Represents an open sub key failed exception.
    /// </summary>
    internal class OpenSubKeyFailedException : Exception {
        internal OpenSubKeyFailedException() { }

        internal OpenSubKeyFailedException(string message) : base(message) { }

        internal OpenSubKeyFailedException(string message, Exception inner) : base(message, inner) { }
    }
}
