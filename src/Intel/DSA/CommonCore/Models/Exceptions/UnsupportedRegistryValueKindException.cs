/*
 * Exception type for registry values whose kind the registry code does not handle; its internal
 * constructors limit creation to this assembly.
 */
using System;

namespace Intel.DSA.CommonCore.Models.Exceptions {
    /// <summary>
    /// Represents an unsupported registry value kind exception.
    /// </summary>
    internal class UnsupportedRegistryValueKindException : Exception {
        internal UnsupportedRegistryValueKindException() { }

        internal UnsupportedRegistryValueKindException(string message) : base(message) { }

        internal UnsupportedRegistryValueKindException(string message, Exception inner) : base(message, inner) { }
    }
}
