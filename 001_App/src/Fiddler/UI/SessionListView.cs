/*
 * Keeps one ListViewItem per Session, with the row's Tag holding the Session and Session.ViewItem
 * pointing back at the row. AddSession may be called from any thread; it hops to the UI thread,
 * builds the row through the static UpdateSessionViewItem and subscribes to the session's
 * OnStateChanged. Each state change is posted back to the UI thread, where the row is redrawn, or
 * removed once the session is flagged ui-hide outside troubleshooting mode. An Application.Idle
 * handler shows the EmptyText label while there are no rows, and Dispose unhooks it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Fiddler
{
    /// <summary>
    /// The session list of the main window: one row per Session, columns as the designer declares them
    /// (#, Result, Protocol, Host, URL, Body, Caching, Content-Type, Process, Comments, Custom).
    /// </summary>
    public class SessionListView : ListView
    {
        /// <summary>
        /// Matches the eleven columns listed above; UpdateSessionViewItem pads every row to this
        /// many subitems before writing to them by SessionColumns index.
        /// </summary>
        private const int COL_COUNT = 11;
        private readonly Label lblEmpty = new Label();

        /// <summary>
        /// Raised on Alt+Enter: show the properties of the selected session(s).
        /// </summary>
        public event EventHandler ItemShowProperties;

        /// <summary>
        /// Scroll to each new row as it is added.
        /// </summary>
        public bool AutoScrollNewItems = true;

        public SessionListView()
        {
            lblEmpty.AutoSize = true;
            // A disabled Label is drawn in the system's greyed text colour, which sets the
            // empty-list hint apart from row text.
            lblEmpty.Enabled = false;
            lblEmpty.Location = new Point(20, 30);
            this.Controls.Add(lblEmpty);
            // Application.Idle is static and keeps this control referenced until Dispose removes
            // the handler.
            Application.Idle += OnIdle;
        }

        /// <summary>
        /// Text shown while the list holds no rows.
        /// </summary>
        public string EmptyText
        {
            get { return lblEmpty.Text; }
            set { lblEmpty.Text = value; }
        }

        public int SelectedCount
        {
            get { return SelectedIndices.Count; }
        }

        public int TotalItemCount()
        {
            return Items.Count;
        }

        /// <summary>
        /// Columns whose values are numbers (#, Result, Body).
        /// </summary>
        public static bool IsControlCol(int iColumn)
        {
            return ((int)SessionColumns.ID == iColumn) || ((int)SessionColumns.Result == iColumn) || ((int)SessionColumns.ResponseLength == iColumn);
        }

        /// <summary>
        /// Index of the column under the point (client coordinates); -1 when none.
        /// </summary>
        public int GetSubItemIndexFromPoint(Point ptClient)
        {
            ListViewHitTestInfo oHit = HitTest(ptClient);
            // A point below the last row or outside any column hits no item or subitem.
            if ((null == oHit.Item) || (null == oHit.SubItem))
            {
                return -1;
            }
            return oHit.Item.SubItems.IndexOf(oHit.SubItem);
        }

        /// <summary>
        /// Adds the row of a session (from any thread); sessions flagged ui-hide are not listed, unless
        /// troubleshooting mode is on. The row follows the session's state changes from then on.
        /// </summary>
        public void AddSession(Session oSession)
        {
            if (InvokeRequired)
            {
                // BeginInvoke only queues the call, so the row may not exist yet when this
                // returns.
                BeginInvoke(new Action<Session>(AddSession), oSession);
                return;
            }
            // A session already listed here is not added a second time.
            if (IsHidden(oSession) || ((null != oSession.ViewItem) && (this == oSession.ViewItem.ListView)))
            {
                return;
            }
            ListViewItem oLVI = new ListViewItem(oSession.id.ToString());
            oLVI.Tag = oSession;
            oSession.ViewItem = oLVI;
            // subscribe first: a state change while the row is built (e.g. a request answered at once) is not missed
            oSession.OnStateChanged -= OnSessionStateChanged;
            // Removing first ensures that a session listed before ends up with exactly one
            // handler, not two.
            oSession.OnStateChanged += OnSessionStateChanged;
            UpdateSessionViewItem(oSession, oLVI);
            Items.Add(oLVI);
            if (AutoScrollNewItems)
            {
                oLVI.EnsureVisible();
            }
        }

        private void OnSessionStateChanged(object sender, StateChangeEventArgs e)
        {
            Session oSession = sender as Session;
            // BeginInvoke needs a window handle, so state changes raised before the handle exists
            // or after disposal are dropped.
            if ((null == oSession) || IsDisposed || !IsHandleCreated)
            {
                return;
            }
            BeginInvoke(new MethodInvoker(delegate
            {
                ListViewItem oLVI = oSession.ViewItem;
                // By the time this runs, the row may have been removed or the session may have
                // moved to another list.
                if ((null == oLVI) || (this != oLVI.ListView))
                {
                    return;
                }
                if (IsHidden(oSession))
                {
                    Items.Remove(oLVI);
                    return;
                }
                UpdateSessionViewItem(oSession, oLVI);
            }));
        }

        /// <summary>
        /// Whether the session is left out of the list: flagged ui-hide while troubleshooting mode (which lists
        /// such sessions struck through, the reason in Comments) is off.
        /// </summary>
        private static bool IsHidden(Session oSession)
        {
            // The pref is read on every call, so turning troubleshooting mode on or off affects
            // rows added or refreshed after that.
            return (null != oSession["ui-hide"]) && !FiddlerApplication.Prefs.GetBoolPref("fiddler.filters.ephemeral.debugmode", false);
        }

        /// <summary>
        /// Writes the columns, icon, colours and font style of a session's row.
        /// </summary>
        public static void UpdateSessionViewItem(Session oSession, ListViewItem oLVI)
        {
            if ((null == oSession) || (null == oLVI))
            {
                return;
            }
            // Rows built elsewhere may have fewer subitems; padding keeps the index writes below
            // in range.
            while (oLVI.SubItems.Count < COL_COUNT)
            {
                oLVI.SubItems.Add(string.Empty);
            }
            bool bTunnel = "CONNECT".Equals(oSession.RequestMethod, StringComparison.OrdinalIgnoreCase);
            bool bResponse = (null != oSession.oResponse) && (null != oSession.oResponse.headers);
            string sURL = oSession.fullUrl ?? string.Empty;
            int ixScheme = sURL.IndexOf("://", StringComparison.Ordinal);

            oLVI.SubItems[(int)SessionColumns.ID].Text = oSession.id.ToString();
            oLVI.SubItems[(int)SessionColumns.Result].Text = (oSession.responseCode > 0) ? oSession.responseCode.ToString() : "-";
            oLVI.SubItems[(int)SessionColumns.Protocol].Text = (bTunnel || (ixScheme < 0)) ? "HTTP" : sURL.Substring(0, ixScheme).ToUpperInvariant();
            oLVI.SubItems[(int)SessionColumns.Host].Text = bTunnel ? "Tunnel to" : oSession.host;
            // For CONNECT, the request path holds the tunnel target, which takes the place of a
            // path and query.
            oLVI.SubItems[(int)SessionColumns.URLPath].Text = bTunnel ? oSession.oRequest.headers.RequestPath : oSession.PathAndQuery;
            // "-1" marks a session that has no response body array yet.
            oLVI.SubItems[(int)SessionColumns.ResponseLength].Text = (null == oSession.responseBodyBytes) ? "-1" : oSession.responseBodyBytes.Length.ToString();
            // With Cache-Control "max-age=60" and no Expires header the cell reads "max-age=60";
            // with both headers it reads "max-age=60; " followed by the Expires value.
            oLVI.SubItems[(int)SessionColumns.Expiration].Text = bResponse ? JoinNonEmpty(oSession.oResponse["Cache-Control"], oSession.oResponse["Expires"] ?? string.Empty) : string.Empty;
            oLVI.SubItems[(int)SessionColumns.ContentType].Text = bResponse ? oSession.oResponse["Content-Type"] : string.Empty;
            oLVI.SubItems[(int)SessionColumns.Process].Text = oSession.LocalProcess ?? string.Empty;
            // The ui-hide reason wins over ui-comments, so troubleshooting mode shows why the row
            // would be hidden.
            oLVI.SubItems[(int)SessionColumns.Comments].Text = oSession["ui-hide"] ?? oSession["ui-comments"] ?? string.Empty;
            oLVI.SubItems[(int)SessionColumns.Custom].Text = oSession["ui-customcolumn"] ?? string.Empty;

            oLVI.ImageIndex = GetImageIndex(oSession, bTunnel, bResponse);

            string sColor = oSession["ui-backcolor"];
            oLVI.BackColor = String.IsNullOrEmpty(sColor) ? SystemColors.Window : ParseColor(sColor, SystemColors.Window);
            sColor = oSession["ui-color"];
            // Aborted sessions and status codes of 400 or more default to red, and tunnels to
            // grey; ui-color overrides both when it parses.
            Color clrDefault = ((oSession.state == SessionStates.Aborted) || (oSession.responseCode >= 400)) ? Color.Red : (bTunnel ? Color.Gray : SystemColors.WindowText);
            oLVI.ForeColor = String.IsNullOrEmpty(sColor) ? clrDefault : ParseColor(sColor, clrDefault);

            FontStyle oStyle = FontStyle.Regular;
            if (null != oSession["ui-bold"]) oStyle |= FontStyle.Bold;
            if (null != oSession["ui-italic"]) oStyle |= FontStyle.Italic;
            if ((null != oSession["ui-strikeout"]) || (null != oSession["ui-hide"])) oStyle |= FontStyle.Strikeout;
            // A new Font is made only when the style actually changes, not on every refresh.
            if (oLVI.Font.Style != oStyle)
            {
                oLVI.Font = new Font(oLVI.Font, oStyle);
            }
        }

        private static string JoinNonEmpty(string s1, string s2)
        {
            if (String.IsNullOrEmpty(s1)) return s2;
            return String.IsNullOrEmpty(s2) ? s1 : s1 + "; " + s2;
        }

        private static Color ParseColor(string sColor, Color clrDefault)
        {
            try
            {
                // Accepts forms such as "#FF8800" or "red"; anything that throws falls back to the
                // default colour.
                return ColorTranslator.FromHtml(sColor.Trim());
            }
            catch (Exception)
            {
                return clrDefault;
            }
        }

        /// <summary>
        /// Index into imglSessionIcons (keys set by the designer).
        /// </summary>
        private static int GetImageIndex(Session oSession, bool bTunnel, bool bResponse)
        {
            // The order of the checks matters: breakpoint and abort states come first, then
            // progress, then status code, then content type. A 404 HTML page gets Error (12), not
            // the HTML icon, and "application/xhtml+xml" matches the "xml" test before the "html"
            // one.
            switch (oSession.state)
            {
                case SessionStates.HandTamperRequest: return 1;     // SendBP
                case SessionStates.HandTamperResponse: return 3;    // ReceiveBP
                case SessionStates.Aborted: return 14;              // abort
            }
            // Depends on the numeric order of the SessionStates values: states before
            // ReadingResponse are still sending, and states before Done are still receiving.
            if (oSession.state < SessionStates.ReadingResponse) return 0;   // Send
            if (oSession.state < SessionStates.Done) return 2;              // Receive
            if (bTunnel) return 13;                                         // Secure
            int iCode = oSession.responseCode;
            if (304 == iCode) return 11;                                    // Cache
            if ((401 == iCode) || (407 == iCode)) return 15;                // Auth
            if ((iCode >= 400) || (iCode < 100)) return 12;                 // Error
            if (Utilities.IsRedirectStatus(iCode)) return 10;               // Redir
            if (206 == iCode) return 37;                                    // http206
            if ("HEAD".Equals(oSession.RequestMethod, StringComparison.OrdinalIgnoreCase)) return 16;
            string sType = bResponse ? (oSession.oResponse.MIMEType ?? string.Empty).ToLowerInvariant() : string.Empty;
            if (sType.StartsWith("image/")) return 5;
            if (sType.Contains("json")) return 33;
            if (sType.Contains("script")) return 6;
            if (sType.Contains("xml")) return 7;
            if (sType.Contains("html")) return 8;
            if (sType.Contains("css")) return 9;
            if (sType.StartsWith("video/")) return 27;
            if (sType.StartsWith("audio/")) return 28;
            if (sType.Contains("font")) return 29;
            if (sType.Contains("flash")) return 30;
            if ("POST".Equals(oSession.RequestMethod, StringComparison.OrdinalIgnoreCase)) return 32;
            return 4;                                                       // Doc
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Alt && (Keys.Enter == e.KeyCode))
            {
                // SuppressKeyPress stops the Enter from also reaching the ListView's default key
                // handling.
                e.Handled = e.SuppressKeyPress = true;
                if (null != ItemShowProperties) ItemShowProperties(this, EventArgs.Empty);
                return;
            }
            base.OnKeyDown(e);
        }

        private void OnIdle(object sender, EventArgs e)
        {
            // Idle fires after each batch of messages, so the label follows adds and removals
            // without hooking every change.
            bool bEmpty = (0 == Items.Count);
            if (lblEmpty.Visible != bEmpty)
            {
                lblEmpty.Visible = bEmpty;
                // Brought to the front so the label stays visible over the list's own drawing.
                lblEmpty.BringToFront();
            }
        }

        protected override void Dispose(bool disposing)
        {
            Application.Idle -= OnIdle;
            base.Dispose(disposing);
        }
    }
}
