using System;

namespace Intel.DSA.CrossCommonCore.Models {
    /// <summary>
    /// Represents a HttpResponseHeader missing Exception.
    /// </summary>
    public class MissingHeaderException : Exception {
        /// <summary>
        /// Default Constructior
        /// </summary>
        public MissingHeaderException() { }

        /// <summary>
        /// Constructor that takes in an exception message
        /// </summary>
        /// <param name="message">Exception message</param>
        public MissingHeaderException(string message) : base(message) { }

        /// <summary>
        /// Constructor that takes in an exception message and an inner Exception
        /// The constructor allows us to carry the original exception with us.
        /// </summary>
        /// <param name="message">Exception message</param>
        /// <param name="inner">Original Exception that caused this MissingHeaderException</param>
        public MissingHeaderException(string message, Exception inner) : base(message, inner) { }
    }
}
