/*
 * Exception type for a timeout while creating a new mutex; the class is internal although its
 * constructors are public.
 */
using System;

namespace Intel.DSA.CommonCore.Models.Exceptions {
    internal class NewMutexTimeoutException : Exception {
        public NewMutexTimeoutException() { }
        public NewMutexTimeoutException(string message) : base(message) { }
        public NewMutexTimeoutException(string message, Exception inner) : base(message, inner) { }
    }
}
