using System;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace Fiddler
{
    /// <summary>
    /// Base of the inspectors shown in the request and response tabs; each instance sits in the Tag of its TabPage.
    /// </summary>
    public abstract class Inspector2
    {
        /// <summary>
        /// Puts the inspector's view into the page and titles it.
        /// </summary>
        public abstract void AddToTab(TabPage o);

        /// <summary>
        /// Shows the session (null clears the view).
        /// </summary>
        public abstract void AssignSession(Session oSession);

        public virtual void ShowAboutBox()
        {
            MessageBox.Show(String.Format("{0}\n\n{1}", GetType().FullName, GetType().Assembly.Location), "Inspector Properties");
        }

        public virtual void CopyAsImage(TabPage oPage)
        {
            // The page as it stands on the screen (Mono's DrawToBitmap paints no child controls). Not disposed:
            // the clipboard may hand the bitmap out later (X11 clipboards do).
            Bitmap oBMP = new Bitmap(Math.Max(1, oPage.Width), Math.Max(1, oPage.Height));
            using (Graphics g = Graphics.FromImage(oBMP))
            {
                g.CopyFromScreen(oPage.PointToScreen(Point.Empty), Point.Empty, oBMP.Size);
            }
            Clipboard.SetImage(oBMP);
        }

        /// <summary>
        /// A side of a session may be edited while it is paused there at a breakpoint, or once the session is unlocked.
        /// </summary>
        internal static bool IsEditable(Session oSession, bool bRequest)
        {
            if (null == oSession) return false;
            if (null != oSession["x-Unlocked"]) return true;
            return oSession.state == (bRequest ? SessionStates.HandTamperRequest : SessionStates.HandTamperResponse);
        }

        /// <summary>
        /// The request and response inspectors of the main window, or of a window of its own.
        /// </summary>
        internal static Inspector2[] CreateInspectors(bool bRequest)
        {
            if (bRequest) return new Inspector2[] { new RequestHeadersInspector(), new RequestRawInspector() };
            return new Inspector2[] { new ResponseHeadersInspector(), new ResponseRawInspector() };
        }
    }

    /// <summary>
    /// A text view of one side of a session: the header block (Headers) or the whole message (Raw). Each edit
    /// that parses is written back into the session at once.
    /// </summary>
    public abstract class TextViewInspector : Inspector2
    {
        protected readonly TextBox txtView = new TextBox();
        protected Session oSession;
        protected byte[] arrBody;
        private readonly string sTitle;
        private readonly bool bShowBody;
        private string sShownBody;
        private bool bLoading;
        private bool _bDirty;

        protected TextViewInspector(string sTitle, bool bShowBody)
        {
            this.sTitle = sTitle;
            this.bShowBody = bShowBody;
            txtView.Multiline = true;
            txtView.WordWrap = false;
            txtView.ScrollBars = ScrollBars.Both;
            txtView.Dock = DockStyle.Fill;
            txtView.HideSelection = false;
            txtView.MaxLength = 0;
            txtView.Font = new Font(FontFamily.GenericMonospace, 8.25f);
            txtView.TextChanged += delegate (object s, EventArgs e)
            {
                if (bLoading || txtView.ReadOnly) return;
                _bDirty = true;
                if ((null != oSession) && CommitToSession()) SessionListView.UpdateSessionViewItem(oSession, oSession.ViewItem);
            };
            bReadOnly = true;
        }

        public override void AddToTab(TabPage o)
        {
            o.Text = sTitle;
            o.Controls.Add(txtView);
            o.Tag = this;
        }

        public bool bDirty { get { return _bDirty; } }

        public bool bReadOnly
        {
            get { return txtView.ReadOnly; }
            set
            {
                txtView.ReadOnly = value;
                txtView.BackColor = value ? SystemColors.Control : SystemColors.Window;
            }
        }

        public byte[] body
        {
            get
            {
                if (!bShowBody) return arrBody;
                string sText = txtView.Text;
                int ix = IndexOfBody(sText);
                string sBody = (ix < 0) ? String.Empty : sText.Substring(ix);
                return (sBody == sShownBody) ? arrBody : Encoding.UTF8.GetBytes(sBody);
            }
            set
            {
                arrBody = value;
                Reload();
            }
        }

        public void Clear()
        {
            AssignSession(null);
        }

        /// <summary>The serialized header block shown, or null.</summary>
        protected abstract byte[] GetHeaderBytes();

        /// <summary>Writes the edited headers and body into the session; false when the text does not parse.</summary>
        protected abstract bool CommitToSession();

        /// <summary>The text of the header block as edited (up to the blank line), or null when there is none.</summary>
        protected string HeaderText
        {
            get
            {
                string sText = txtView.Text.Replace("\r\n", "\n");
                if (bShowBody)
                {
                    int ix = sText.IndexOf("\n\n", StringComparison.Ordinal);
                    if (ix >= 0) sText = sText.Substring(0, ix);
                }
                sText = sText.Trim('\n');
                return (sText.Length == 0) ? null : sText.Replace("\n", "\r\n") + "\r\n\r\n";
            }
        }

        /// <summary>A body edited in the Raw view keeps any Content-Length header true to it.</summary>
        protected static void FixContentLength(HTTPHeaders oHeaders, byte[] arrNewBody)
        {
            if (oHeaders.Exists("Content-Length")) oHeaders["Content-Length"] = (null == arrNewBody ? 0 : arrNewBody.Length).ToString();
        }

        protected void Reload()
        {
            bLoading = true;
            try
            {
                byte[] arrHead = GetHeaderBytes();
                StringBuilder sbText = new StringBuilder();
                if (null != arrHead) sbText.Append(Encoding.UTF8.GetString(arrHead));
                sShownBody = String.Empty;
                if (bShowBody && (null != arrBody) && (arrBody.Length > 0))
                {
                    sShownBody = Encoding.UTF8.GetString(arrBody);
                    sbText.Append(sShownBody);
                }
                txtView.Text = sbText.ToString();
                _bDirty = false;
            }
            finally
            {
                bLoading = false;
            }
        }

        private static int IndexOfBody(string sText)
        {
            int ix = sText.IndexOf("\r\n\r\n", StringComparison.Ordinal);
            if (ix >= 0) return ix + 4;
            ix = sText.IndexOf("\n\n", StringComparison.Ordinal);
            return (ix < 0) ? -1 : ix + 2;
        }
    }

    /// <summary>The request's headers, editable while the request is paused or the session is unlocked.</summary>
    public class RequestHeadersInspector : TextViewInspector, IRequestInspector2
    {
        private HTTPRequestHeaders oHeaders;

        public RequestHeadersInspector() : this("Headers", false) { }

        protected RequestHeadersInspector(string sTitle, bool bShowBody) : base(sTitle, bShowBody) { }

        public HTTPRequestHeaders headers
        {
            get
            {
                if (!bDirty) return oHeaders;
                string sHead = HeaderText;
                try
                {
                    return (null == sHead) ? null : HTTPRequestHeaders.Parse(sHead);
                }
                catch (InvalidDataException)
                {
                    return null;
                }
            }
            set
            {
                oHeaders = value;
                Reload();
            }
        }

        public override void AssignSession(Session oS)
        {
            oSession = null;
            arrBody = (null == oS) ? null : oS.requestBodyBytes;
            headers = ((null == oS) || (null == oS.oRequest)) ? null : oS.oRequest.headers;
            bReadOnly = !IsEditable(oS, true);
            oSession = oS;
        }

        protected override byte[] GetHeaderBytes()
        {
            return (null == oHeaders) ? null : oHeaders.ToByteArray(true, true, true);
        }

        protected override bool CommitToSession()
        {
            HTTPRequestHeaders oNew = headers;
            if (null == oNew) return false;
            byte[] arrNewBody = body;
            if (arrNewBody != arrBody) FixContentLength(oNew, arrNewBody);
            oSession.oRequest.headers = oNew;
            oSession.requestBodyBytes = arrNewBody ?? new byte[0];
            return true;
        }
    }

    /// <summary>The whole request as text: request line, headers and body.</summary>
    public class RequestRawInspector : RequestHeadersInspector
    {
        public RequestRawInspector() : base("Raw", true) { }
    }

    /// <summary>The response's headers, editable while the response is paused or the session is unlocked.</summary>
    public class ResponseHeadersInspector : TextViewInspector, IResponseInspector2
    {
        private HTTPResponseHeaders oHeaders;

        public ResponseHeadersInspector() : this("Headers", false) { }

        protected ResponseHeadersInspector(string sTitle, bool bShowBody) : base(sTitle, bShowBody) { }

        public HTTPResponseHeaders headers
        {
            get
            {
                if (!bDirty) return oHeaders;
                string sHead = HeaderText;
                try
                {
                    return (null == sHead) ? null : HTTPResponseHeaders.Parse(sHead);
                }
                catch (InvalidDataException)
                {
                    return null;
                }
            }
            set
            {
                oHeaders = value;
                Reload();
            }
        }

        public override void AssignSession(Session oS)
        {
            oSession = null;
            arrBody = (null == oS) ? null : oS.responseBodyBytes;
            headers = ((null == oS) || (null == oS.oResponse)) ? null : oS.oResponse.headers;
            bReadOnly = (null == oHeaders) || !IsEditable(oS, false);
            oSession = oS;
        }

        protected override byte[] GetHeaderBytes()
        {
            return (null == oHeaders) ? null : oHeaders.ToByteArray(true, true);
        }

        protected override bool CommitToSession()
        {
            HTTPResponseHeaders oNew = headers;
            if (null == oNew) return false;
            byte[] arrNewBody = body;
            if (arrNewBody != arrBody) FixContentLength(oNew, arrNewBody);
            oSession.oResponse.headers = oNew;
            oSession.responseBodyBytes = arrNewBody ?? new byte[0];
            return true;
        }
    }

    /// <summary>The whole response as text: status line, headers and body.</summary>
    public class ResponseRawInspector : ResponseHeadersInspector
    {
        public ResponseRawInspector() : base("Raw", true) { }
    }
}
