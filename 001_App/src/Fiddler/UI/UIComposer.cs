/*
 * A tab that composes one HTTP request from a method box, URL box, version box, header text and
 * body text, and hands it to the proxy. The constructor builds the layout and stores itself in the
 * static oInstance, through which FillFromSession copies an existing session's request into the
 * boxes after showing the tab. Execute calls SendRequest, which checks the URL, assembles a
 * request head from the boxes, parses it, sets Content-Length from the UTF-8 body and passes head
 * and body to oProxy.SendRequest.
 */
using System;
using System.Collections.Specialized;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace Fiddler
{
    /// <summary>
    /// The Composer tab: builds a request (method, URL, version, headers, body) and sends it through the proxy.
    /// </summary>
    public class UIComposer : UserControl
    {
        /// <summary>
        /// The most recently constructed Composer; while it is null, FillFromSession only shows the
        /// tab.
        /// </summary>
        internal static UIComposer oInstance;

        internal readonly ComboBox cbxMethod = new ComboBox();
        internal readonly TextBox txtURL = new TextBox();
        internal readonly ComboBox cbxVersion = new ComboBox();
        internal readonly Button btnExecute = new Button();
        internal readonly TextBox txtHeaders = new TextBox();
        internal readonly TextBox txtBody = new TextBox();

        public UIComposer()
        {
            Panel pnlLine = new Panel();
            pnlLine.Dock = DockStyle.Top;
            pnlLine.Height = 26;
            cbxMethod.Items.AddRange(new object[] { "GET", "POST", "PUT", "HEAD", "DELETE", "OPTIONS", "PATCH", "TRACE" });
            cbxMethod.Text = "GET";
            cbxMethod.Dock = DockStyle.Left;
            cbxMethod.Width = 80;
            cbxVersion.Items.AddRange(new object[] { "HTTP/1.1", "HTTP/1.0" });
            cbxVersion.Text = "HTTP/1.1";
            cbxVersion.Dock = DockStyle.Right;
            cbxVersion.Width = 80;
            btnExecute.Text = "Execute";
            btnExecute.Dock = DockStyle.Right;
            btnExecute.Click += btnExecute_Click;
            txtURL.Text = "http://";
            txtURL.Dock = DockStyle.Fill;
            // The last control added docks first, so btnExecute takes the far right, cbxMethod the
            // left, cbxVersion the right beside the button, and txtURL fills the rest.
            pnlLine.Controls.AddRange(new Control[] { txtURL, cbxVersion, cbxMethod, btnExecute });

            foreach (TextBox txt in new TextBox[] { txtHeaders, txtBody })
            {
                txt.Multiline = true;
                txt.AcceptsReturn = true;
                txt.WordWrap = false;
                txt.ScrollBars = ScrollBars.Both;
                txt.Font = new Font(FontFamily.GenericMonospace, 8.25f);
            }
            txtHeaders.Dock = DockStyle.Top;
            txtHeaders.Height = 150;
            txtHeaders.Text = "User-Agent: Fiddler\r\n";
            Splitter oSplitter = new Splitter();
            oSplitter.Dock = DockStyle.Top;
            txtBody.Dock = DockStyle.Fill;
            // Same reverse order: pnlLine docks at the very top, txtHeaders below it, the splitter
            // under that, and txtBody fills what is left.
            Controls.AddRange(new Control[] { txtBody, oSplitter, txtHeaders, pnlLine });
            oInstance = this;
        }

        /// <summary>
        /// View › Composer (F9): shows the Composer tab.
        /// </summary>
        public static void LaunchComposeUI()
        {
            FiddlerApplication.UI.actShowComposer();
        }

        /// <summary>
        /// Shows the Composer filled with the session's request, ready to be edited and sent again.
        /// </summary>
        public static void FillFromSession(Session oSession)
        {
            LaunchComposeUI();
            // The tab is shown first, so it appears even when there is no session or request to
            // copy.
            if ((null == oInstance) || (null == oSession) || (null == oSession.oRequest) || (null == oSession.oRequest.headers)) return;
            HTTPRequestHeaders oHeaders = oSession.oRequest.headers;
            oInstance.cbxMethod.Text = oHeaders.HTTPMethod;
            oInstance.txtURL.Text = oSession.fullUrl;
            oInstance.cbxVersion.Text = oHeaders.HTTPVersion;
            oInstance.txtHeaders.Text = Encoding.UTF8.GetString(oHeaders.ToByteArray(false, false, false));
            // A null body shows as empty text; body bytes are always read as UTF-8.
            oInstance.txtBody.Text = (null == oSession.requestBodyBytes) ? String.Empty : Encoding.UTF8.GetString(oSession.requestBodyBytes);
        }

        private void btnExecute_Click(object sender, EventArgs e)
        {
            // A null result leaves the status text unchanged.
            if (null != SendRequest()) FiddlerApplication.UI.SetStatusText("Request sent from the Composer.");
        }

        /// <summary>
        /// Sends the request as composed; the Host header follows the URL and Content-Length the body. Null when the URL is not valid.
        /// </summary>
        internal Session SendRequest()
        {
            string sURL = txtURL.Text.Trim();
            if (sURL.IndexOf("://", StringComparison.Ordinal) < 0) sURL = "http://" + sURL;
            Uri oURI;
            if (!Uri.TryCreate(sURL, UriKind.Absolute, out oURI) || ((oURI.Scheme != Uri.UriSchemeHttp) && (oURI.Scheme != Uri.UriSchemeHttps)))
            {
                MessageBox.Show("Please enter a valid http:// or https:// URL.", "Invalid URL");
                return null;
            }
            StringBuilder sbHead = new StringBuilder();
            sbHead.AppendFormat("{0} {1} {2}\r\n", cbxMethod.Text.Trim().ToUpperInvariant(), oURI.AbsoluteUri, cbxVersion.Text.Trim());
            foreach (string sLine in txtHeaders.Lines)
            {
                // Each header line is trimmed and blank lines are dropped, so a stray empty line
                // cannot end the head early.
                if (sLine.Trim().Length > 0) sbHead.Append(sLine.Trim()).Append("\r\n");
            }
            // The closing blank line ends the head before Parse reads it.
            sbHead.Append("\r\n");
            HTTPRequestHeaders oHeaders;
            try
            {
                oHeaders = HTTPRequestHeaders.Parse(sbHead.ToString());
            }
            catch (InvalidDataException eX)
            {
                // A head that fails to parse shows its message and nothing is sent.
                MessageBox.Show(eX.Message, "Invalid Request");
                return null;
            }
            byte[] arrBody = Encoding.UTF8.GetBytes(txtBody.Text);
            // Unless Transfer-Encoding is present, Content-Length is set to the UTF-8 byte count
            // when there is a body or the user typed one, so a body "é" gets 2 and a wrong typed
            // value is corrected.
            if (!oHeaders.Exists("Transfer-Encoding") && ((arrBody.Length > 0) || oHeaders.Exists("Content-Length")))
            {
                oHeaders["Content-Length"] = arrBody.Length.ToString();
            }
            // The proxy's session is the result, which btnExecute_Click treats as success when not
            // null.
            return FiddlerApplication.oProxy.SendRequest(oHeaders, arrBody, new StringDictionary());
        }
    }
}
