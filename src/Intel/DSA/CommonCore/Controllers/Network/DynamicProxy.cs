using System;
using System.Net;

namespace Intel.DSA.CommonCore.Controllers.Network
{
    /// <summary>
    /// IWebProxy implementation that dynamically resolves proxy for each request
    /// Proxy resolution occurs on each call
    /// </summary>
    public class DynamicProxy : IWebProxy
    {
        /// <summary>
        /// Gets the current proxy
        /// </summary>
        /// <returns>Web proxy for the system</returns>
        public static IWebProxy Proxy => WebRequest.GetSystemWebProxy();

        // Kept here, because each access to Proxy builds a new system proxy object.
        /// <inheritdoc/>
        public ICredentials Credentials { get; set; }

        /// <inheritdoc/>
        public Uri GetProxy(Uri destination)
        {
            // The system proxy is looked up again for every request, so changes to the proxy
            // settings are picked up without rebuilding the clients.
            return Proxy.GetProxy(destination);
        }

        /// <inheritdoc/>
        public bool IsBypassed(Uri host)
        {
            return Proxy.IsBypassed(host);
        }
    }
}
