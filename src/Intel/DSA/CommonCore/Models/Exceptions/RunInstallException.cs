/*
 * Wraps a failure from running an install process. It sets no message of its own, so the inner
 * exception carries the detail.
 */
using System;

namespace Intel.DSA.CommonCore.Models.Exceptions {
    /// <summary>
    /// Represents an exception with running an installation process.
    /// </summary>
    internal class RunInstallException : Exception {
        internal RunInstallException(Exception innerException) : base(null, innerException) { }
    }
}
