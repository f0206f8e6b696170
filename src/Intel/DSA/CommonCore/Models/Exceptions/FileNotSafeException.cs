/*
 * Plain exception type signalling that a file was judged not safe to use; it adds no data.
 */
using System;

namespace Intel.DSA.CommonCore.Models.Exceptions {
    public class FileNotSafeException : Exception {
        public FileNotSafeException() { }
        public FileNotSafeException(string message) : base(message) { }
        public FileNotSafeException(string message, Exception inner) : base(message, inner) { }
    }
}
