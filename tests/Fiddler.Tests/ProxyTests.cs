/*
 * Runs a real Proxy on loopback and checks its behaviour from the wire by writing raw HTTP text to
 * its listen port and reading the reply. Small origin servers from Loopback.StartOrigin answer the
 * relayed requests and append each request they receive to listOriginSaw, so index 0 is the first
 * request that reached an origin. Recorded sessions are read back through Loopback.WaitForSession,
 * which each test calls after the socket exchange to reach a session in a given state. Tests that
 * turn on a preference switch it back in a finally block so the setting does not carry into later
 * tests.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Fiddler;
using Microsoft.Win32;
using Xunit;

namespace Fiddler.Tests
{
    /// <summary>
    /// The proxy on a free loopback port, relaying to origin servers on loopback.
    /// </summary>
    public class ProxyTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so each test gets its own proxy and
        /// listen port.
        /// </summary>
        private readonly Proxy oProxy = new Proxy();

        /// <summary>
        /// Shared with the origin servers started in a test; their request texts land here in the
        /// order they arrive.
        /// </summary>
        private readonly List<string> listOriginSaw = new List<string>();

        public ProxyTests()
        {
            CONFIG.QuietMode = true;
            // Start(0) leaves the port choice to the proxy, and tests read it back from
            // ListenPort; a failed start fails the test in its constructor.
            Assert.True(oProxy.Start(0));
        }

        public void Dispose()
        {
            // xUnit calls Dispose after each test, which shuts this test's proxy so its listener
            // does not outlive the test.
            oProxy.Dispose();
        }

        /// <summary>
        /// Sends every request in one write on a single connection, then reads until the far side
        /// closes. ReadToEnd returns only at end of stream, so the last request must make the proxy
        /// close the connection, by Connection: close or by the tunnel peer hanging up, or this
        /// call waits.
        /// </summary>
        private string Ask(string sRequests)
        {
            using (TcpClient oClient = new TcpClient("127.0.0.1", oProxy.ListenPort))
            {
                // GetByteCount uses the same UTF-8 encoding as GetBytes, so the count equals the
                // array length.
                oClient.GetStream().Write(Encoding.UTF8.GetBytes(sRequests), 0, Encoding.UTF8.GetByteCount(sRequests));
                return new StreamReader(oClient.GetStream()).ReadToEnd();
            }
        }

        [Fact]
        public void GetAndChunkedPostAreRelayedOnOneConnectionAndRecorded()
        {
            // GET gets a fixed-length five-byte body. Anything else gets a 201 whose body comes in
            // two chunks of 3 and 2 bytes, ended by the zero-size chunk.
            int iPort = Loopback.StartOrigin(sReq => sReq.StartsWith("GET")
                ? "HTTP/1.1 200 OK\r\nContent-Type: text/plain\r\nContent-Length: 5\r\n\r\nhello"
                : "HTTP/1.1 201 Created\r\nTransfer-Encoding: chunked\r\n\r\n3\r\nabc\r\n2\r\nde\r\n0\r\n\r\n", listOriginSaw);
            string sHost = "127.0.0.1:" + iPort;
            // One 4-byte chunk followed by the terminating zero chunk and empty trailer.
            string sChunked = "4\r\nwxyz\r\n0\r\n\r\n";
            // The GET and the POST are pipelined in one write and only the POST carries
            // Connection: close. Both answers must therefore come back on one connection, and the
            // proxy closes it after the second.
            string sAnswer = Ask("GET http://" + sHost + "/a HTTP/1.1\r\nHost: " + sHost + "\r\n\r\n"
                + "POST http://" + sHost + "/b HTTP/1.1\r\nHost: " + sHost + "\r\nTransfer-Encoding: chunked\r\nConnection: close\r\n\r\n" + sChunked);

            Assert.Contains("HTTP/1.1 200 OK", sAnswer);
            // EndsWith over the whole chunked text shows the 201 reply reached the client with its
            // chunk framing unchanged.
            Assert.EndsWith("HTTP/1.1 201 Created\r\nTransfer-Encoding: chunked\r\n\r\n3\r\nabc\r\n2\r\nde\r\n0\r\n\r\n", sAnswer);
            Assert.StartsWith("GET /a HTTP/1.1", listOriginSaw[0]);
            // The request body reached the origin with its chunk framing intact.
            Assert.EndsWith(sChunked, listOriginSaw[1]);

            // Sessions are matched by full URL, because both requests share the same host.
            Session oGet = Loopback.WaitForSession(s => s.fullUrl == "http://" + sHost + "/a", SessionStates.Done);
            Assert.Equal("text/plain", oGet.oResponse.MIMEType);
            Assert.Equal("hello", Encoding.UTF8.GetString(oGet.responseBodyBytes));
            Session oPost = Loopback.WaitForSession(s => s.fullUrl == "http://" + sHost + "/b", SessionStates.Done);
            Assert.Equal(201, oPost.responseCode);
            Assert.Equal(sChunked, Encoding.UTF8.GetString(oPost.requestBodyBytes));
            // Decoding strips the chunk framing, so the body becomes the 3 + 2 chunk payloads
            // joined: "abcde".
            oPost.utilDecodeResponse();
            Assert.Equal("abcde", Encoding.UTF8.GetString(oPost.responseBodyBytes));
            // a size past int.MaxValue is malformed, not a negative size
            Assert.Equal(ChunkedTransferState.Malformed, new App.Interop.ChunkedBodyParser().ProcessBytes(Encoding.ASCII.GetBytes("80000000\r\nab"), 0, 12));

            // the process column, where the stand-in iphlpapi is on the library path
            string sLibPath = Environment.GetEnvironmentVariable("LD_LIBRARY_PATH") ?? "";
            // Empty entries from "a::b" or a trailing colon are skipped, because Path.Combine with
            // "" would test the bare file name against the working directory.
            if (sLibPath.Split(':').Any(d => d.Length > 0 && File.Exists(Path.Combine(d, "libiphlpapi.so"))))
            {
                // The client socket belongs to this test process, so the recorded process ends
                // with ":" and this process id.
                Assert.EndsWith(":" + Process.GetCurrentProcess().Id, oGet.LocalProcess);
            }
        }

        [Fact]
        public void ConnectTunnelCarriesBytesBothWays()
        {
            // Port 0 lets the OS pick a free port, which is read back from LocalEndpoint below.
            TcpListener oEcho = new TcpListener(IPAddress.Loopback, 0);
            oEcho.Start();
            // Accepts one connection, does one Receive of at most 100 bytes, answers with "echo:"
            // plus what it got, then closes. The close ends the client's ReadToEnd. A background
            // thread does not keep the test process alive if it never gets a connection.
            new Thread(() =>
            {
                using (Socket oConn = oEcho.AcceptSocket())
                {
                    byte[] arrBuf = new byte[100];
                    int iRead = oConn.Receive(arrBuf);
                    oConn.Send(Encoding.ASCII.GetBytes("echo:" + Encoding.ASCII.GetString(arrBuf, 0, iRead)));
                }
            }) { IsBackground = true }.Start();
            string sTarget = "127.0.0.1:" + ((IPEndPoint)oEcho.LocalEndpoint).Port;

            // "ping" follows the CONNECT header in the same write. The proxy must forward bytes
            // already read past the header into the tunnel once it is open.
            string sAnswer = Ask("CONNECT " + sTarget + " HTTP/1.1\r\nHost: " + sTarget + "\r\n\r\nping");

            Assert.StartsWith("HTTP/1.1 200 Connection Established", sAnswer);
            // The echo of the early bytes comes after the 200 header block, showing data crossed
            // the tunnel both ways.
            Assert.EndsWith("\r\n\r\necho:ping", sAnswer);
            Session oTunnel = Loopback.WaitForSession(s => s.host == sTarget, SessionStates.Done);
            Assert.True(oTunnel.isFlagSet(SessionFlags.IsBlindTunnel));
        }

        [Fact]
        public void BreakpointedRequestWaitsUntilResumedAndSendsTheEdits()
        {
            int iPort = Loopback.StartOrigin(sReq => "HTTP/1.1 200 OK\r\nContent-Length: 2\r\n\r\nok", listOriginSaw);
            string sHost = "127.0.0.1:" + iPort;
            // With this pref on, the next request stops at the HandTamperRequest state until
            // resumed.
            FiddlerApplication.Prefs.SetBoolPref("fiddler.ui.ephemeral.rules.breakonrequest", true);
            try
            {
                string sAnswer = null;
                // Ask blocks until the proxy closes the connection, so it runs on its own thread
                // while the test inspects and resumes the held session.
                Thread oClient = new Thread(() => sAnswer = Ask("GET http://" + sHost + "/p HTTP/1.1\r\nHost: " + sHost + "\r\nConnection: close\r\n\r\n"));
                oClient.Start();
                Session oS = Loopback.WaitForSession(s => s.host == sHost, SessionStates.HandTamperRequest);
                // The pause gives the proxy time to send or answer if it were going to. A null
                // answer and an empty origin list then show the request is held.
                Thread.Sleep(200);
                Assert.Null(sAnswer);
                Assert.Empty(listOriginSaw);

                // The header is set before ThreadResume, so the origin should receive the edited
                // headers.
                oS.oRequest["X-Edited"] = "yes";
                oS.ThreadResume();
                // Join waits up to five seconds for the client to get its reply after the resume.
                Assert.True(oClient.Join(5000));
                Assert.EndsWith("ok", sAnswer);
                Assert.Contains("X-Edited: yes", listOriginSaw[0]);
            }
            finally
            {
                // Runs even when an assert above fails, so the rule does not stay on for later
                // tests.
                FiddlerApplication.Prefs["fiddler.ui.ephemeral.rules.breakonrequest"] = null;
            }
        }

        [Fact]
        public void RequireProxyAuthAnswers407UntilCredentialsCome()
        {
            int iPort = Loopback.StartOrigin(sReq => "HTTP/1.1 200 OK\r\nContent-Length: 0\r\n\r\n", listOriginSaw);
            // The header block is left open, without its final blank line, so the two requests
            // below can append either nothing or a credentials header before ending it.
            string sRequest = "GET http://127.0.0.1:" + iPort + "/ HTTP/1.1\r\nHost: 127.0.0.1:" + iPort + "\r\nConnection: close\r\n";
            FiddlerApplication.Prefs.SetBoolPref("fiddler.ui.ephemeral.rules.requireproxyauth", true);
            try
            {
                string sAnswer = Ask(sRequest + "\r\n");
                Assert.StartsWith("HTTP/1.1 407 ", sAnswer);
                Assert.Contains("Proxy-Authenticate: Basic", sAnswer);
                // The 407 came from the proxy itself; nothing reached the origin.
                Assert.Empty(listOriginSaw);
                // The same request with a Proxy-Authorization header is let through and gets the
                // origin's 200.
                Assert.StartsWith("HTTP/1.1 200 ", Ask(sRequest + "Proxy-Authorization: Basic MTox\r\n\r\n"));
            }
            finally
            {
                FiddlerApplication.Prefs["fiddler.ui.ephemeral.rules.requireproxyauth"] = null;
            }
        }

        [Fact]
        public void RulesHideImagesAndGzipTheResponse()
        {
            // The origin labels its four-byte body as image/png, which is what the hide-images
            // rule keys on.
            int iPort = Loopback.StartOrigin(sReq => "HTTP/1.1 200 OK\r\nContent-Type: image/png\r\nContent-Length: 4\r\n\r\nPNG!", listOriginSaw);
            string sHost = "127.0.0.1:" + iPort;
            FiddlerApplication.Prefs.SetBoolPref("fiddler.ui.rules.hideimages", true);
            FiddlerApplication.Prefs.SetBoolPref("fiddler.ui.ephemeral.rules.forcegzip", true);
            try
            {
                Ask("GET http://" + sHost + "/i.png HTTP/1.1\r\nHost: " + sHost + "\r\nConnection: close\r\n\r\n");
                Session oS = Loopback.WaitForSession(s => s.host == sHost, SessionStates.Done);
                // The image is still recorded, but carries the ui-hide flag.
                Assert.NotNull(oS["ui-hide"]);
                Assert.Equal("gzip", oS.oResponse["Content-Encoding"]);
                // Expanding the stored gzip body returns the origin's original four bytes.
                Assert.Equal("PNG!", Encoding.ASCII.GetString(Utilities.GzipExpand(oS.responseBodyBytes)));
            }
            finally
            {
                FiddlerApplication.Prefs["fiddler.ui.rules.hideimages"] = null;
                FiddlerApplication.Prefs["fiddler.ui.ephemeral.rules.forcegzip"] = null;
            }
        }

        [Fact]
        public void SendRequestRecordsNewSessionsAndFollowsRedirects()
        {
            int iPort = Loopback.StartOrigin(sReq => sReq.StartsWith("POST /r")
                ? "HTTP/1.1 302 Found\r\nLocation: /final\r\nContent-Length: 0\r\n\r\n"
                : "HTTP/1.1 200 OK\r\nContent-Length: 4\r\n\r\ndone", listOriginSaw);
            // Content-Length 1 matches the one-byte body passed to SendRequest below: byte 65, the
            // ASCII letter 'A'.
            HTTPRequestHeaders oHeaders = HTTPRequestHeaders.Parse("POST http://127.0.0.1:" + iPort + "/r HTTP/1.1\r\nContent-Length: 1\r\n");
            StringDictionary oFlags = new StringDictionary();
            // Allows one redirect. The follow-up session carries the count decreased to "0", as
            // checked at the end.
            oFlags["x-Builder-MaxRedir"] = "1";
            List<SessionStates> listStates = new List<SessionStates>();

            // The callback records every state change of the new session. SendRequest returns the
            // new session's id, which is used to find it.
            int iId = oProxy.SendRequest(oHeaders, new byte[] { 65 }, oFlags, (o, e) => listStates.Add(e.newState));

            Session oFirst = Loopback.WaitForSession(s => s.id == iId, SessionStates.Done);
            Assert.Equal(302, oFirst.responseCode);
            Assert.Contains(SessionStates.SendingRequest, listStates);
            // The one body byte, 65, reaches the origin as "A" after the blank line.
            Assert.EndsWith("\r\n\r\nA", listOriginSaw[0]);
            // The redirect target is a different session created after the first, so its id is
            // greater than iId.
            Session oFinal = Loopback.WaitForSession(s => s.id > iId && s.fullUrl == "http://127.0.0.1:" + iPort + "/final", SessionStates.Done);
            // The POST that got the 302 is followed with a GET to the Location path.
            Assert.Equal("GET", oFinal.RequestMethod);
            Assert.Equal("0", oFinal["x-Builder-MaxRedir"]);
        }

        [Fact]
        public void AttachSetsTheSystemProxyAndDetachPutsItBack()
        {
            const string sKey = @"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Internet Settings";
            // Known starting values, so the test can check that Detach puts back exactly these.
            Registry.SetValue(sKey, "ProxyServer", "before:1");
            Registry.SetValue(sKey, "ProxyEnable", 0);
            Assert.True(oProxy.Attach());
            Assert.True(oProxy.IsAttached);
            // While attached, the proxy setting points at this test's loopback listener and is
            // switched on.
            Assert.Equal("127.0.0.1:" + oProxy.ListenPort, Registry.GetValue(sKey, "ProxyServer", null));
            Assert.Equal(1, Registry.GetValue(sKey, "ProxyEnable", null));
            Assert.True(oProxy.Detach());
            Assert.False(oProxy.IsAttached);
            Assert.Equal("before:1", Registry.GetValue(sKey, "ProxyServer", null));
            Assert.Equal(0, Registry.GetValue(sKey, "ProxyEnable", null));
        }
    }
}
