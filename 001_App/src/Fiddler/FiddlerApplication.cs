using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using App.Interop;
using UsageTracking;

namespace Fiddler
{
    /// <summary>
    /// The program's shared objects, its record of sessions and the session events the proxy raises.
    /// </summary>
    public static class FiddlerApplication
    {
        public static readonly Logger Log = new Logger();

        public static readonly Preferences Prefs = new Preferences(CONFIG.GetPath("Prefs"));

        public static Proxy oProxy;

        public static ISAZProvider oSAZProvider = new SAZProvider();

        internal static readonly PeriodicTaskScheduler PeriodicWorker = new PeriodicTaskScheduler();

        public static frmViewer UI;

        public static AutoResponder oAutoResponder = new AutoResponder();

        /// <summary>
        /// Shows the Composer filled with the session's request.
        /// </summary>
        public static void DoComposeByCloning(Session oSession)
        {
            UIComposer.FillFromSession(oSession);
        }

        /// <summary>
        /// True in a view-only instance (-viewer), which runs no proxy.
        /// </summary>
        public static bool IsViewerMode;

        /// <summary>
        /// Set while many sessions are selected at once, so the inspectors are not refreshed for each.
        /// </summary>
        public static bool SuppressReportUpdates;

        public static bool isClosing;

        private static bool bStarted;

        private static readonly List<Session> m_Sessions = new List<Session>();

        public static event SimpleEventHandler FiddlerBoot;

        public static event SessionStateHandler RequestHeadersAvailable;

        /// <summary>
        /// Raised before a request goes to the server; a handler that sets oSession.oResponse.headers
        /// (and responseBodyBytes) answers it, and the server is not contacted.
        /// </summary>
        public static event SessionStateHandler BeforeRequest;

        internal static readonly IAnalytics oTelemetry = AnalyticsGateway.Instance;

        /// <summary>
        /// This process as "name:pid", the form of Session.LocalProcess.
        /// </summary>
        public static string ProcessName
        {
            get
            {
                using (Process oProcess = Process.GetCurrentProcess())
                {
                    return oProcess.ProcessName.ToLowerInvariant() + ":" + oProcess.Id;
                }
            }
        }

        public static bool IsStarted()
        {
            return bStarted;
        }

        /// <summary>
        /// Starts the engine: the proxy on CONFIG.ListenPort (none in viewer mode; the user is told when the port
        /// cannot be had), then FiddlerBoot.
        /// </summary>
        public static bool Startup()
        {
            bool bListening = true;
            if (!IsViewerMode)
            {
                oProxy = new Proxy();
                bListening = oProxy.Start(CONFIG.ListenPort);
                if (!bListening)
                {
                    DoNotifyUser(String.Format("Unable to bind to port [{0}]. This is usually because another program is already using that port; " +
                        "no traffic will be captured. Choose another port (pref fiddler.proxy.port) and restart.", CONFIG.ListenPort), "Port In Use", MessageBoxIcon.Warning);
                }
            }
            bStarted = true;
            SimpleEventHandler oBoot = FiddlerBoot;
            if (oBoot != null)
            {
                oBoot();
            }
            oTelemetry.Start();
            return bListening;
        }

        public static void Shutdown()
        {
            isClosing = true;
            if (oProxy != null)
            {
                oProxy.Dispose();
                oProxy = null;
            }
            oTelemetry.Stop();
        }

        #region Sessions

        public static Session GetSession(int iSessionId)
        {
            lock (m_Sessions)
            {
                return m_Sessions.Find(s => s.id == iSessionId);
            }
        }

        public static Session[] GetAllSessions()
        {
            lock (m_Sessions)
            {
                return m_Sessions.ToArray();
            }
        }

        public static void AddSessions(Session[] arrSessions)
        {
            lock (m_Sessions)
            {
                m_Sessions.AddRange(arrSessions);
            }
        }

        public static void RemoveSessions(Session[] arrSessions)
        {
            HashSet<Session> setRemove = new HashSet<Session>(arrSessions);
            lock (m_Sessions)
            {
                m_Sessions.RemoveAll(setRemove.Contains);
            }
        }

        private static void Raise(SessionStateHandler oHandler, Session oSession)
        {
            if (oHandler != null)
            {
                oHandler(oSession);
            }
        }

        internal static void DoRequestHeadersAvailable(Session oSession)
        {
            Raise(RequestHeadersAvailable, oSession);
        }

        internal static void DoBeforeRequest(Session oSession)
        {
            Raise(BeforeRequest, oSession);
        }

        #endregion

        #region Telling the user

        /// <summary>
        /// Logs the message and shows it in a message box, unless CONFIG.QuietMode is set.
        /// </summary>
        public static void DoNotifyUser(string sMessage, string sTitle, MessageBoxIcon oIcon = MessageBoxIcon.None)
        {
            Log.LogFormat("{0}: {1}", sTitle, sMessage);
            if (!CONFIG.QuietMode)
            {
                MessageBox.Show(sMessage, sTitle, MessageBoxButtons.OK, oIcon);
            }
        }

        public static void ReportException(Exception eX, string sTitle = null, string sCallerMessage = null)
        {
            oTelemetry.TrackException(eX);
            string sMessage = String.IsNullOrEmpty(sCallerMessage) ? String.Empty : sCallerMessage + "\n\n";
            DoNotifyUser(sMessage + eX.Message + "\n\n" + eX.GetType().FullName + "\n" + eX.StackTrace, sTitle ?? "Sorry, you may have found a bug...", MessageBoxIcon.Error);
        }

        /// <summary>
        /// A verbose log line, written only while pref fiddler.debug.spew is true.
        /// </summary>
        internal static void DebugSpew(string sFormat, params object[] args)
        {
            if (Prefs.GetBoolPref("fiddler.debug.spew", false))
            {
                Log.LogFormat(sFormat, args);
            }
        }

        #endregion
    }
}
