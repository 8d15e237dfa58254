using System;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;

namespace Fiddler
{
    /// <summary>
    /// HTTPS decryption: while the pref sDecryptHTTPSPref is on, a client's CONNECT is answered here and
    /// its TLS ended with a certificate for the host signed by CertMaker's root; the requests inside
    /// run as ordinary https sessions, each sent to its server over TLS of its own.
    /// </summary>
    public partial class Proxy
    {
        /// <summary>
        /// Off by default; the Options dialog's HTTPS page sets it, the proxy reads it at each CONNECT.
        /// </summary>
        public const string sDecryptHTTPSPref = "fiddler.https.decrypt";

        private static bool ShouldDecrypt(Pipe pipeClient)
        {
            return pipeClient != null && FiddlerApplication.Prefs.GetBoolPref(sDecryptHTTPSPref, false);
        }

        /// <summary>
        /// Answers the CONNECT, ends the client's TLS with a host certificate and reads the requests
        /// inside as the client connection's own. The tunnel session ends once TLS is set up.
        /// </summary>
        private bool RunDecryptingTunnel(Session oSession, Pipe pipeClient)
        {
            try
            {
                string sHost;
                int iPort;
                SplitHostPort(oSession.oRequest.headers.RequestPath, 443, out sHost, out iPort);
                SetResponse(oSession, HTTPResponseHeaders.Parse("HTTP/1.1 200 Connection Established\r\n"), true);
                oSession.state = SessionStates.SendingResponse;
                pipeClient.Send(oSession.oResponse.headers.ToByteArray(true, true));
                SslStream oTls = new SslStream(new NetworkStream(pipeClient.GetRawSocket(), false));
                oTls.AuthenticateAsServer(CertMaker.FindCert(sHost), false, SslProtocols.Tls | SslProtocols.Tls11 | SslProtocols.Tls12, false);
                pipeClient.oStream = oTls;
            }
            catch (Exception eX)
            {
                FailSession(oSession, pipeClient, "The client's HTTPS handshake failed: " + (eX.InnerException ?? eX).Message);
                return false;
            }
            oSession.state = SessionStates.Done;
            HandleClient(pipeClient);
            return false;
        }

        /// <summary>
        /// A connection to an https server (pool key "https:host:port"): TLS over oSocket, the
        /// server's certificate checked as usual.
        /// </summary>
        private static Pipe SecureServerPipe(Socket oSocket, string sPoolKey, string sHost)
        {
            SslStream oTls = new SslStream(new NetworkStream(oSocket, false));
            try
            {
                oTls.AuthenticateAsClient(sHost);
            }
            catch (Exception eX)
            {
                oSocket.Close();
                throw new IOException(string.Format("The HTTPS handshake with '{0}' failed: {1}", sPoolKey, (eX.InnerException ?? eX).Message), eX);
            }
            return new Pipe(oSocket, sPoolKey) { oStream = oTls };
        }
    }
}
