using System;

namespace Intel.DSA.CrossCommonCore.Models {
    /// <summary>
    /// Represents a WebException request timeout exception. 
    /// </summary>
    public class NoInternetException : Exception {
        /// <summary>
        /// Default constructor
        /// </summary>
        public NoInternetException() { }

        /// <summary>
        /// Constructor that takes in an exception message
        /// </summary>
        /// <param name="message">Exception message</param>
        public NoInternetException(string message) : base(message) { }

        /// <summary>
        /// Constructor that takes in an exception message and an inner Exception
        /// The constructor allows us to carry the original exception with us.
        /// </summary>
        /// <param name="message">Exception message</param>
        /// <param name="inner">Original Exception that caused this NoInternetException</param>
        public NoInternetException(string message, Exception inner) : base(message, inner) { }
    }
}
