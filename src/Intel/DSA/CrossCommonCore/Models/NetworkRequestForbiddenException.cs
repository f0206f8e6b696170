using System;

namespace Intel.DSA.CrossCommonCore.Models {
    /// <summary>
    /// Represents a WebException Forbidden request exception.
    /// </summary>
    public class NetworkRequestForbiddenException : Exception {
        /// <summary>
        /// Default constructor
        /// </summary>
        public NetworkRequestForbiddenException() { }

        /// <summary>
        /// Constructor that takes in an exception message
        /// </summary>
        /// <param name="message">Exception message</param>
        public NetworkRequestForbiddenException(string message) : base(message) { }

        /// <summary>
        /// Constructor that takes in an exception message and an inner Exception
        /// The constructor allows us to carry the original exception with us.
        /// </summary>
        /// <param name="message">Exception message</param>
        /// <param name="inner">Original Exception that caused this NetworkRequestForbiddenException</param>
        public NetworkRequestForbiddenException(string message, Exception inner) : base(message, inner) { }
    }
}
