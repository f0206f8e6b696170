/*
 * Exception for a registry value whose kind is not handled; it carries only a message and an
 * optional inner exception, and is internal to its assembly.
 */
using System;

namespace Intel.DSA.CommonCore.Models
{
    internal class UnsupportedRegistryValueKindException : Exception
    {
        internal UnsupportedRegistryValueKindException()
        { }

        internal UnsupportedRegistryValueKindException(string message)
                : base(message)
        { }

        internal UnsupportedRegistryValueKindException(string message,
            Exception inner)
                : base(message, inner)
        { }
    }
}
