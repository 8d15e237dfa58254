/*
 * Runs an HTTP proxy on the loopback address, with one background thread for each accepted client
 * connection. HandleClient reads request after request from that connection and records each one
 * as a Session. A CONNECT goes to RunTunnel; any other request has its body read and then goes to
 * RunSession, which applies the rules and breakpoints, fetches the response through Exchange and
 * answers the client. Idle server connections are pooled by host, port and scheme in
 * dictServerPipes, and open client connections are listed in listClientPipes; both collections are
 * used only under their own lock. Requests from SendRequest take the same path on their own
 * thread, with a null client pipe. A failure anywhere ends in FailSession, which sets a 502
 * response and the Aborted state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using WindowsPlatform;

namespace Fiddler
{
    /// <summary>
    /// The recording proxy: listens on 127.0.0.1, relays each request to its origin server and the
    /// response back, and records each exchange as a Session.
    /// </summary>
    public partial class Proxy : IDisposable
    {
        /// <summary>
        /// Null until Start succeeds and again after Dispose; Attach refuses to run while it is
        /// null.
        /// </summary>
        private TcpListener oListener;

        private int iListenPort;

        private bool bIsAttached;

        /// <summary>
        /// Set only by Dispose and read without a lock by the client loops and by RunSession before
        /// it pools a server connection.
        /// </summary>
        private bool bDisposed;

        // idle server connections, by "host:port"
        private readonly Dictionary<string, Stack<Pipe>> dictServerPipes = new Dictionary<string, Stack<Pipe>>();

        /// <summary>
        /// Open client connections, kept so that Dispose can close them; each one removes itself in
        /// HandleClient's finally block.
        /// </summary>
        private readonly List<Pipe> listClientPipes = new List<Pipe>();

        public bool IsAttached
        {
            get { return bIsAttached; }
        }

        public int ListenPort
        {
            get { return iListenPort; }
        }

        /// <summary>
        /// Listens on 127.0.0.1:iPort (0 picks a free port; ListenPort tells which).
        /// </summary>
        public bool Start(int iPort)
        {
            try
            {
                // Binding to loopback means that only programs on this machine can connect.
                oListener = new TcpListener(IPAddress.Loopback, iPort);
                oListener.Start();
            }
            catch (SocketException eX)
            {
                FiddlerApplication.Log.LogFormat("! Unable to listen on port {0}: {1}", iPort, eX.Message);
                oListener = null;
                return false;
            }
            // When iPort is 0 the operating system chose the port, so the real one is read back
            // from the listener.
            iListenPort = ((IPEndPoint)oListener.LocalEndpoint).Port;
            // Only one accept is pending at any time; each OnAccept starts the next one.
            oListener.BeginAcceptSocket(OnAccept, oListener);
            FiddlerApplication.Log.LogFormat("Listening on 127.0.0.1:{0}", iListenPort);
            return true;
        }

        private void OnAccept(IAsyncResult ar)
        {
            TcpListener oFrom = (TcpListener)ar.AsyncState;
            Socket oSocket;
            try
            {
                oSocket = oFrom.EndAcceptSocket(ar);
                // The next accept begins before this client is handled, so a new client can
                // connect while this one's thread starts; after Stop, EndAcceptSocket throws and
                // the chain ends at the return below.
                oFrom.BeginAcceptSocket(OnAccept, oFrom);
            }
            catch (Exception)
            {
                return;
            }
            Pipe pipeClient = new Pipe(oSocket, null);
            lock (listClientPipes)
            {
                listClientPipes.Add(pipeClient);
            }
            // Background threads don't keep the process alive after the main thread exits.
            new Thread(() => HandleClient(pipeClient)) { IsBackground = true, Name = "Proxy client" }.Start();
        }

        public void Dispose()
        {
            // Set first, so that client loops failing as their sockets close below don't log those
            // errors.
            bDisposed = true;
            if (oListener != null)
            {
                oListener.Stop();
                oListener = null;
            }
            lock (listClientPipes)
            {
                foreach (Pipe pipeClient in listClientPipes)
                {
                    pipeClient.Dispose();
                }
                listClientPipes.Clear();
            }
            PurgeServerPipePool();
            // The system proxy settings are put back only if Attach succeeded.
            if (bIsAttached)
            {
                Detach();
            }
        }

        /// <summary>
        /// Makes this proxy the user's system proxy (Internet Settings registry key).
        /// </summary>
        public bool Attach()
        {
            if (oListener == null)
            {
                return false;
            }
            try
            {
                WindowsProxyHelper.Instance.Initialize();
                WindowsProxyHelper.Instance.SetProxy("127.0.0.1:" + iListenPort, "<-loopback>");
                bIsAttached = true;
            }
            catch (Exception eX)
            {
                FiddlerApplication.Log.LogFormat("! Unable to attach as the system proxy: {0}", eX.Message);
            }
            // False when there is no listener or setting the system proxy failed; the failure is
            // only logged.
            return bIsAttached;
        }

        /// <summary>
        /// Puts back the system proxy settings found when attaching.
        /// </summary>
        public bool Detach()
        {
            try
            {
                WindowsProxyHelper.Instance.Reset();
                // Cleared only when Reset succeeds, so a failed reset leaves the proxy still
                // counted as attached.
                bIsAttached = false;
                return true;
            }
            catch (Exception eX)
            {
                FiddlerApplication.Log.LogFormat("! Unable to detach as the system proxy: {0}", eX.Message);
                return false;
            }
        }

        public void PurgeServerPipePool()
        {
            lock (dictServerPipes)
            {
                foreach (Stack<Pipe> stackPipes in dictServerPipes.Values)
                {
                    foreach (Pipe pipeServer in stackPipes)
                    {
                        pipeServer.Dispose();
                    }
                }
                // Every pooled connection is closed above before the table is emptied, so none is
                // left open outside the pool.
                dictServerPipes.Clear();
            }
        }

        public Session SendRequest(HTTPRequestHeaders oHeaders, byte[] arrRequestBodyBytes, StringDictionary oNewFlags)
        {
            return StartRequest(oHeaders, arrRequestBodyBytes, oNewFlags, null);
        }

        /// <summary>
        /// Sends the request (headers and body) as SendRequest does, reporting the new session's state changes
        /// to onStateChange; returns the new Session's id.
        /// </summary>
        public int SendRequest(HTTPRequestHeaders oHeaders, byte[] arrRequestBodyBytes, StringDictionary oNewFlags, EventHandler<StateChangeEventArgs> onStateChange)
        {
            return StartRequest(oHeaders, arrRequestBodyBytes, oNewFlags, onStateChange).id;
        }

        /// <summary>
        /// Records a request of our own and runs it like one from a client, on its own thread.
        /// </summary>
        private Session StartRequest(HTTPRequestHeaders oHeaders, byte[] arrBody, StringDictionary oNewFlags, EventHandler<StateChangeEventArgs> onStateChange)
        {
            // Working on a clone leaves the caller's headers untouched by the rules, by handlers
            // and by later redirect handling.
            HTTPRequestHeaders oCopy = (HTTPRequestHeaders)oHeaders.Clone();
            if (oCopy.RequestPath.Contains("://"))
            {
                oCopy.AssignRequestURI(oCopy.RequestPath);
            }
            Session oSession = new Session(oCopy, arrBody);
            oSession.SetBitFlag(SessionFlags.RequestGeneratedByFiddler, true);
            // Aborting closes the session's pipes, which makes a blocked read or write on its
            // thread throw and end the session.
            oSession.AbortHandler = () => CloseSessionPipes(oSession);
            if (oNewFlags != null)
            {
                foreach (DictionaryEntry oFlag in oNewFlags)
                {
                    // The flags are copied before the thread starts, so the request handlers and
                    // rules already see them.
                    oSession.oFlags[(string)oFlag.Key] = (string)oFlag.Value;
                }
            }
            if (onStateChange != null)
            {
                // The handler is added before the thread starts, so it receives the first state
                // change.
                oSession.OnStateChanged += onStateChange;
            }
            new Thread(() =>
            {
                oSession.state = SessionStates.ReadingRequest;
                FiddlerApplication.DoRequestHeadersAvailable(oSession);
                if (oSession.oRequest.headers.HTTPMethod == "CONNECT")
                {
                    // A CONNECT of our own only connects and closes again, because RunTunnel is
                    // given no client pipe.
                    RunTunnel(oSession, null);
                    return;
                }
                RunSession(oSession, null);
                // This acts only when the session ended Done and carries the redirect-count flag.
                FollowRedirect(oSession);
            }) { IsBackground = true, Name = "Proxy request" }.Start();
            return oSession;
        }

        /// <summary>
        /// x-Builder-MaxRedir: a redirected request of our own is sent again to the new target,
        /// as a new session, until the count runs out.
        /// </summary>
        private void FollowRedirect(Session oSession)
        {
            int iMaxRedir;
            string sTarget = oSession.GetRedirectTargetURL();
            // With x-Builder-MaxRedir "3", three follow-up sessions carry "2", "1" and "0"; the
            // one with "0" stops here, so at most three redirects are followed.
            if (oSession.state != SessionStates.Done || !int.TryParse(oSession["x-Builder-MaxRedir"], out iMaxRedir) || iMaxRedir < 1 || String.IsNullOrEmpty(sTarget))
            {
                return;
            }
            HTTPRequestHeaders oHeaders = (HTTPRequestHeaders)oSession.oRequest.headers.Clone();
            byte[] arrBody = oSession.requestBodyBytes;
            int iCode = oSession.responseCode;
            // 307 and 308 resend the same method and body; any other redirect becomes a GET (a
            // HEAD stays a HEAD) with no body and no headers describing one.
            if (iCode != 307 && iCode != 308)
            {
                oHeaders.HTTPMethod = (oHeaders.HTTPMethod == "HEAD") ? "HEAD" : "GET";
                oHeaders.RemoveRange("Content-Length", "Transfer-Encoding", "Content-Type");
                arrBody = new byte[0];
            }
            oHeaders.AssignRequestURI(sTarget);
            StringDictionary oFlags = new StringDictionary();
            foreach (DictionaryEntry oFlag in oSession.oFlags)
            {
                oFlags[(string)oFlag.Key] = (string)oFlag.Value;
            }
            oFlags["x-Builder-MaxRedir"] = (iMaxRedir - 1).ToString();
            // The follow-up is no longer forced to the request breakpoint by this flag, though the
            // automatic breakpoint prefs can still stop it.
            oFlags.Remove("x-breakrequest");
            // The three-argument SendRequest passes no state handler, so a caller's onStateChange
            // hears only about the first session.
            SendRequest(oHeaders, arrBody, oFlags);
        }

        private void HandleClient(Pipe pipeClient)
        {
            try
            {
                bool bKeepAlive = true;
                // One loop per request on the connection. It ends when the client closes, a head
                // can't be parsed, a body can't be read, either side doesn't keep the connection
                // alive, or the proxy is disposed.
                while (bKeepAlive && !bDisposed)
                {
                    byte[] arrHead = pipeClient.ReadHead();
                    // A null head means the client closed cleanly between requests.
                    if (arrHead == null)
                    {
                        break;
                    }
                    HTTPRequestHeaders oHeaders;
                    try
                    {
                        oHeaders = HTTPRequestHeaders.Parse(Encoding.UTF8.GetString(arrHead));
                    }
                    catch (InvalidDataException)
                    {
                        // A head that can't be parsed gets a 400 and the connection closes, with
                        // no session recorded.
                        pipeClient.Send(Encoding.ASCII.GetBytes("HTTP/1.1 400 Bad Request\r\nConnection: close\r\nContent-Length: 0\r\n\r\n"));
                        break;
                    }
                    // oStream is set only by RunDecryptingTunnel, so requests read from inside a
                    // decrypted tunnel become https sessions, and Exchange then uses TLS and a
                    // default port of 443.
                    if (pipeClient.oStream != null)
                    {
                        oHeaders.UriScheme = "https";
                    }
                    Session oSession = new Session(oHeaders, null);
                    oSession.pipeClient = pipeClient;
                    oSession.AbortHandler = () => CloseSessionPipes(oSession);
                    oSession.state = SessionStates.ReadingRequest;
                    SetClientProcess(oSession, pipeClient);
                    FiddlerApplication.DoRequestHeadersAvailable(oSession);
                    if (oHeaders.HTTPMethod == "CONNECT")
                    {
                        // A CONNECT answered locally (for example a 407) may keep the connection
                        // open, so the client can retry on it. A blind or decrypting tunnel
                        // returns false, because it has used up the connection; a decrypting
                        // tunnel has already served the rest of it through a nested HandleClient
                        // call.
                        bKeepAlive = RunTunnel(oSession, pipeClient);
                        continue;
                    }
                    if (oHeaders.ExistsAndContains("Expect", "100-continue"))
                    {
                        // Sent before the body is read, because a client that expects it may hold
                        // the body back until it arrives.
                        pipeClient.Send(Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n"));
                    }
                    try
                    {
                        oSession.requestBodyBytes = ReadBody(pipeClient, oHeaders, true, new MemoryStream());
                    }
                    catch (Exception eX)
                    {
                        // FailSession is given no client pipe here, so no 502 is sent, and the
                        // break below closes the connection.
                        FailSession(oSession, null, eX.Message);
                        break;
                    }
                    bKeepAlive = RunSession(oSession, pipeClient);
                }
            }
            catch (Exception eX)
            {
                // Errors caused by Dispose closing the socket are expected and not logged.
                if (!bDisposed)
                {
                    FiddlerApplication.Log.LogFormat("Client connection ended: {0}", eX.Message);
                }
            }
            finally
            {
                // Runs however the loop ends, so the connection always leaves the list and is
                // closed.
                lock (listClientPipes)
                {
                    listClientPipes.Remove(pipeClient);
                }
                pipeClient.Dispose();
            }
        }

        /// <summary>
        /// The client's process: its port gives the pid (WindowsPlatform.TcpPortOwnerLookup), the pid
        /// the name; shown as "name:pid". Looked up once for each client connection.
        /// </summary>
        private static void SetClientProcess(Session oSession, Pipe pipeClient)
        {
            // Only the first session on a connection looks up the process; later sessions copy the
            // cached values.
            if (pipeClient.sProcess == null)
            {
                // Set to empty before the lookup, so a failed lookup isn't repeated for later
                // requests on the same connection.
                pipeClient.sProcess = String.Empty;
                int iPid;
                string sError;
                // The remote port of a loopback client connection is the client's own local port,
                // which the lookup maps to the process that owns it.
                int iPort = ((IPEndPoint)pipeClient.GetRawSocket().RemoteEndPoint).Port;
                if (TcpPortOwnerLookup.LookupPortOwner(iPort, true, out iPid, out sError) && iPid > 0)
                {
                    string sName;
                    try
                    {
                        // The process may have exited since it connected, in which case its name
                        // becomes "unknown".
                        sName = Process.GetProcessById(iPid).ProcessName.ToLower();
                    }
                    catch (Exception)
                    {
                        sName = "unknown";
                    }
                    pipeClient.iProcessID = iPid;
                    pipeClient.sProcess = sName + ":" + iPid;
                }
                else if (!String.IsNullOrEmpty(sError))
                {
                    FiddlerApplication.Log.LogFormat("{0}", sError);
                }
            }
            oSession.LocalProcessID = pipeClient.iProcessID;
            oSession.LocalProcess = pipeClient.sProcess;
        }

        /// <summary>
        /// Reads a message body as framed by its headers (chunked, Content-Length, or for a response
        /// up to the close), raw as it came.
        /// </summary>
        private static byte[] ReadBody(Pipe oPipe, HTTPHeaders oHeaders, bool bIsRequest, MemoryStream oBody)
        {
            // Chunked framing is checked first and wins over any Content-Length.
            if (oHeaders.ExistsAndContains("Transfer-Encoding", "chunked"))
            {
                return oPipe.ReadChunkedBody(oBody);
            }
            long lLength;
            // A missing or non-numeric Content-Length falls through to the cases below.
            if (long.TryParse(oHeaders["Content-Length"], out lLength))
            {
                return oPipe.ReadBody(oBody, lLength);
            }
            // A request with neither header has no body; such a response is read until the server
            // closes, which leaves that connection unusable afterwards.
            return bIsRequest ? Utilities.emptyByteArray : oPipe.ReadToEnd(oBody);
        }

        /// <summary>
        /// Runs one request through the rules, the breakpoints and the server, and answers the
        /// client (pipeClient null: a request of our own). True when the client connection may
        /// carry another request.
        /// </summary>
        private bool RunSession(Session oSession, Pipe pipeClient)
        {
            Pipe pipeServer = null;
            // Stays true when no server response is read, for example when a rule or handler
            // answered the request locally.
            bool bResponseFramed = true;
            try
            {
                oSession.state = SessionStates.AutoTamperRequestBefore;
                // Only client requests are checked for proxy credentials; requests of our own skip
                // the check.
                if (pipeClient != null && RequireProxyAuth(oSession))
                {
                    SetResponse(oSession, BuildProxyAuthResponse(), true);
                }
                else
                {
                    FiddlerApplication.DoBeforeRequest(oSession);
                    // The request breakpoint applies only when no handler has already supplied a
                    // response: either the session's x-breakrequest flag forces it, or the pref
                    // turns it on.
                    if (!oSession.bHasResponse && (oSession.oFlags.ContainsKey("x-breakrequest") || ShouldBreak(oSession, "fiddler.ui.ephemeral.rules.breakonrequest", IsImageRequest(oSession))))
                    {
                        Pause(oSession, SessionStates.HandTamperRequest);
                    }
                }
                // Checked after resuming from the breakpoint, because the user may have aborted
                // the session while it was paused.
                if (oSession.state == SessionStates.Aborted)
                {
                    FailSession(oSession, null, "Aborted.");
                    return false;
                }
                // A response set by a handler, by the 407 path or at the breakpoint means the
                // server is never contacted.
                bool bFromServer = !oSession.bHasResponse;
                if (bFromServer)
                {
                    if (FiddlerApplication.Prefs.GetBoolPref("fiddler.ui.rules.removeencoding", false))
                    {
                        oSession.utilDecodeRequest();
                    }
                    oSession.state = SessionStates.SendingRequest;
                    pipeServer = Exchange(oSession, out bResponseFramed);
                    oSession.state = SessionStates.AutoTamperResponseBefore;
                }
                // The response rules apply to every response, including ones made here, before any
                // response breakpoint.
                ApplyResponseRules(oSession);
                // Only responses that came from a server can stop at the response breakpoint, and
                // x-RunToCompletion skips it.
                if (bFromServer && !oSession.oFlags.ContainsKey("x-RunToCompletion") && (oSession.oFlags.ContainsKey("x-breakresponse") || ShouldBreak(oSession, "fiddler.ui.ephemeral.rules.breakonresponse", oSession.oResponse.MIMEType.OICStartsWith("image/"))))
                {
                    Pause(oSession, SessionStates.HandTamperResponse);
                    if (oSession.state == SessionStates.Aborted)
                    {
                        FailSession(oSession, null, "Aborted.");
                        return false;
                    }
                }
                oSession.state = SessionStates.SendingResponse;
                if (pipeClient != null)
                {
                    pipeClient.Send(Concat(oSession.oResponse.headers.ToByteArray(true, true), oSession.responseBodyBytes));
                }
                // The client connection stays open only when the response length was known and
                // both the request and the response allow keep-alive; a body read up to the close
                // leaves nothing to reuse.
                bool bKeepAlive = bResponseFramed && IsKeepAlive(oSession.oRequest.headers) && IsKeepAlive(oSession.oResponse.headers);
                if (pipeServer != null)
                {
                    if (bResponseFramed && IsKeepAlive(oSession.oResponse.headers) && !bDisposed)
                    {
                        // A connection goes back to the pool only when its response had a known
                        // length, the server allows keep-alive and the proxy is still running;
                        // otherwise it is closed.
                        ReturnServerPipe(pipeServer);
                    }
                    else
                    {
                        pipeServer.Dispose();
                    }
                    // Clearing the session's pipeServer stops a later abort of this session from
                    // closing a pooled connection that another session may already be using.
                    pipeServer = oSession.pipeServer = null;
                }
                oSession.state = SessionStates.Done;
                return bKeepAlive;
            }
            catch (Exception eX)
            {
                if (pipeServer != null)
                {
                    pipeServer.Dispose();
                }
                // If the client hasn't been answered yet, FailSession sends it a 502 that gives
                // the reason.
                FailSession(oSession, pipeClient, eX.Message);
                return false;
            }
        }

        /// <summary>
        /// Sends the session's request to its server and reads the response into the session. A
        /// pooled connection that the server has dropped meanwhile is replaced once.
        /// </summary>
        private Pipe Exchange(Session oSession, out bool bResponseFramed)
        {
            HTTPRequestHeaders oHeaders = oSession.oRequest.headers;
            string sHost;
            int iPort;
            // The server comes from the Host header, defaulting to port 443 for https and 80
            // otherwise.
            SplitHostPort(oHeaders["Host"], oHeaders.UriScheme == "https" ? 443 : 80, out sHost, out iPort);
            if (String.IsNullOrEmpty(sHost))
            {
                throw new InvalidDataException("The request names no host.");
            }
            // "https:example.com:443" and "example.com:443" are different keys, so TLS and plain
            // connections to the same address never share a pool.
            string sPoolKey = (oHeaders.UriScheme == "https" ? "https:" : "") + sHost + ":" + iPort;
            // The loop runs at most twice; see the catch below.
            for (int iTry = 0; ; iTry++)
            {
                bool bReused;
                // Stored on the session before use, so an abort can close it while this thread is
                // blocked on it.
                Pipe pipeServer = oSession.pipeServer = GetServerPipe(sPoolKey, sHost, iPort, out bReused);
                try
                {
                    pipeServer.Send(Concat(oHeaders.ToByteArray(true, true, false), oSession.requestBodyBytes));
                    oSession.state = SessionStates.ReadingResponse;
                    HTTPResponseHeaders oResponseHeaders;
                    byte[] arrHead;
                    do
                    {
                        arrHead = pipeServer.ReadHead();
                        if (arrHead == null)
                        {
                            throw new IOException("The server closed the connection without a response.");
                        }
                        oResponseHeaders = HTTPResponseHeaders.Parse(Encoding.UTF8.GetString(arrHead));
                    }
                    while (oResponseHeaders.HTTPResponseCode >= 100 && oResponseHeaders.HTTPResponseCode < 200 && oResponseHeaders.HTTPResponseCode != 101);
                    int iCode = oResponseHeaders.HTTPResponseCode;
                    // These responses never have a body, whatever their headers say.
                    bool bNoBody = oHeaders.HTTPMethod == "HEAD" || iCode == 204 || iCode == 304 || iCode == 101;
                    bResponseFramed = bNoBody || oResponseHeaders.ExistsAndContains("Transfer-Encoding", "chunked") || oResponseHeaders.Exists("Content-Length");
                    SetResponse(oSession, oResponseHeaders);
                    // The body stream is attached to the response while it arrives, so it can be
                    // read before the body is complete; Pipe writes into it under a lock on the
                    // stream.
                    oSession.oResponse.m_responseData = new MemoryStream();
                    oSession.responseBodyBytes = bNoBody ? Utilities.emptyByteArray : ReadBody(pipeServer, oResponseHeaders, false, oSession.oResponse.m_responseData);
                    oSession.oResponse.m_responseData = null;
                    return pipeServer;
                }
                catch (Exception)
                {
                    pipeServer.Dispose();
                    // A retry happens only for a reused pooled connection, on the first try,
                    // before any response was set, and when the session hasn't been aborted. This
                    // covers a server that dropped an idle connection; once a response has
                    // started, the request may already have been processed.
                    if (!bReused || oSession.bHasResponse || iTry > 0 || oSession.state == SessionStates.Aborted)
                    {
                        throw;
                    }
                }
            }
        }

        private Pipe GetServerPipe(string sPoolKey, string sHost, int iPort, out bool bReused)
        {
            lock (dictServerPipes)
            {
                Stack<Pipe> stackPipes;
                // Pooled connections are taken newest first; any the server has closed, or that
                // hold unread bytes, are closed and skipped.
                while (dictServerPipes.TryGetValue(sPoolKey, out stackPipes) && stackPipes.Count > 0)
                {
                    Pipe pipeServer = stackPipes.Pop();
                    if (pipeServer.IsAlive())
                    {
                        bReused = true;
                        return pipeServer;
                    }
                    pipeServer.Dispose();
                }
            }
            // The new connection is made outside the lock, so a slow connect doesn't hold up other
            // sessions that use the pool.
            bReused = false;
            Socket oSocket = new Socket(SocketType.Stream, ProtocolType.Tcp);
            try
            {
                oSocket.Connect(sHost, iPort);
            }
            catch (SocketException eX)
            {
                oSocket.Close();
                throw new IOException(string.Format("The connection to '{0}' failed: {1}", sPoolKey, eX.Message), eX);
            }
            // The "https:" prefix of the key chooses a TLS connection.
            return sPoolKey.StartsWith("https:") ? SecureServerPipe(oSocket, sPoolKey, sHost) : new Pipe(oSocket, sPoolKey);
        }

        private void ReturnServerPipe(Pipe pipeServer)
        {
            lock (dictServerPipes)
            {
                Stack<Pipe> stackPipes;
                if (!dictServerPipes.TryGetValue(pipeServer.sPoolKey, out stackPipes))
                {
                    // A stack is created the first time a key is returned; no limit is put on how
                    // many idle connections it holds.
                    dictServerPipes[pipeServer.sPoolKey] = stackPipes = new Stack<Pipe>();
                }
                stackPipes.Push(pipeServer);
            }
        }

        /// <summary>
        /// CONNECT: a blind tunnel between the client and host:port, recorded as one session that
        /// ends when either side closes. While HTTPS decryption is on, RunDecryptingTunnel takes over.
        /// </summary>
        private bool RunTunnel(Session oSession, Pipe pipeClient)
        {
            // ShouldDecrypt is false without a client pipe, so a CONNECT of our own is always
            // marked as a blind tunnel.
            oSession.SetBitFlag(ShouldDecrypt(pipeClient) ? SessionFlags.IsDecryptingTunnel : SessionFlags.IsBlindTunnel, true);
            if (FiddlerApplication.Prefs.GetBoolPref("fiddler.ui.rules.hideconnects", false))
            {
                oSession["ui-hide"] = "Rules.HideConnects";
            }
            oSession.state = SessionStates.AutoTamperRequestBefore;
            if (pipeClient != null && RequireProxyAuth(oSession))
            {
                SetResponse(oSession, BuildProxyAuthResponse(), true);
                // The 407 is answered here, and its keep-alive result lets the client retry the
                // CONNECT with credentials on the same connection.
                return FinishLocalResponse(oSession, pipeClient);
            }
            FiddlerApplication.DoBeforeRequest(oSession);
            if (oSession.bHasResponse)
            {
                return FinishLocalResponse(oSession, pipeClient);
            }
            if (oSession.isFlagSet(SessionFlags.IsDecryptingTunnel))
            {
                return RunDecryptingTunnel(oSession, pipeClient);
            }
            Socket oServer = null;
            try
            {
                string sHost;
                int iPort;
                // A CONNECT's path is "host:port"; when it has no port, 443 is used.
                SplitHostPort(oSession.oRequest.headers.RequestPath, 443, out sHost, out iPort);
                oSession.state = SessionStates.SendingRequest;
                oServer = new Socket(SocketType.Stream, ProtocolType.Tcp);
                oServer.Connect(sHost, iPort);
                // Stored on the session so that an abort can close the server side of the tunnel.
                oSession.pipeServer = new Pipe(oServer, null);
                oSession.state = SessionStates.ReadingResponse;
                SetResponse(oSession, HTTPResponseHeaders.Parse("HTTP/1.1 200 Connection Established\r\n"), true);
                oSession.responseBodyBytes = Utilities.emptyByteArray;
                if (pipeClient == null)
                {
                    // a tunnel of our own carries nothing
                    oSession.pipeServer.Dispose();
                    oSession.state = SessionStates.Done;
                    return false;
                }
                pipeClient.Send(oSession.oResponse.headers.ToByteArray(true, true));
                oSession.state = SessionStates.SendingResponse;
                Socket oClient = pipeClient.GetRawSocket();
                // The client-to-server direction starts with any bytes the client sent right after
                // the CONNECT head, which ReadHead has already buffered and which must not be
                // lost.
                Thread oUp = new Thread(() => Relay(pipeClient.TakeBuffered(), oClient, oServer)) { IsBackground = true, Name = "Tunnel" };
                oUp.Start();
                // This thread copies server to client while the other thread copies client to
                // server; the Join waits until both directions have ended.
                Relay(new byte[0], oServer, oClient);
                oUp.Join();
                oSession.pipeServer.Dispose();
                oSession.state = SessionStates.Done;
            }
            catch (Exception eX)
            {
                if (oServer != null)
                {
                    oServer.Close();
                }
                FailSession(oSession, pipeClient, eX.Message);
            }
            // False on every path here, because a tunnel uses up the client connection.
            return false;
        }

        private static void CloseSessionPipes(Session oSession)
        {
            foreach (Pipe oPipe in new Pipe[] { oSession.pipeClient, oSession.pipeServer })
            {
                if (oPipe != null)
                {
                    oPipe.Dispose();
                }
            }
        }

        /// <summary>
        /// Copies bytes from one socket to the other until the sender closes, then passes the close on.
        /// </summary>
        private static void Relay(byte[] arrFirst, Socket oFrom, Socket oTo)
        {
            byte[] arrBuffer = new byte[16384];
            try
            {
                if (arrFirst.Length > 0)
                {
                    // Bytes read ahead of the tunnel's start go out before anything received from
                    // the socket.
                    oTo.Send(arrFirst);
                }
                int iRead;
                while ((iRead = oFrom.Receive(arrBuffer)) > 0)
                {
                    oTo.Send(arrBuffer, 0, iRead, SocketFlags.None);
                }
                // A half-close passes the end of the stream on, while the other direction keeps
                // running until its own sender closes.
                oTo.Shutdown(SocketShutdown.Send);
            }
            catch (Exception)
            {
                // one side vanished: close both so the other direction ends too
                oFrom.Close();
                oTo.Close();
            }
        }

        /// <summary>
        /// Answers the client with the response the session already holds (a rule or a handler
        /// gave it), without a server.
        /// </summary>
        private bool FinishLocalResponse(Session oSession, Pipe pipeClient)
        {
            oSession.state = SessionStates.SendingResponse;
            if (pipeClient != null)
            {
                pipeClient.Send(Concat(oSession.oResponse.headers.ToByteArray(true, true), oSession.responseBodyBytes));
            }
            oSession.state = SessionStates.Done;
            // The connection may carry another request only if both the request and the local
            // response allow keep-alive.
            return IsKeepAlive(oSession.oRequest.headers) && IsKeepAlive(oSession.oResponse.headers);
        }

        /// <summary>
        /// A failed session keeps a 502 response that says why (also sent to a waiting client) and
        /// ends Aborted; one aborted by the user keeps what it has.
        /// </summary>
        private static void FailSession(Session oSession, Pipe pipeClient, string sReason)
        {
            // A session that already finished is left as it is.
            if (oSession.state == SessionStates.Done)
            {
                return;
            }
            FiddlerApplication.Log.LogFormat("! Session #{0} failed: {1}", oSession.id, sReason);
            // This relies on the order of SessionStates: before SendingResponse nothing has
            // reached the client, so the response can still be replaced with a 502; later, the
            // partial response is kept.
            if (oSession.state < SessionStates.SendingResponse)
            {
                byte[] arrBody = Encoding.UTF8.GetBytes("[Fiddler] " + sReason);
                SetResponse(oSession, HTTPResponseHeaders.Parse("HTTP/1.1 502 Fiddler - Connection Failed\r\nContent-Type: text/plain; charset=UTF-8\r\nConnection: close\r\nContent-Length: " + arrBody.Length + "\r\n"), true);
                oSession.responseBodyBytes = arrBody;
                if (pipeClient != null)
                {
                    // A failed send is ignored, because the client may already be gone.
                    try
                    {
                        pipeClient.Send(Concat(oSession.oResponse.headers.ToByteArray(true, true), arrBody));
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            oSession.state = SessionStates.Aborted;
        }

        private static bool RequireProxyAuth(Session oSession)
        {
            // The presence of a Proxy-Authorization header is enough here; its value isn't read.
            return FiddlerApplication.Prefs.GetBoolPref("fiddler.ui.ephemeral.rules.requireproxyauth", false) && !oSession.oRequest.headers.Exists("Proxy-Authorization");
        }

        private static HTTPResponseHeaders BuildProxyAuthResponse()
        {
            return HTTPResponseHeaders.Parse("HTTP/1.1 407 Proxy Authentication Required\r\nProxy-Authenticate: Basic realm=\"FiddlerProxy\"\r\nContent-Length: 0\r\n");
        }

        private static void SetResponse(Session oSession, HTTPResponseHeaders oHeaders, bool bGenerated = false)
        {
            // The flag is set to bGenerated on every call, so a server response clears a flag that
            // an earlier generated response had set.
            oSession.SetBitFlag(SessionFlags.ResponseGeneratedByFiddler, bGenerated);
            oSession.oResponse.headers = oHeaders;
            // A body that is already set is kept; only a null body becomes empty.
            if (oSession.responseBodyBytes == null)
            {
                oSession.responseBodyBytes = Utilities.emptyByteArray;
            }
        }

        /// <summary>
        /// The automatic breakpoint named by the pref, which skips images unless CONFIG.bBreakOnImages
        /// and sessions hidden from the list.
        /// </summary>
        private static bool ShouldBreak(Session oSession, string sPref, bool bIsImage)
        {
            return FiddlerApplication.Prefs.GetBoolPref(sPref, false) && (CONFIG.bBreakOnImages || !bIsImage) && !oSession.oFlags.ContainsKey("ui-hide");
        }

        private static bool IsImageRequest(Session oSession)
        {
            // The query is cut off before the extension test, so "/a.png?x=1" is checked as
            // "/a.png"; an Accept header starting with image/ also counts as an image request.
            string sPath = Utilities.TrimAfter(oSession.oRequest.headers.RequestPath, '?');
            return sPath.OICEndsWithAny(".gif", ".jpg", ".jpeg", ".png", ".bmp", ".ico", ".webp", ".svg") || oSession.oRequest.headers["Accept"].OICStartsWith("image/");
        }

        /// <summary>
        /// Stops the session at a breakpoint until it is resumed; what it then holds is sent on.
        /// </summary>
        private static void Pause(Session oSession, SessionStates oState)
        {
            oSession.state = oState;
            // The session's thread blocks here until the session is resumed; the caller then
            // checks whether it was aborted.
            oSession.ThreadPause();
        }

        /// <summary>
        /// The Rules menu's response rules: remove encodings, force gzip, hide images.
        /// </summary>
        private static void ApplyResponseRules(Session oSession)
        {
            if (FiddlerApplication.Prefs.GetBoolPref("fiddler.ui.rules.removeencoding", false))
            {
                oSession.utilDecodeResponse();
            }
            if (FiddlerApplication.Prefs.GetBoolPref("fiddler.ui.ephemeral.rules.forcegzip", false))
            {
                GZipResponse(oSession);
            }
            if (FiddlerApplication.Prefs.GetBoolPref("fiddler.ui.rules.hideimages", false) && oSession.oResponse.MIMEType.OICStartsWith("image/"))
            {
                oSession["ui-hide"] = "Rules.HideImages";
            }
        }

        private static void GZipResponse(Session oSession)
        {
            HTTPResponseHeaders oHeaders = oSession.oResponse.headers;
            if (oHeaders.ExistsAndContains("Transfer-Encoding", "chunked"))
            {
                oSession.utilDecodeResponse();
            }
            // A body that already has a Content-Encoding, or that is empty, is left as it is.
            if (oHeaders.Exists("Content-Encoding") || Utilities.IsNullOrEmpty(oSession.responseBodyBytes))
            {
                return;
            }
            oSession.responseBodyBytes = Utilities.GzipCompress(oSession.responseBodyBytes);
            oHeaders["Content-Encoding"] = "gzip";
            // Content-Length is reset to the compressed size so the client reads exactly the gzip
            // bytes.
            oHeaders["Content-Length"] = oSession.responseBodyBytes.Length.ToString();
        }

        private static bool IsKeepAlive(HTTPHeaders oHeaders)
        {
            // An explicit close in either header wins over everything else.
            if (oHeaders.ExistsAndContains("Connection", "close") || oHeaders.ExistsAndContains("Proxy-Connection", "close"))
            {
                return false;
            }
            // HTTP/1.1 and later keep the connection by default, while HTTP/1.0 keeps it only with
            // an explicit keep-alive; for example, "HTTP/1.0" with no Connection header gives
            // false.
            return oHeaders.HTTPVersion != "HTTP/1.0" || oHeaders.ExistsAndContains("Connection", "keep-alive") || oHeaders.ExistsAndContains("Proxy-Connection", "keep-alive");
        }

        private static void SplitHostPort(string sHostPort, int iDefaultPort, out string sHost, out int iPort)
        {
            sHost = sHostPort;
            iPort = iDefaultPort;
            // "example.com:8080" gives example.com and 8080. "[::1]:443" gives ::1 and 443.
            // "[::1]" has no colon after ']', so it gives ::1 and the default port. A colon at
            // index 0 is never taken as a port separator.
            int ixColon = sHostPort.LastIndexOf(':');
            if (ixColon > 0 && ixColon > sHostPort.LastIndexOf(']') && int.TryParse(sHostPort.Substring(ixColon + 1), out iPort))
            {
                sHost = sHostPort.Substring(0, ixColon);
            }
            else
            {
                // A failed TryParse leaves iPort at 0, so the default is put back.
                iPort = iDefaultPort;
            }
            sHost = sHost.Trim('[', ']');
        }

        private static byte[] Concat(byte[] arrFirst, byte[] arrSecond)
        {
            if (arrSecond == null || arrSecond.Length == 0)
            {
                // When there is no body, the header array itself is returned rather than a copy.
                return arrFirst;
            }
            byte[] arrResult = new byte[arrFirst.Length + arrSecond.Length];
            Buffer.BlockCopy(arrFirst, 0, arrResult, 0, arrFirst.Length);
            Buffer.BlockCopy(arrSecond, 0, arrResult, arrFirst.Length, arrSecond.Length);
            return arrResult;
        }
    }
}
