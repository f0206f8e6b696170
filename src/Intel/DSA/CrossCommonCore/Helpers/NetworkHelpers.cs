/*
 * Reads custom headers from HttpClient responses and classifies failed requests.
 * GetCustomResponseHeader is the strict reader that raises MissingHeaderException, and
 * GetCustomResponseHeaderNoExceptions wraps it to return null instead. AddStatusCode and
 * IsPossibleProxyError cooperate through the exception's Data dictionary. Code that receives an
 * HTTP status stamps it on the HttpRequestException, and the proxy check later reads it back.
 * IsNoInternetException separately recognizes connection-level WebException failures wrapped in an
 * HttpRequestException.
 */
using System;
using System.Linq;
using System.Net;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using Intel.DSA.CrossCommonCore.Models;

namespace Intel.DSA.CrossCommonCore.Helpers {
    /// <summary>
    /// Provides helper methods to be used in the network code.
    /// </summary>
    public static class NetworkHelpers {
        /// <summary>
        /// Gets a header from the HTTPResponseHeader collection based off of the
        /// header name. If the header isn't found or more than one header is found,
        /// a MissingHeaderException is raised.
        /// </summary>
        /// <param name="headers">All of the headers</param>
        /// <param name="headerName">Name of header to retrieve</param>
        /// <returns>Value of the header</returns>
        /// <exception cref="MissingHeaderException">Thrown when header isn't found in response header collection</exception>
        public static string GetCustomResponseHeader(HttpResponseHeaders headers, string headerName) {
            List<string> values;
            try {
                // GetValues throws InvalidOperationException when the header is absent. ToList
                // materializes the values so they can be counted below.
                values = headers.GetValues(headerName).ToList();
            }
            // Seems to be confusion in MS docs on whether GetValues() throws InvalidOperationExpception or InvalidArgumentException
            // https://msdn.microsoft.com/en-us/library/system.net.http.headers.httpresponseheaders.getvalues(v=vs.118).aspx
            // https://msdn.microsoft.com/en-us/library/ms146337(v=vs.110).aspx
            catch (InvalidOperationException e) {
                throw new MissingHeaderException(headerName, e);
            }
            catch {
                // Any other exception type is rethrown unchanged, so only the not-found case
                // becomes MissingHeaderException.
                throw;
            }

            // OS http client alwarys creates the header item but doesn’t fill the item,
            // so also need to check for empty item; several values are refused as well
            if (values.Count != 1) {
                throw new MissingHeaderException(headerName);
            }

            return values.First();
        }

        /// <summary>
        /// Gets a header from the HTTPResponseHeader collection based off of the
        /// header name. When no header is found, a null
        /// reference is returned.
        /// </summary>
        /// <param name="headers"></param>
        /// <param name="headerName"></param>
        /// <returns></returns>
        public static string GetCustomResponseHeaderNoExceptions(HttpResponseHeaders headers, string headerName) {
            string headerString;
            try {
                headerString = GetCustomResponseHeader(headers, headerName);
            }
            catch {
                // Every exception, whatever its cause, yields null, so callers cannot tell a
                // missing header from any other failure.
                headerString = null;
            }
            return headerString;
        }

        /// <summary>
        /// Gets whether or not an HttpRequestException is caused by a no internet error (exceeding timeout).
        /// </summary>
        /// <param name="ex">Exception to check</param>
        /// <returns>True if no internet exception, otherwise false</returns>
        public static bool IsNoInternetException(Exception ex) {
            // True only when an HttpRequestException wraps a WebException whose Status is one of
            // the six listed connection-level failures. Any other status, such as ProtocolError
            // for an HTTP error response, returns false.
            return ex is HttpRequestException
                && ex.InnerException is WebException webException
                && (
                  webException.Status == WebExceptionStatus.ConnectFailure
                   || webException.Status == WebExceptionStatus.NameResolutionFailure
                   || webException.Status == WebExceptionStatus.Timeout
                   || webException.Status == WebExceptionStatus.SendFailure
                   || webException.Status == WebExceptionStatus.ConnectionClosed
                   || webException.Status == WebExceptionStatus.ReceiveFailure);
        }

        /// <summary>
        /// Returns whether the HttpRequestException may be caused by a proxy error (not been caused by remote cloud issue).
        /// </summary>
        /// <param name="ex">The HttpRequestException which may be proxy related</param>
        /// <returns>True if the exception matches were we align to being likely proxy related</returns>
        public static bool IsPossibleProxyError(HttpRequestException ex) {
            if (ex.Data.Contains("StatusCode")) {
                // The stored value is unboxed as int, so it must have been stored as an int, as
                // AddStatusCode does.
                var statusCode = (int)ex.Data["StatusCode"];
                // Only 5xx codes count as possible proxy errors: 502 gives true, 404 gives false.
                return statusCode >= 500 && statusCode < 600;
            }
            // An exception never stamped by AddStatusCode is treated as a possible proxy error.
            return true;
        }

        /// <summary>
        /// Adds status code information to an HttpRequestException's Data property.
        /// Works with the IsPossibleProxyError method for setting 'blame' of an error.
        /// </summary>
        /// <param name="ex">The HttpRequestException to set the status code on.</param>
        /// <param name="statusCode">The status code to set.</param>
        public static void AddStatusCode(HttpRequestException ex, int statusCode) {
            // Overwrites any earlier value under the same key, so the last call decides what
            // IsPossibleProxyError sees.
            ex.Data["StatusCode"] = statusCode;
        }
    }
}
