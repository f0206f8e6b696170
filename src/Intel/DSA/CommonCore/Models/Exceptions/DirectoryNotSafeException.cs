/*
 * Plain exception type signalling that a directory was judged not safe to use; it adds no extra
 * data.
 */
using System;

namespace Intel.DSA.CommonCore.Models.Exceptions {
    public class DirectoryNotSafeException : Exception {
        public DirectoryNotSafeException() { }
        public DirectoryNotSafeException(string message) : base(message) { }
        public DirectoryNotSafeException(string message, Exception inner) : base(message, inner) { }
    }
}
