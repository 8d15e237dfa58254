/*
 * Wires the viewer's inspector tabs, Statistics tab and Composer tab, and shows the selected
 * session in them or in separate windows. InitializeInspectors builds the request and response
 * inspector tabs, the statistics text box and the Composer once. After that, actUpdateInspector
 * and actUpdateStatistics redraw from GetSelectedSessions whenever they are called. The two share
 * the TabControls: AddInspectors creates the pages, and AssignInspectors later finds each
 * inspector through its page's Tag. Sessions dragged onto the Composer page or any of its child
 * controls are cloned into the Composer.
 */
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace Fiddler
{
    /// <summary>
    /// The inspectors, the Statistics tab, the Composer tab and the windows that show one session.
    /// </summary>
    public partial class frmViewer
    {
        /// <summary>
        /// Null until InitializeInspectors runs, which is why actUpdateStatistics checks it first.
        /// </summary>
        private TextBox txtStatistics;
        private readonly DataPoints oDataPoints = new DataPoints();

        /// <summary>
        /// Fills tabsRequest/tabsResponse with the inspectors (less those on pref fiddler.inspectors.hidelist),
        /// pageStatistics with its view and pageBuilder with the Composer. Called once from frmViewer_Load.
        /// </summary>
        internal void InitializeInspectors()
        {
            // A semicolon-separated list of full inspector type names, empty by default so that
            // every inspector is shown.
            string sHideList = FiddlerApplication.Prefs.GetStringPref("fiddler.inspectors.hidelist", String.Empty);
            AddInspectors(tabsRequest, Inspector2.CreateInspectors(true), sHideList);
            AddInspectors(tabsResponse, Inspector2.CreateInspectors(false), sHideList);

            txtStatistics = new TextBox();
            txtStatistics.Multiline = true;
            txtStatistics.ReadOnly = true;
            txtStatistics.ScrollBars = ScrollBars.Both;
            txtStatistics.Dock = DockStyle.Fill;
            txtStatistics.Font = new Font(FontFamily.GenericMonospace, 8.25f);
            pageStatistics.Controls.Add(txtStatistics);

            UIComposer oComposer = new UIComposer();
            oComposer.Dock = DockStyle.Fill;
            pageBuilder.Controls.Add(oComposer);
            AcceptSessionDrops(pageBuilder);
        }

        internal static void AddInspectors(TabControl oTabs, Inspector2[] arrInspectors, string sHideList)
        {
            foreach (Inspector2 oInspector in arrInspectors)
            {
                // The match is exact and whole-name, so "A.B;C.D" hides only types named exactly
                // A.B or C.D.
                if (Array.IndexOf(sHideList.Split(';'), oInspector.GetType().FullName) >= 0) continue;
                TabPage oPage = new TabPage();
                // AssignInspectors looks for the inspector in TabPage.Tag, so a page is reachable
                // later only if AddToTab leaves its inspector there.
                oInspector.AddToTab(oPage);
                oTabs.TabPages.Add(oPage);
            }
        }

        /// <summary>
        /// A drop is raised on the control under the cursor, so every descendant needs the handlers
        /// too. Only controls present at the time of this call are covered.
        /// </summary>
        private void AcceptSessionDrops(Control oCtl)
        {
            oCtl.AllowDrop = true;
            oCtl.DragEnter += pageBuilder_DragEnter;
            oCtl.DragDrop += pageBuilder_DragDrop;
            foreach (Control oChild in oCtl.Controls) AcceptSessionDrops(oChild);
        }

        private void pageBuilder_DragEnter(object sender, DragEventArgs e)
        {
            // Returning None for anything other than a Session[] means DragDrop is not raised for
            // that data.
            e.Effect = e.Data.GetDataPresent(typeof(Session[])) ? DragDropEffects.Copy : DragDropEffects.None;
        }

        private void pageBuilder_DragDrop(object sender, DragEventArgs e)
        {
            Session[] arrSessions = e.Data.GetData(typeof(Session[])) as Session[];
            // Only the first of several dragged sessions is cloned into the Composer.
            if ((null != arrSessions) && (arrSessions.Length > 0)) FiddlerApplication.DoComposeByCloning(arrSessions[0]);
        }

        internal void actShowComposer()
        {
            // Puts the Composer page back if it has been removed from tabsViews.
            if (!tabsViews.TabPages.Contains(pageBuilder)) tabsViews.TabPages.Add(pageBuilder);
            tabsViews.SelectedTab = pageBuilder;
        }

        /// <summary>
        /// Shows the single selected session in the request and/or response inspectors, with the info tips,
        /// the breakpoint controls and the HTTPS info bar that belong to it.
        /// </summary>
        public void actUpdateInspector(bool bRequest, bool bResponse)
        {
            if (InvokeRequired)
            {
                // Asynchronous: a call from another thread returns before the UI is updated.
                BeginInvoke(new Action<bool, bool>(actUpdateInspector), bRequest, bResponse);
                return;
            }
            Session[] arrSelected = GetSelectedSessions();
            // If no session or several sessions are selected, oS is null, and the inspectors are
            // given null so they clear.
            Session oS = (1 == arrSelected.Length) ? arrSelected[0] : null;
            if (bRequest)
            {
                AssignInspectors(tabsRequest, oS);
                pnlInfoTipRequest.Visible = (null != oS) && (null != oS.oRequest) && IsEncoded(oS.oRequest.headers);
            }
            if (bResponse)
            {
                AssignInspectors(tabsResponse, oS);
                pnlInfoTip.Visible = (null != oS) && (null != oS.oResponse) && IsEncoded(oS.oResponse.headers);
            }
            // The pause controls are recomputed on every call, whichever of bRequest and bResponse
            // is set.
            bool bPaused = (null != oS) && ((oS.state == SessionStates.HandTamperRequest) || (oS.state == SessionStates.HandTamperResponse));
            pnlSessionControls.Visible = bPaused;
            // The Send-to-server button applies only to a session paused before its request goes
            // out.
            btnTamperSendServer.Visible = bPaused && (oS.state == SessionStates.HandTamperRequest);
            pnlInfoBar.Visible = (null != oS) && oS.isFlagSet(SessionFlags.IsBlindTunnel);
        }

        internal static void AssignInspectors(TabControl oTabs, Session oS)
        {
            foreach (TabPage oPage in oTabs.TabPages)
            {
                Inspector2 oInspector = oPage.Tag as Inspector2;
                if (null != oInspector) oInspector.AssignSession(oS);
            }
        }

        private static bool IsEncoded(HTTPHeaders oHeaders)
        {
            return (null != oHeaders) && (oHeaders.Exists("Content-Encoding") || oHeaders.Exists("Transfer-Encoding"));
        }

        private void btnDecodeResponse_Click(object sender, EventArgs e)
        {
            foreach (Session oS in GetSelectedSessions())
            {
                oS.utilDecodeResponse();
                oS.RefreshUI();
            }
            // Only the side that was decoded is redrawn.
            actUpdateInspector(false, true);
        }

        private void btnDecodeRequest_Click(object sender, EventArgs e)
        {
            foreach (Session oS in GetSelectedSessions())
            {
                oS.utilDecodeRequest();
                oS.RefreshUI();
            }
            actUpdateInspector(true, false);
        }

        /// <summary>
        /// Count and bytes of the selected sessions, and the program's own figures, on the Statistics tab.
        /// </summary>
        internal void actUpdateStatistics()
        {
            if (null == txtStatistics) return;
            Session[] arrSessions = GetSelectedSessions();
            long lReqHeaders = 0, lReqBody = 0, lRespHeaders = 0, lRespBody = 0;
            foreach (Session oS in arrSessions)
            {
                // The header totals are the lengths of the serialized header blocks. For example,
                // request headers of 300 and 200 bytes with bodies of 0 and 1,000 bytes show Bytes
                // Sent 1,500 (headers:500; body:1,000).
                if ((null != oS.oRequest) && (null != oS.oRequest.headers)) lReqHeaders += oS.oRequest.headers.ToByteArray(true, true, true).Length;
                if (null != oS.requestBodyBytes) lReqBody += oS.requestBodyBytes.Length;
                if ((null != oS.oResponse) && (null != oS.oResponse.headers)) lRespHeaders += oS.oResponse.headers.ToByteArray(true, true).Length;
                if (null != oS.responseBodyBytes) lRespBody += oS.responseBodyBytes.Length;
            }
            StringBuilder sbStats = new StringBuilder();
            // N0 adds the current culture's thousands separators.
            sbStats.AppendFormat("Request Count:   {0:N0}\r\n", arrSessions.Length);
            sbStats.AppendFormat("Bytes Sent:      {0:N0}\t(headers:{1:N0}; body:{2:N0})\r\n", lReqHeaders + lReqBody, lReqHeaders, lReqBody);
            sbStats.AppendFormat("Bytes Received:  {0:N0}\t(headers:{1:N0}; body:{2:N0})\r\n\r\n", lRespHeaders + lRespBody, lRespHeaders, lRespBody);
            sbStats.AppendFormat("Awaiting Request: {0:N0}\r\n", oDataPoints.AwaitingRequest);
            sbStats.AppendFormat("Thread Count:     {0:N0}\r\n", oDataPoints.iThreadCount);
            txtStatistics.Text = sbStats.ToString();
        }

        /// <summary>
        /// The selected session in a window of its own, with the same inspectors (Shift+Enter).
        /// </summary>
        public void actInspectInNewWindow()
        {
            Session oS = GetFirstSelectedSession();
            if (null == oS) return;
            // Modeless and owned by the main window, so several sessions can be open at once. With
            // nothing selected it does nothing.
            new frmInspectSession(oS).Show(this);
        }

        /// <summary>
        /// The session properties window (Alt+Enter).
        /// </summary>
        public void actViewSessionProperties()
        {
            Session oS = GetFirstSelectedSession();
            if (null == oS) return;
            new frmSessionProperties(oS).Show(this);
        }
    }
}
