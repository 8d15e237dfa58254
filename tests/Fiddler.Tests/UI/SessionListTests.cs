/*
 * Checks how the session list shows sessions. It covers the columns of a session captured through
 * the proxy, row styling and hiding driven by ui-* session flags, the troubleshooting pref that
 * keeps hidden rows listed, and QuickExec selection by URL. Most sessions are built from raw bytes
 * with MakeSession and added straight to the list on the window's thread. The constructor clears
 * existing sessions, so row counts and indexes start from zero.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Fiddler;
using Xunit;

namespace Fiddler.Tests.UI
{
    [Collection("Window")]
    public class SessionListTests
    {
        private readonly WindowFixture w;

        public SessionListTests(WindowFixture w)
        {
            this.w = w;
            w.ClearSessions();
        }

        /// <summary>
        /// Reads the window's lvSessions field through the fixture on every access.
        /// </summary>
        private SessionListView List
        {
            get { return w.Field<SessionListView>("lvSessions"); }
        }

        /// <summary>
        /// The body is always the three bytes abc, which is why Content-Length is fixed at 3. Only
        /// the URL and the content type vary.
        /// </summary>
        private static Session MakeSession(string sUrl, string sContentType)
        {
            return new Session(Encoding.ASCII.GetBytes("GET " + sUrl + " HTTP/1.1\r\nHost: " + new Uri(sUrl).Authority + "\r\n\r\n"),
                Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: " + sContentType + "\r\nContent-Length: 3\r\n\r\nabc"));
        }

        [Fact]
        public void CapturedSessionIsListedWithItsColumns()
        {
            int iProxy = w.ProxyPort;
            // Connection: close in both the reply and the request lets ReadToEnd return once the
            // exchange ends.
            int iOrigin = Loopback.StartOrigin(sReq => "HTTP/1.1 200 OK\r\nContent-Type: text/plain\r\nContent-Length: 5\r\nConnection: close\r\n\r\nhello");

            string sUrl = "http://127.0.0.1:" + iOrigin + "/list/test.txt";
            using (TcpClient oClient = new TcpClient("127.0.0.1", iProxy))
            {
                byte[] arrRequest = Encoding.ASCII.GetBytes("GET " + sUrl + " HTTP/1.1\r\nHost: 127.0.0.1:" + iOrigin + "\r\nConnection: close\r\n\r\n");
                oClient.GetStream().Write(arrRequest, 0, arrRequest.Length);
                Assert.Contains("hello", new StreamReader(oClient.GetStream()).ReadToEnd());
            }

            Session oS = Array.Find(FiddlerApplication.GetAllSessions(), s => s.fullUrl == sUrl);
            Assert.NotNull(oS);
            // Waits until the row belongs to this list and shows status 200. The message "no
            // finished row" reports a timeout.
            Assert.True(w.WaitFor(v => oS.ViewItem != null && oS.ViewItem.ListView == List && oS.ViewItem.SubItems[1].Text == "200"), "no finished row");
            string[] arrCols = w.Run(v => oS.ViewItem.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(si => si.Text).ToArray());
            // The first six columns are id, result, protocol, host, path and body size (5 for
            // "hello"). Column 7 holds the content type.
            Assert.Equal(new[] { oS.id.ToString(), "200", "HTTP", "127.0.0.1:" + iOrigin, "/list/test.txt", "5" }, arrCols.Take(6));
            Assert.Equal("text/plain", arrCols[7]);
        }

        [Fact]
        public void HiddenSessionsAreNotListedAndMarkedOnesAreStyled()
        {
            Session oHidden = MakeSession("http://hidden.example/a.gif", "image/gif");
            oHidden["ui-hide"] = "rule";
            Session oMarked = MakeSession("http://marked.example/page", "text/html");
            oMarked["ui-backcolor"] = "#FF4848";
            oMarked["ui-color"] = "blue";
            oMarked["ui-bold"] = "true";
            oMarked["ui-strikeout"] = "x";
            oMarked["ui-comments"] = "look here";

            ListViewItem oRow = w.Run(v =>
            {
                List.AddSession(oHidden);
                List.AddSession(oMarked);
                // Only the marked session should produce a row. If the hidden one were listed, the
                // count would be 2 and oRow would be null.
                return List.Items.Count == 1 ? List.Items[0] : null;
            });
            Assert.NotNull(oRow);
            Assert.Same(oMarked, oRow.Tag);
            // The hex string #FF4848 must become RGB 255, 72, 72. Comparing with ToArgb ignores
            // how each Color was created.
            Assert.Equal(Color.FromArgb(0xFF, 0x48, 0x48).ToArgb(), oRow.BackColor.ToArgb());
            Assert.Equal(Color.Blue.ToArgb(), oRow.ForeColor.ToArgb());
            Assert.True(oRow.Font.Bold && oRow.Font.Strikeout && !oRow.Font.Italic);
            Assert.Equal("look here", w.Run(v => oRow.SubItems[9].Text));
            Assert.Equal(8, oRow.ImageIndex);   // "HTML"

            // a flag set later takes effect on the row's next update; ui-hide removes it
            oMarked["ui-backcolor"] = null;
            // state is assigned after both flag changes, so the update it brings sees ui-hide. The
            // row disappears asynchronously, hence WaitFor.
            oMarked["ui-hide"] = "later";
            oMarked.state = SessionStates.Aborted;
            Assert.True(w.WaitFor(v => List.Items.Count == 0));
        }

        [Fact]
        public void TroubleshootingModeListsHiddenSessionsStruckThroughWithTheReason()
        {
            Session oHidden = MakeSession("http://hidden.example/b.gif", "image/gif");
            oHidden["ui-hide"] = "Rules.HideImages";
            // The finally block removes the pref by setting it to null rather than false, so no
            // value is left behind for later tests.
            FiddlerApplication.Prefs.SetBoolPref("fiddler.filters.ephemeral.debugmode", true);
            try
            {
                ListViewItem oRow = w.Run(v => { List.AddSession(oHidden); return oHidden.ViewItem; });
                Assert.Same(oRow, w.Run(v => List.Items[0]));
                Assert.True(oRow.Font.Strikeout);
                // In this mode column 9, which showed comments in the previous test, shows the
                // ui-hide reason.
                Assert.Equal("Rules.HideImages", w.Run(v => oRow.SubItems[9].Text));
            }
            finally
            {
                FiddlerApplication.Prefs.SetStringPref("fiddler.filters.ephemeral.debugmode", null);
            }
        }

        [Fact]
        public void QuickExecSelectsSessionsByUrlText()
        {
            Session oAlpha = MakeSession("http://alpha.example/one", "text/html");
            Session oBeta = MakeSession("http://beta.example/two", "image/png");
            w.Run(v => { List.AddSession(oAlpha); List.AddSession(oBeta); });

            // A leading ? selects by URL text. BETA matching beta.example shows the match ignores
            // case. The return value is true when the command is handled.
            Assert.True((bool)w.Call("actQuickExec", "?BETA.example"));
            Assert.Equal(1, w.Run(v => List.SelectedCount));
            Assert.Same(oBeta, w.Run(v => List.SelectedItems[0].Tag));

            w.Call("actQuickExec", "?regex:^http://a.*one$");
            Assert.Same(oAlpha, w.Run(v => List.SelectedItems[0].Tag));

            // A command the method does not recognise returns false.
            Assert.False((bool)w.Call("actQuickExec", "nosuchcommand"));
        }
    }
}
