using System;
using System.Collections.Specialized;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace Fiddler
{
    /// <summary>
    /// Distinct bits, so flags combine; SetBitFlag and ResetBitFlag change them.
    /// </summary>
    [Flags]
    public enum SessionFlags
    {
        None = 0,
        IsHTTPS = 0x1,
        Ignored = 0x2,
        RequestGeneratedByFiddler = 0x4,
        ResponseGeneratedByFiddler = 0x8,
        LoadedFromSAZ = 0x10,
        IsBlindTunnel = 0x20,
        IsDecryptingTunnel = 0x40,
        IsWebSocketTunnel = 0x80,
        CompareCompleted = 0x100,
        CompareAborted = 0x200
    }

    public class StateChangeEventArgs : EventArgs
    {
        public readonly SessionStates oldState;

        public readonly SessionStates newState;

        internal StateChangeEventArgs(SessionStates ssOld, SessionStates ssNew)
        {
            oldState = ssOld;
            newState = ssNew;
        }
    }

    public class ProgressCallbackEventArgs : EventArgs
    {
        public ProgressCallbackEventArgs(float flCompletionRatio, string sProgressText)
        {
            PercentComplete = (int)Math.Round(Math.Max(0f, Math.Min(1f, flCompletionRatio)) * 100);
            ProgressText = sProgressText ?? String.Empty;
        }

        public int PercentComplete { get; private set; }

        public string ProgressText { get; private set; }

        /// <summary>
        /// A handler sets this to ask the operation to stop.
        /// </summary>
        public bool Cancel { get; set; }
    }

    /// <summary>
    /// The request side of a Session.
    /// </summary>
    public class ClientChatter
    {
        public HTTPRequestHeaders headers;

        internal ClientChatter(HTTPRequestHeaders oHeaders)
        {
            headers = oHeaders;
        }

        public string this[string sHeader]
        {
            get
            {
                return (headers == null) ? String.Empty : headers[sHeader];
            }
            set
            {
                headers[sHeader] = value;
            }
        }

        /// <summary>
        /// The Host header (host and optional port).
        /// </summary>
        public string host
        {
            get
            {
                return this["Host"];
            }
            set
            {
                this["Host"] = value;
            }
        }
    }

    /// <summary>
    /// The response side of a Session; headers stay null until a response exists.
    /// </summary>
    public class ServerChatter
    {
        public HTTPResponseHeaders headers;

        /// <summary>
        /// The body bytes read so far while the response streams in (COMETPeek reads them).
        /// </summary>
        internal MemoryStream m_responseData;

        internal ServerChatter()
        {
        }

        public string this[string sHeader]
        {
            get
            {
                return (headers == null) ? String.Empty : headers[sHeader];
            }
            set
            {
                headers[sHeader] = value;
            }
        }

        /// <summary>
        /// The Content-Type without its parameters, e.g. "text/html".
        /// </summary>
        public string MIMEType
        {
            get
            {
                return Utilities.TrimAfter(this["Content-Type"], ';').Trim();
            }
        }
    }

    /// <summary>
    /// One recorded request and its response.
    /// </summary>
    public class Session
    {
        private static int cSessions;

        private readonly int m_id;

        private SessionStates m_state = SessionStates.Created;

        private readonly AutoResetEvent oSyncEvent = new AutoResetEvent(false);

        public ClientChatter oRequest;

        public ServerChatter oResponse = new ServerChatter();

        public byte[] requestBodyBytes;

        public byte[] responseBodyBytes;

        /// <summary>
        /// Case-insensitive flag store; the Session indexer reads and writes the same store.
        /// </summary>
        public StringDictionary oFlags = new StringDictionary();

        public SessionFlags BitFlags;

        public ListViewItem ViewItem;

        public object Tag;

        /// <summary>
        /// Run by Abort so that the proxy can close the connections of a live session.
        /// </summary>
        internal Action AbortHandler;

        /// <summary>
        /// The proxy's connections to the client and to the server of a live session.
        /// </summary>
        internal Pipe pipeClient;

        internal Pipe pipeServer;

        private int m_iLocalProcessID;

        public event EventHandler<StateChangeEventArgs> OnStateChanged;

        /// <summary>
        /// Makes a session for a request and records it with FiddlerApplication.
        /// </summary>
        public Session(HTTPRequestHeaders oRequestHeaders, byte[] arrRequestBody) : this(oRequestHeaders, arrRequestBody, true)
        {
        }

        /// <summary>
        /// Makes a session from a raw request and an optional raw response (headers and body each),
        /// e.g. from an archive or the clipboard; it is not recorded until FiddlerApplication.AddSessions.
        /// </summary>
        public Session(byte[] arrRequest, byte[] arrResponse) : this(null, null, false)
        {
            byte[] arrBody;
            oRequest.headers = HTTPRequestHeaders.Parse(SplitMessage(arrRequest, out arrBody));
            requestBodyBytes = arrBody;
            if (!Utilities.IsNullOrEmpty(arrResponse))
            {
                oResponse.headers = HTTPResponseHeaders.Parse(SplitMessage(arrResponse, out arrBody));
                responseBodyBytes = arrBody;
            }
            m_state = (oResponse.headers != null) ? SessionStates.Done : SessionStates.Aborted;
        }

        private Session(HTTPRequestHeaders oRequestHeaders, byte[] arrRequestBody, bool bRecord)
        {
            m_id = Interlocked.Increment(ref cSessions);
            oRequest = new ClientChatter(oRequestHeaders);
            requestBodyBytes = arrRequestBody ?? Utilities.emptyByteArray;
            if (bRecord)
            {
                FiddlerApplication.AddSessions(new Session[] { this });
            }
        }

        private static string SplitMessage(byte[] arrMessage, out byte[] arrBody)
        {
            int ixEnd = Utilities.IndexOfSequence(new byte[] { 13, 10, 13, 10 }, arrMessage, 0);
            int iSkip = 4;
            if (ixEnd < 0)
            {
                ixEnd = Utilities.IndexOfSequence(new byte[] { 10, 10 }, arrMessage, 0);
                iSkip = 2;
            }
            if (ixEnd < 0)
            {
                ixEnd = arrMessage.Length;
                iSkip = 0;
            }
            arrBody = new byte[arrMessage.Length - ixEnd - iSkip];
            Buffer.BlockCopy(arrMessage, ixEnd + iSkip, arrBody, 0, arrBody.Length);
            return Encoding.UTF8.GetString(arrMessage, 0, ixEnd);
        }

        public int id
        {
            get
            {
                return m_id;
            }
        }

        public string this[string sFlag]
        {
            get
            {
                return oFlags[sFlag];
            }
            set
            {
                if (value == null)
                {
                    oFlags.Remove(sFlag);
                }
                else
                {
                    oFlags[sFlag] = value;
                }
            }
        }

        /// <summary>
        /// Setting the state raises OnStateChanged with the old and the new state.
        /// </summary>
        public SessionStates state
        {
            get
            {
                return m_state;
            }
            set
            {
                SessionStates ssOld = m_state;
                m_state = value;
                EventHandler<StateChangeEventArgs> oHandler = OnStateChanged;
                if (oHandler != null && ssOld != value)
                {
                    oHandler(this, new StateChangeEventArgs(ssOld, value));
                }
            }
        }

        public bool isFlagSet(SessionFlags flagsToTest)
        {
            return (BitFlags & flagsToTest) == flagsToTest;
        }

        public bool isAnyFlagSet(SessionFlags flagsToTest)
        {
            return (BitFlags & flagsToTest) != SessionFlags.None;
        }

        public void SetBitFlag(SessionFlags flagsToSet, bool b)
        {
            if (b)
            {
                BitFlags |= flagsToSet;
            }
            else
            {
                BitFlags &= ~flagsToSet;
            }
        }

        public void ResetBitFlag(SessionFlags flagsToClear)
        {
            BitFlags &= ~flagsToClear;
        }

        public string RequestMethod
        {
            get
            {
                return (oRequest.headers == null) ? String.Empty : oRequest.headers.HTTPMethod;
            }
        }

        public bool isHTTPS
        {
            get
            {
                return oRequest.headers != null && oRequest.headers.UriScheme.OICEquals("https");
            }
        }

        public bool isTunnel
        {
            get
            {
                return RequestMethod.OICEquals("CONNECT");
            }
        }

        /// <summary>
        /// The host and port the request is for: the Host header, or a CONNECT's target.
        /// </summary>
        public string host
        {
            get
            {
                if (oRequest.headers == null)
                {
                    return String.Empty;
                }
                return isTunnel ? oRequest.headers.RequestPath : oRequest.host;
            }
        }

        public string hostname
        {
            get
            {
                string sHost = host;
                int ixPort = sHost.LastIndexOf(':');
                return (ixPort > 0 && ixPort > sHost.LastIndexOf(']')) ? sHost.Substring(0, ixPort) : sHost;
            }
        }

        public int port
        {
            get
            {
                string sHost = host;
                int ixPort = sHost.LastIndexOf(':');
                int iPort;
                if (ixPort > sHost.LastIndexOf(']') && int.TryParse(sHost.Substring(ixPort + 1), out iPort))
                {
                    return iPort;
                }
                return isHTTPS || isTunnel ? 443 : 80;
            }
        }

        public string PathAndQuery
        {
            get
            {
                return (oRequest.headers == null || isTunnel) ? String.Empty : oRequest.headers.RequestPath;
            }
        }

        public string fullUrl
        {
            get
            {
                if (oRequest.headers == null)
                {
                    return String.Empty;
                }
                if (isTunnel)
                {
                    return host;
                }
                return oRequest.headers.UriScheme + "://" + host + PathAndQuery;
            }
        }

        public int responseCode
        {
            get
            {
                return (oResponse == null || oResponse.headers == null) ? 0 : oResponse.headers.HTTPResponseCode;
            }
        }

        public bool bHasResponse
        {
            get
            {
                return oResponse != null && oResponse.headers != null && oResponse.headers.HTTPResponseCode > 0;
            }
        }

        /// <summary>
        /// The client process as "name:pid" (flag x-ProcessInfo, set by the proxy), or "".
        /// </summary>
        public string LocalProcess
        {
            get
            {
                return this["x-ProcessInfo"] ?? String.Empty;
            }
            internal set
            {
                this["x-ProcessInfo"] = value;
            }
        }

        public int LocalProcessID
        {
            get
            {
                string sProcess = LocalProcess;
                int iPID;
                if (m_iLocalProcessID == 0 && int.TryParse(sProcess.Substring(sProcess.LastIndexOf(':') + 1), out iPID))
                {
                    return iPID;
                }
                return m_iLocalProcessID;
            }
            internal set
            {
                m_iLocalProcessID = value;
            }
        }

        /// <summary>
        /// Hides the session and drops it from the record; its traffic still flows.
        /// </summary>
        public void Ignore()
        {
            SetBitFlag(SessionFlags.Ignored, true);
            this["ui-hide"] = "stealth-Ignored";
            FiddlerApplication.RemoveSessions(new Session[] { this });
        }

        /// <summary>
        /// Blocks the calling (proxy) thread until ThreadResume is called.
        /// </summary>
        internal void ThreadPause()
        {
            oSyncEvent.WaitOne();
        }

        public void ThreadResume()
        {
            oSyncEvent.Set();
        }

        public void Abort()
        {
            if (m_state >= SessionStates.Done)
            {
                return;
            }
            state = SessionStates.Aborted;
            Action oHandler = AbortHandler;
            if (oHandler != null)
            {
                oHandler();
            }
            ThreadResume();
        }

        /// <summary>
        /// Copies the body bytes read so far from a response that is still streaming in.
        /// </summary>
        public bool COMETPeek()
        {
            MemoryStream oData = oResponse.m_responseData;
            if (m_state != SessionStates.ReadingResponse || oData == null)
            {
                return false;
            }
            lock (oData)
            {
                responseBodyBytes = oData.ToArray();
            }
            return true;
        }

        /// <summary>
        /// Removes chunking and gzip/deflate content encoding from the response body and its headers.
        /// </summary>
        public bool utilDecodeResponse()
        {
            if (!bHasResponse || Utilities.IsNullOrEmpty(responseBodyBytes))
            {
                return false;
            }
            return DecodeBody(oResponse.headers, ref responseBodyBytes);
        }

        /// <summary>
        /// Removes chunking and gzip/deflate content encoding from the request body and its headers.
        /// </summary>
        public bool utilDecodeRequest()
        {
            if (Utilities.IsNullOrEmpty(requestBodyBytes))
            {
                return false;
            }
            return DecodeBody(oRequest.headers, ref requestBodyBytes);
        }

        private bool DecodeBody(HTTPHeaders oHeaders, ref byte[] arrBody)
        {
            try
            {
                Utilities.utilDecodeHTTPBody(oHeaders, ref arrBody);
            }
            catch (Exception eX)
            {
                FiddlerApplication.Log.LogFormat("Session #{0}: a body could not be decoded: {1}", id, eX.Message);
                return false;
            }
            oHeaders.RemoveRange("Transfer-Encoding", "Content-Encoding");
            oHeaders["Content-Length"] = arrBody.Length.ToString();
            return true;
        }

        public bool SaveResponseBody(string sFilename)
        {
            try
            {
                File.WriteAllBytes(sFilename, responseBodyBytes ?? Utilities.emptyByteArray);
                return true;
            }
            catch (Exception eX)
            {
                FiddlerApplication.ReportException(eX, "Save Failed");
                return false;
            }
        }

        /// <summary>
        /// The absolute target of a redirect response, or null when the response is no redirect.
        /// </summary>
        public string GetRedirectTargetURL()
        {
            if (!Utilities.IsRedirectStatus(responseCode) || !oResponse.headers.Exists("Location"))
            {
                return null;
            }
            Uri uriTarget;
            if (Uri.TryCreate(new Uri(fullUrl), oResponse.headers["Location"], out uriTarget))
            {
                return uriTarget.AbsoluteUri;
            }
            return oResponse.headers["Location"];
        }

        /// <summary>
        /// A file name for the response body: the Content-Disposition name, else the last part of
        /// the path, with an extension that fits the MIME type when it has none.
        /// </summary>
        public string SuggestedFilename
        {
            get
            {
                string sName = null;
                string sDisposition = oResponse["Content-Disposition"];
                int ixName = sDisposition.IndexOf("filename=", StringComparison.OrdinalIgnoreCase);
                if (ixName >= 0)
                {
                    sName = Utilities.TrimAfter(sDisposition.Substring(ixName + 9), ';').Trim().Trim('"');
                }
                if (String.IsNullOrEmpty(sName))
                {
                    string sPath = Utilities.TrimAfter(PathAndQuery, '?');
                    sName = sPath.Substring(sPath.LastIndexOf('/') + 1);
                }
                sName = sName.Substring(sName.Replace('\\', '/').LastIndexOf('/') + 1);
                if (Utilities.IsEmptyOrInvalidFilename(sName))
                {
                    sName = "session" + id;
                }
                if (String.IsNullOrEmpty(Path.GetExtension(sName)))
                {
                    sName += Utilities.FileExtensionForMIMEType(oResponse.MIMEType);
                }
                return sName;
            }
        }

        /// <summary>
        /// Asks the main window to repaint this session's row.
        /// </summary>
        public void RefreshUI()
        {
            if (FiddlerApplication.UI != null && ViewItem != null)
            {
                FiddlerApplication.UI.updateSession(this);
            }
        }

        public override string ToString()
        {
            return String.Format("Session #{0}, {1} {2}", id, RequestMethod, fullUrl);
        }
    }
}
