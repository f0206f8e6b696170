/*
 * Internal exception type reporting that other installers are running. It has no inner-exception
 * constructor, so causes are not chained.
 */
using System;

namespace Intel.DSA.CommonCore.Models.Exceptions {
    /// <summary>
    /// Represents an exception that is thrown when there are installers running on the system.
    /// </summary>
    internal class RunningInstallersException : Exception {
        internal RunningInstallersException() { }

        internal RunningInstallersException(string message) : base(message) { }
    }
}
