/*
 * Tests the session inspectors, the separate inspect and properties windows, the Statistics tab
 * and the Composer against the shared main window. Some sessions are built from raw bytes and
 * added both to the application and to the list view. Others are sent through the proxy to a
 * loopback origin, which records each request it receives in listOriginSaw. Select goes through
 * the inspectors' menu handler before setting the selection, and assertions then read the Raw and
 * Headers text boxes through View. The constructor clears the window's sessions, so every test
 * starts with an empty list.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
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
    /// <summary>
    /// The inspectors, the windows showing one session, the Statistics tab and the Composer.
    /// </summary>
    [Collection("Window")]
    public class InspectorTests
    {
        private readonly WindowFixture w;
        /// <summary>
        /// Handed to Loopback.StartOrigin, which records the requests the origin receives.
        /// OriginSaw reads the list under a lock.
        /// </summary>
        private readonly List<string> listOriginSaw = new List<string>();

        public InspectorTests(WindowFixture w)
        {
            this.w = w;
            w.ClearSessions();
        }

        private Session AddSession(string sUrl, string sBody)
        {
            // Content-Length is sBody.Length, which equals the byte count only because ASCII uses
            // one byte per character. For example, "hello body" gives 10.
            Session oS = new Session(Encoding.ASCII.GetBytes("GET " + sUrl + " HTTP/1.1\r\nHost: " + new Uri(sUrl).Authority + "\r\n\r\n"),
                Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: text/plain\r\nContent-Length: " + sBody.Length + "\r\n\r\n" + sBody));
            FiddlerApplication.AddSessions(new Session[] { oS });
            // Adding the session to FiddlerApplication and to lvSessions are separate steps. The
            // wait below holds until ViewItem exists, because Select sets Selected on that row.
            w.Run(v => v.lvSessions.AddSession(oS));
            Assert.True(w.WaitFor(v => null != oS.ViewItem));
            return oS;
        }

        private void Select(params Session[] arrSessions)
        {
            // Opens the inspectors through their menu handler, then clears any earlier selection
            // so that only arrSessions end up selected.
            w.Click("InspectorMenuItem_Click");
            w.Run(delegate (frmViewer v)
            {
                v.lvSessions.SelectedItems.Clear();
                foreach (Session oS in arrSessions) oS.ViewItem.Selected = true;
            });
        }

        private static TextBox View(TabControl oTabs, string sTitle)
        {
            // Each inspector tab holds its TextBox as its first control. First throws if no tab
            // has the title sTitle.
            return (TextBox)oTabs.TabPages.Cast<TabPage>().First(p => p.Text == sTitle).Controls[0];
        }

        private string OriginSaw(string sText)
        {
            // Polls up to 100 times at 100 ms intervals, which is about ten seconds. It returns
            // null on timeout, so the caller's NotNull assertion reports the failure.
            for (int i = 0; i < 100; i++, Thread.Sleep(100))
            {
                lock (listOriginSaw)
                {
                    string sFound = listOriginSaw.FirstOrDefault(s => s.Contains(sText));
                    if (null != sFound) return sFound;
                }
            }
            return null;
        }

        [Fact]
        public void InspectorsShowTheSelectedSessionReadOnly()
        {
            Session oS = AddSession("http://example.test/insp/a?x=1", "hello body");
            Select(oS);
            Assert.True(w.WaitFor(v => View(v.tabsResponse, "Raw").Text.EndsWith("hello body")));
            w.Run(delegate (frmViewer v)
            {
                Assert.Contains("GET http://example.test/insp/a?x=1 HTTP/1.1", View(v.tabsRequest, "Headers").Text);
                Assert.Contains("Host: example.test", View(v.tabsRequest, "Raw").Text);
                Assert.StartsWith("HTTP/1.1 200 OK", View(v.tabsResponse, "Headers").Text);
                Assert.DoesNotContain("hello body", View(v.tabsResponse, "Headers").Text);
                // A finished session shows a read-only Raw box and hidden tamper controls, the
                // opposite of the paused session in the next test.
                Assert.True(View(v.tabsRequest, "Raw").ReadOnly);
                Assert.False(v.pnlSessionControls.Visible);
            });
        }

        [Fact]
        public void EditOfPausedRequestIsKeptAndSent()
        {
            // Passing null leaves the origin's reply to Loopback. The final wait expects that
            // reply to end in "origin".
            int iOrigin = Loopback.StartOrigin(null, listOriginSaw);
            // The x-breakrequest flag is what the following wait relies on to bring the session
            // into HandTamperRequest.
            Session oS = FiddlerApplication.oProxy.SendRequest(new HTTPRequestHeaders("GET", "http://127.0.0.1:" + iOrigin + "/paused"),
                null, new StringDictionary { { "x-breakrequest", "test" } });
            Assert.True(w.WaitFor(v => oS.state == SessionStates.HandTamperRequest && null != oS.ViewItem));
            Select(oS);
            Assert.True(w.WaitFor(v => v.pnlSessionControls.Visible && !View(v.tabsRequest, "Raw").ReadOnly));
            w.Run(delegate (frmViewer v)
            {
                TextBox txtRaw = View(v.tabsRequest, "Raw");
                // The edit changes the path to /edited and inserts an X-Edited header before Host.
                // The two asserts check that the edit already reached oRequest before the session
                // is sent.
                txtRaw.Text = txtRaw.Text.Replace("/paused", "/edited").Replace("\r\nHost:", "\r\nX-Edited: yes\r\nHost:");
            });
            Assert.Equal("yes", oS.oRequest.headers["X-Edited"]);
            Assert.Equal("/edited", oS.oRequest.headers.RequestPath);

            // Resumes the paused session. The origin must then see the edited request line and the
            // added header.
            w.Click("btnTamperSendClient_Click");
            string sSaw = OriginSaw("X-Edited: yes");
            Assert.NotNull(sSaw);
            Assert.StartsWith("GET /edited HTTP/1.1", sSaw);
            Assert.True(w.WaitFor(v => oS.state == SessionStates.Done && View(v.tabsResponse, "Raw").Text.EndsWith("origin")));
        }

        [Fact]
        public void CopyAsImagePutsTheInspectorOnTheClipboard()
        {
            Session oS = AddSession("http://example.test/image", "pixels");
            Select(oS);
            w.Run(delegate (frmViewer v)
            {
                Clipboard.Clear();
                TabPage oPage = v.tabsResponse.SelectedTab;
                ((Inspector2)oPage.Tag).CopyAsImage(oPage);
                Assert.True(Clipboard.ContainsImage());
            });
        }

        [Fact]
        public void InspectInNewWindowAndPropertiesShowTheSession()
        {
            Session oS = AddSession("http://example.test/window", "in a window");
            // This is a session flag. The properties window is expected to list it in upper case
            // as X-TEST-FLAG.
            oS["x-test-flag"] = "seen";
            Select(oS);
            w.Click("miSessionInspect_Click");
            frmInspectSession oWindow = (frmInspectSession)w.WaitForForm(f => f is frmInspectSession);
            Assert.NotNull(oWindow);
            w.Run(delegate (frmViewer v)
            {
                Assert.Contains("#" + oS.id, oWindow.Text);
                Assert.EndsWith("in a window", View(oWindow.tabsResponse, "Raw").Text);
                oWindow.Close();
            });

            w.Click("miSessionProperties_Click");
            frmSessionProperties oProps = (frmSessionProperties)w.WaitForForm(f => f is frmSessionProperties);
            Assert.NotNull(oProps);
            w.Run(delegate (frmViewer v)
            {
                string sText = oProps.txtProperties.Text;
                // The text is copied before closing, so the window is already closed if an
                // assertion below fails.
                oProps.Close();
                Assert.Contains("SESSION ID: #" + oS.id, sText);
                Assert.Contains("URL: http://example.test/window", sText);
                Assert.Contains("SESSION STATE: Done", sText);
                // 11 is the byte length of the body "in a window".
                Assert.Contains("Response Entity Size: 11 bytes.", sText);
                Assert.Contains("X-TEST-FLAG: seen", sText);
            });
        }

        [Fact]
        public void StatisticsCountTheSelectedSessions()
        {
            Session oA = AddSession("http://example.test/s1", "12345");
            Session oB = AddSession("http://example.test/s2", "1234567890");
            Select(oA, oB);
            w.Click("StatisticsMenuItem_Click");
            // Waits until the statistics reflect both selected sessions. The body:15 check is the
            // 5-byte body plus the 10-byte body.
            Assert.True(w.WaitFor(v => v.pageStatistics.Controls[0].Text.Contains("Request Count:   2")));
            string sStats = w.Run(v => v.pageStatistics.Controls[0].Text);
            Assert.Contains("body:15)", sStats);
            Assert.Contains("Thread Count:", sStats);
        }

        [Fact]
        public void ComposerSendsARequestThroughTheProxy()
        {
            int iOrigin = Loopback.StartOrigin(null, listOriginSaw);
            // The Composer is one shared instance. Its controls are filled and executed inside Run
            // on the window's thread.
            UIComposer oComposer = UIComposer.oInstance;
            w.Run(delegate (frmViewer v)
            {
                UIComposer.LaunchComposeUI();
                Assert.Same(v.pageBuilder, v.tabsViews.SelectedTab);
                oComposer.cbxMethod.Text = "POST";
                // The URL is given without a scheme, yet the origin must still receive POST
                // /composed.
                oComposer.txtURL.Text = "127.0.0.1:" + iOrigin + "/composed";
                oComposer.txtHeaders.Text = "X-Composer: 1\r\n";
                oComposer.txtBody.Text = "a=b";
                oComposer.btnExecute.PerformClick();
            });
            string sSaw = OriginSaw("/composed");
            Assert.NotNull(sSaw);
            Assert.StartsWith("POST /composed HTTP/1.1", sSaw);
            Assert.Contains("X-Composer: 1", sSaw);
            // 3 is the length of the body a=b. Only X-Composer was typed as a header, so the
            // Composer itself must have added Content-Length.
            Assert.Contains("Content-Length: 3", sSaw);
            Assert.EndsWith("a=b", sSaw);
            Assert.True(w.WaitFor(v => FiddlerApplication.GetAllSessions().Any(s => s.fullUrl.EndsWith("/composed") && s.state == SessionStates.Done)));
        }

        [Fact]
        public void DoComposeByCloningAndDroppedSessionsFillTheComposer()
        {
            Session oS = AddSession("http://example.test/clone?q=1", "x");
            oS.oRequest.headers["X-Clone"] = "me";
            oS.requestBodyBytes = Encoding.ASCII.GetBytes("cloned body");
            UIComposer oComposer = UIComposer.oInstance;
            w.Run(delegate (frmViewer v)
            {
                // Switching to another tab first lets the next assert show that DoComposeByCloning
                // itself brings the Composer page forward.
                v.tabsViews.SelectedTab = v.pageStatistics;
                FiddlerApplication.DoComposeByCloning(oS);
                Assert.Same(v.pageBuilder, v.tabsViews.SelectedTab);
                Assert.Equal("http://example.test/clone?q=1", oComposer.txtURL.Text);
                Assert.Contains("X-Clone: me", oComposer.txtHeaders.Text);
                Assert.Equal("cloned body", oComposer.txtBody.Text);
            });

            Session oDropped = AddSession("http://example.test/dropped", "y");
            w.Run(delegate (frmViewer v)
            {
                // The session is packed under the format named typeof(Session[]).FullName.
                // pageBuilder_DragDrop is non-public, so it is invoked by reflection with txtBody
                // as the sender.
                DataObject oData = new DataObject(typeof(Session[]).FullName, new Session[] { oDropped });
                v.GetType().GetMethod("pageBuilder_DragDrop", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                    .Invoke(v, new object[] { oComposer.txtBody, new DragEventArgs(oData, 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy) });
                Assert.Equal("http://example.test/dropped", oComposer.txtURL.Text);
            });
        }
    }
}
