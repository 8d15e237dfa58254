/*
 * Two session windows. frmInspectSession fills request and response tab controls with inspectors
 * through frmViewer.AddInspectors, passing the fiddler.inspectors.hidelist pref, then binds both
 * sets to the session with frmViewer.AssignInspectors. frmSessionProperties builds, once in its
 * constructor, a plain-text report of a session's id, URL, state, response code, body sizes,
 * client process and flags in a read-only box.
 */
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace Fiddler
{
    /// <summary>
    /// One session in a window of its own, with the request inspectors above the response inspectors.
    /// </summary>
    public class frmInspectSession : Form
    {
        internal readonly TabControl tabsRequest = new TabControl();
        internal readonly TabControl tabsResponse = new TabControl();
        private readonly Session oSession;

        public frmInspectSession(Session oSession)
        {
            this.oSession = oSession;
            Text = String.Format("Session #{0} - {1}", oSession.id, oSession.fullUrl);
            Size = new Size(700, 600);
            StartPosition = FormStartPosition.CenterParent;
            string sHideList = FiddlerApplication.Prefs.GetStringPref("fiddler.inspectors.hidelist", String.Empty);
            // CreateInspectors(true) fills the request tabs and CreateInspectors(false) the
            // response tabs.
            frmViewer.AddInspectors(tabsRequest, Inspector2.CreateInspectors(true), sHideList);
            frmViewer.AddInspectors(tabsResponse, Inspector2.CreateInspectors(false), sHideList);
            tabsRequest.Dock = DockStyle.Top;
            tabsRequest.Height = 270;
            Splitter oSplitter = new Splitter();
            oSplitter.Dock = DockStyle.Top;
            tabsResponse.Dock = DockStyle.Fill;
            // Added in reverse, so tabsRequest docks at the top first, the splitter below it
            // resizes its 270-pixel height, and tabsResponse fills the rest.
            Controls.AddRange(new Control[] { tabsResponse, oSplitter, tabsRequest });
            // Both tab sets are bound to the same session after they are filled.
            frmViewer.AssignInspectors(tabsRequest, oSession);
            frmViewer.AssignInspectors(tabsResponse, oSession);
        }
    }

    /// <summary>
    /// Session properties (Alt+Enter): id, URL, state, sizes, timers and flags of one session.
    /// </summary>
    public class frmSessionProperties : Form
    {
        internal readonly TextBox txtProperties = new TextBox();

        public frmSessionProperties(Session oS)
        {
            Text = String.Format("Session Properties (#{0})", oS.id);
            Size = new Size(560, 480);
            StartPosition = FormStartPosition.CenterParent;
            txtProperties.Multiline = true;
            txtProperties.ReadOnly = true;
            txtProperties.ScrollBars = ScrollBars.Both;
            txtProperties.WordWrap = false;
            txtProperties.Dock = DockStyle.Fill;
            txtProperties.Font = new Font(FontFamily.GenericMonospace, 8.25f);
            Controls.Add(txtProperties);

            StringBuilder sbInfo = new StringBuilder();
            sbInfo.AppendFormat("SESSION ID: #{0}\r\n", oS.id);
            sbInfo.AppendFormat("URL: {0}\r\n", oS.fullUrl);
            sbInfo.AppendFormat("SESSION STATE: {0}\r\n", oS.state);
            // The response code line appears only when bHasResponse is set.
            if (oS.bHasResponse) sbInfo.AppendFormat("RESPONSE CODE: {0}\r\n", oS.responseCode);
            // A null body counts as 0 bytes; N0 adds group separators, so 12345 shows as 12,345
            // under an English culture.
            sbInfo.AppendFormat("Request Entity Size: {0:N0} bytes.\r\n", (null == oS.requestBodyBytes) ? 0 : oS.requestBodyBytes.Length);
            sbInfo.AppendFormat("Response Entity Size: {0:N0} bytes.\r\n", (null == oS.responseBodyBytes) ? 0 : oS.responseBodyBytes.Length);
            sbInfo.AppendFormat("Client Process: {0}\r\n", oS.LocalProcess);
            sbInfo.Append("\r\n== FLAGS ==================\r\n");
            foreach (string sKey in oS.oFlags.Keys)
            {
                // Each flag key is upper-cased, so "x-foo" with value "bar" shows as "X-FOO: bar",
                // in the order oFlags.Keys yields.
                sbInfo.AppendFormat("{0}: {1}\r\n", sKey.ToUpperInvariant(), oS.oFlags[sKey]);
            }
            txtProperties.Text = sbInfo.ToString();
        }
    }
}
