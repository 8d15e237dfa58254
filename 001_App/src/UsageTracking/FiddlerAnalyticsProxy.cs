using System;
using System.Net;

namespace UsageTracking
{
    /// <summary>
    /// The tracker's own traffic goes straight to its server, never through this program's proxy.
    /// </summary>
    internal class FiddlerAnalyticsProxy : IWebProxy
    {
        public ICredentials Credentials { get; set; }

        public Uri GetProxy(Uri destination)
        {
            return destination;
        }

        public bool IsBypassed(Uri host)
        {
            return true;
        }
    }
}
