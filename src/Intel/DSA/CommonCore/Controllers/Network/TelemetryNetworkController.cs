/*
 * Sends telemetry GET requests and reports success as a bool, trying a short list of HttpClients
 * in turn. The constructor may set TLS 1.2 and then builds up to three clients: two that resolve
 * the system proxy per request (one without and one with default credentials) and one plain
 * fallback. SetUserAgent must be called once before SendGetRequest, which otherwise logs and
 * returns false. All clients share one certificate callback, which lets certificates with policy
 * errors through only when the settings report a Dev environment. Each request that gets a
 * response is logged with its status code.
 */
using Intel.DSA.CommonCore.Controllers.Computer;
using Intel.DSA.CommonCore.Controllers.Telemetry;
using Intel.DSA.CommonCore.Enums;
using Intel.DSA.CommonCore.Interfaces;
using Intel.DSA.CommonCore.Models.Network;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Intel.DSA.CrossCommonCore.Helpers;
using Intel.DSA.CrossCommonCore.Models;

namespace Intel.DSA.CommonCore.Controllers.Network
{
    public class TelemetryNetworkController
    {
        /// <summary>
        /// Used as each client's Timeout. A request running past 5000 ms is cancelled and reaches
        /// SendGetRequest as a TaskCanceledException.
        /// </summary>
        private const int RESPONSE_TIMEOUT = 5000; // milliseconds = 5 sec

        private readonly ILogging _logging;
        /// <summary>
        /// SendGetRequest tries these in list order. The list holds only the clients whose creation
        /// succeeded, so it can have fewer than three entries or none.
        /// </summary>
        private readonly List<HttpClient> _httpClients;
        /// <summary>
        /// Stays null until SetUserAgent runs; SendGetRequest checks it before making any request.
        /// </summary>
        private UserAgent _userAgent;

        /// <summary>
        /// Initializes a new instance of the <see cref="TelemetryNetworkController"/> class.
        /// </summary>
        /// <param name="logging">The logging.</param>
        /// <exception cref="System.ArgumentNullException">logging</exception>
        public TelemetryNetworkController(ILogging logging)
        {
            if (logging == null)
            {
                throw new ArgumentNullException(nameof(logging));
            }

            _logging = logging;

            // Must run before the clients are created, because it sets the TLS protocol they rely
            // on.
            InitializeSecurity();
            _httpClients = InitializeHttpClients();
        }

        /// <summary>
        /// Returns the user agent.
        /// </summary>
        /// <returns>UserAgent</returns>
        public UserAgent GetUserAgent()
        {
            return _userAgent;
        }

        /// <summary>
        /// Sets the user agent.
        /// </summary>
        /// <param name="userAgent">The user agent.</param>
        /// <returns><see langword="true"/> if successful</returns>
        /// <remarks><see langword="false"/> will be returned if this method has been previously been called.</remarks>
        public bool SetUserAgent(UserAgent userAgent)
        {
            // SetUserAgent works only once. A second call returns false and leaves the headers
            // alone, so the product tokens are never added twice to the same client.
            if (_userAgent != null)
            {
                return false;
            }

            _userAgent = userAgent;
            var userAgentProgram = new System.Net.Http.Headers.ProductInfoHeaderValue(_userAgent.ProgramName, _userAgent.ProgramVersion);
            var userAgentComment = new System.Net.Http.Headers.ProductInfoHeaderValue(_userAgent.Comment);
            // The headers go on every client, so whichever client ends up sending carries the same
            // User-Agent: the program token first, then the comment.
            foreach (HttpClient httpClient in _httpClients)
            {
                httpClient.DefaultRequestHeaders.UserAgent.Add(userAgentProgram);
                httpClient.DefaultRequestHeaders.UserAgent.Add(userAgentComment);
            }

            return true;
        }

        /// <summary>
        /// Sends an http or https request to the specified URI.
        /// </summary>
        /// <param name="requestUri">The URI the request is sent to.</param>
        /// <returns><c>True</c> if the request succeeded else <c>False</c>.</returns>
        public async Task<bool> SendGetRequest(Uri requestUri)
        {
            try
            {
                // Checked first, so no request goes out while the clients have no User-Agent
                // headers.
                if (_userAgent == null)
                {
                    _logging.TraceError($"User agent not set for {requestUri}", GetType(), nameof(SendGetRequest));
                    return false;
                }

                // The first client whose response has a success status makes the method return
                // true. Only an HttpRequestException judged a possible proxy error moves on to the
                // next client; any other exception leaves the loop and lands in the catches below.
                foreach (HttpClient httpClient in _httpClients)
                {
                    try
                    {
                        await SendGetRequestAsync(httpClient, requestUri);
                        return true;
                    }
                    catch (HttpRequestException httpex)
                    {
                        // A no-internet failure is rethrown as NoInternetException, and so is
                        // anything passed on by the throw below. The outer catch (Exception) logs
                        // both, and the method still returns false.
                        if (NetworkHelpers.IsNoInternetException(httpex))
                        {
                            throw new NoInternetException(requestUri.ToString(), httpex.InnerException);
                        }

                        if (!NetworkHelpers.IsPossibleProxyError(httpex))
                        {
                            throw;
                        }

                        _logging.TraceError($"Failed to send request to {requestUri}. Trying next HttpClient.", httpex, GetType(), nameof(SendGetRequest));
                    }
                }

                // Reached when every client failed with a possible proxy error, or when the client
                // list is empty.
                _logging.TraceError($"All HttpClients failed to send HEAD request to {requestUri}", GetType(), nameof(SendGetRequest));
            }
            catch (TaskCanceledException tcex)
            {
                // A timeout from RESPONSE_TIMEOUT arrives here as a TaskCanceledException, not as
                // an HttpRequestException. It ends the loop without trying the remaining clients
                // and is logged only as a warning.
                _logging.TraceWarning($"TaskCanceledException while sending HEAD request to {requestUri}", tcex, GetType(), nameof(SendGetRequest));
            }
            catch (Exception ex)
            {
                _logging.TraceError($"Failed to send HEAD request to {requestUri}", ex, GetType(), nameof(SendGetRequest));
            }

            // Every failure path ends here, so callers see false rather than an exception.
            return false;
        }

        private void InitializeSecurity()
        {
            // Only sets TLS 1.2 when no certificate callback is registered yet, so settings made
            // elsewhere in the process are left in place. The certificate callback is set on this
            // controller's clients alone.
            if (ServicePointManager.ServerCertificateValidationCallback == null)
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            }
        }

        /// <summary>
        /// Returns true when there are no SSL policy errors. Otherwise it logs the errors with a
        /// host taken from the sender, and returns true only if the settings read through the
        /// registry report SourceEnvironment.Dev. In any other environment, a policy error makes
        /// the callback return false, so the request fails.
        /// </summary>
        private bool RemoteServerCertificateValidationCallback(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            bool isRemoteSecurityCertValid = false;
            if (sslPolicyErrors == SslPolicyErrors.None)
            {
                isRemoteSecurityCertValid = true;
            }
            if (!isRemoteSecurityCertValid)
            {
                string url = string.Empty;
                // A string sender is used as is, and request objects give their host. Any other
                // sender leaves the logged url empty.
                if (sender is string senderString)
                {
                    url = senderString;
                }
                else if (sender is HttpWebRequest senderWebRequest)
                {
                    url = senderWebRequest.RequestUri.Host;
                }
                else if (sender is HttpRequestMessage senderRequestMessage)
                {
                    url = senderRequestMessage.RequestUri.Host;
                }
                _logging.TraceError($"Server certificate validation failed ({sslPolicyErrors}) for {url}", typeof(TelemetryNetworkController), nameof(RemoteServerCertificateValidationCallback));
                // allow non intel certs in dev env
                ISettingsRead settingsRead = new TelemetrySettingsReadController(_logging, new RegistryController());
                SourceEnvironment sourceEnv = settingsRead.GetSourceEnvironment();
                if (sourceEnv == SourceEnvironment.Dev)
                {
                    return true;
                }
            }

            return isRemoteSecurityCertValid;
        }

        /// <summary>
        /// Each client is created in its own try, so one failure does not stop the others. A client
        /// that fails is logged and left out, and the remaining clients keep the order:
        /// no-credential proxy, default-credential proxy, fallback.
        /// </summary>
        private List<HttpClient> InitializeHttpClients()
        {
            List<HttpClient> retval = new List<HttpClient>();

            try
            {
                retval.Add(CreateDynamicHttpClient(null));
            }
            catch (Exception ex)
            {
                _logging.TraceError("Failed to create http client with no credentials + dynamic proxy", ex, GetType(), nameof(InitializeHttpClients));
            }

            try
            {
                retval.Add(CreateDynamicHttpClient(CredentialCache.DefaultNetworkCredentials));
            }
            catch (Exception ex)
            {
                _logging.TraceError("Failed to create http client with default credentials + dynamic proxy", ex, GetType(), nameof(InitializeHttpClients));
            }

            try
            {
                retval.Add(CreateHttpClient());
            }
            catch (Exception ex)
            {
                _logging.TraceError("Failed to create fallback http client", ex, GetType(), nameof(InitializeHttpClients));
            }

            return retval;
        }

        /// <summary>
        /// The credentials argument goes to the handler and is left unset when null, while the
        /// proxy always gets the default credentials. For example, the first client passes null, so
        /// only the proxy has credentials; the second passes DefaultNetworkCredentials to the
        /// handler as well.
        /// </summary>
        private HttpClient CreateDynamicHttpClient(ICredentials credentials)
        {
            // InitializeSecurity() must be called prior to calling this method.
            var proxy = new DynamicProxy()
            {
                Credentials = CredentialCache.DefaultCredentials,
            };

            // With UseProxy and a DynamicProxy, the handler asks the system proxy settings again
            // for each request instead of fixing one proxy when the client is created.
            var httpClientHandler = new HttpClientHandler()
            {
                Proxy = proxy,
                UseProxy = true,
                ServerCertificateCustomValidationCallback = RemoteServerCertificateValidationCallback,
            };

            if (credentials != null)
            {
                httpClientHandler.Credentials = credentials;
            }

            return new HttpClient(httpClientHandler)
            {
                Timeout = TimeSpan.FromMilliseconds(RESPONSE_TIMEOUT),
            };
        }

        /// <summary>
        /// Fallback client with the same timeout and certificate callback, but with no proxy object
        /// or credentials of its own.
        /// </summary>
        private HttpClient CreateHttpClient()
        {
            // InitializeSecurity() must be called prior to calling this method.
            return new HttpClient(new HttpClientHandler() { ServerCertificateCustomValidationCallback = RemoteServerCertificateValidationCallback })
            {
                Timeout = TimeSpan.FromMilliseconds(RESPONSE_TIMEOUT),
            };
        }

        /// <summary>
        /// Sends one GET and turns a non-success status into an HttpRequestException that carries
        /// the status code, which SendGetRequest then classifies. Exceptions from SendAsync itself,
        /// such as timeouts or connection errors, leave before the logging block, so only requests
        /// that got a response are logged here.
        /// </summary>
        private async Task SendGetRequestAsync(HttpClient httpClient, Uri requestUri)
        {
            using (HttpResponseMessage response = await httpClient.SendAsync(new HttpRequestMessage(HttpMethod.Get, requestUri)))
            {
                // Built before the status check so the finally block can log them whether or not
                // the status was a success.
                string requestInformation = $"Request - Url: {requestUri};UserAgent: {httpClient.DefaultRequestHeaders.UserAgent};Verb: GET";
                string responseInformation = $"Response - Url: {requestUri};X-DSA-Version: {NetworkHelpers.GetCustomResponseHeaderNoExceptions(response.Headers, "X-DSA-Version")}";
                // Numeric code as text; for example, NotFound becomes 404.
                string statusCode = ((int)response.StatusCode).ToString();
                try
                {
                    response.EnsureSuccessStatusCode();
                }
                catch (HttpRequestException httpException)
                {
                    // Attaches the numeric code, for example 503, to the exception and then
                    // rethrows it unchanged to SendGetRequest.
                    NetworkHelpers.AddStatusCode(httpException, (int)response.StatusCode);
                    throw;
                }
                finally
                {
                    _logging.TraceInformation(requestInformation, GetType(), nameof(SendGetRequestAsync));
                    _logging.TraceInformation(responseInformation, statusCode, GetType(), nameof(SendGetRequestAsync));
                }
            }
        }
    }
}
