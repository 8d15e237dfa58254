/*
 * Drives the main window, frmViewer, through its own menu items, handlers and dialogs, and checks
 * the sessions, files, clipboard, preferences and log lines that result. Each test starts with an
 * empty session list and its own temporary folder, which also serves as the desktop folder and the
 * start folder of the file dialogs. Dispose removes that folder. Actions that open a modal dialog
 * are started with Begin, which returns an event, so the test thread can find the dialog by title,
 * fill it in and click its accept button before waiting for the action to finish. Tests in the
 * "Window" collection share one window, and xUnit does not run a collection's tests in parallel.
 */
using System;
using System.Collections.Specialized;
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
    /// <summary>
    /// The main window's File, Edit, Rules and View commands, the session context menu, Help links and the
    /// status bar, driven through frmViewer's own menu items and handlers. File dialogs are answered as a user
    /// would: the file name typed into Mono's dialog, then its Open/Save button.
    /// </summary>
    [Collection("Window")]
    public class ActionsTests : IDisposable
    {
        private readonly WindowFixture w;
        /// <summary>
        /// A new GUID per test instance keeps each test's files apart; the folder and its contents
        /// are deleted in Dispose.
        /// </summary>
        private readonly string sDir = Path.Combine(Path.GetTempPath(), "FiddlerActions-" + Guid.NewGuid().ToString("N"));

        public ActionsTests(WindowFixture w)
        {
            this.w = w;
            // Clears whatever earlier tests left, so list assertions see only this test's
            // sessions.
            w.ClearSessions();
            Directory.CreateDirectory(sDir);
            Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", sDir);    // the desktop, where repaired archives go
            // The chained assignment sets the same start folder on all three file dialogs.
            w.Run(v => v.SaveFileDialog.InitialDirectory = v.SaveArchiveDialog.InitialDirectory = v.OpenArchiveDialog.InitialDirectory = sDir);
        }

        public void Dispose()
        {
            Directory.Delete(sDir, true);
        }

        /// <summary>
        /// Builds a finished session from raw text. The Host header comes from the URL's authority,
        /// and the response is a 200 text/plain whose Content-Length is sBody.Length: "first" gives
        /// Content-Length: 5. sHeaders must end each header with CRLF, because it goes just before
        /// the blank line. The session is added to the application and to the list view, so it also
        /// gets a ViewItem.
        /// </summary>
        private Session Add(string sUrl, string sBody = "body", string sMethod = "GET", string sHeaders = "")
        {
            Session oS = new Session(Encoding.ASCII.GetBytes(sMethod + " " + sUrl + " HTTP/1.1\r\nHost: " + new Uri(sUrl).Authority + "\r\n" + sHeaders + "\r\n"),
                Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: text/plain\r\nContent-Length: " + sBody.Length + "\r\n\r\n" + sBody));
            FiddlerApplication.AddSessions(new[] { oS });
            w.Run(v => v.lvSessions.AddSession(oS));
            return oS;
        }

        /// <summary>
        /// Clears the selection, then selects each given session's row; each session needs a
        /// ViewItem, so it must already be listed.
        /// </summary>
        private void Select(params Session[] arrSessions)
        {
            w.Run(delegate (frmViewer v)
            {
                v.lvSessions.SelectedItems.Clear();
                foreach (Session oS in arrSessions) oS.ViewItem.Selected = true;
            });
        }

        private Session[] Selected()
        {
            return w.Run(v => v.GetSelectedSessions());
        }

        /// <summary>
        /// The x-breakrequest flag makes the session stop at HandTamperRequest. The wait also
        /// requires a ViewItem, so callers can select the row at once.
        /// </summary>
        private Session SendPaused(string sUrl)
        {
            Session oS = FiddlerApplication.oProxy.SendRequest(new HTTPRequestHeaders("GET", sUrl), null, new StringDictionary { { "x-breakrequest", "test" } });
            Assert.True(w.WaitFor(v => oS.state == SessionStates.HandTamperRequest && null != oS.ViewItem));
            return oS;
        }

        /// <summary>
        /// Selects the single session and runs the handler that opens it for inspection, which
        /// brings up the tamper controls used after a breakpoint.
        /// </summary>
        private void Inspect(Session oS)
        {
            Select(oS);
            w.Click("OnSessionActionClick");
        }

        private string[] ListedUrls()
        {
            return w.Run(v => v.GetAllSessions().Select(s => s.fullUrl).ToArray());
        }

        /// <summary>
        /// The event is set in finally, so a waiting test wakes even when the action throws; a
        /// failure then shows up in the test's own assertions.
        /// </summary>
        private ManualResetEvent Begin(Action<frmViewer> oAction)
        {
            ManualResetEvent oDone = new ManualResetEvent(false);
            w.BeginRun(v => { try { oAction(v); } finally { oDone.Set(); } });
            return oDone;
        }

        /// <summary>
        /// Waits for the dialog with this title to be visible, then types sFileNames into its first
        /// editable plain ComboBox and presses its AcceptButton. The exact type check skips derived
        /// combo classes. Several files are given as quoted paths separated by spaces. BeginRun is
        /// used so the test does not wait for the dialog to close.
        /// </summary>
        private void AnswerFileDialog(string sTitle, string sFileNames)
        {
            Form oDialog = w.WaitForForm(f => f.Text == sTitle);
            Assert.True(w.WaitFor(v => oDialog.Visible));
            w.BeginRun(delegate (frmViewer v)
            {
                oDialog.Controls.OfType<ComboBox>().First(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle != ComboBoxStyle.DropDownList).Text = sFileNames;
                oDialog.AcceptButton.PerformClick();
            });
        }

        /// <summary>
        /// Clicks the menu item, answers the save dialog with a path in the test folder, and
        /// returns the saved file's bytes. The default title is the plain save dialog's; archive
        /// saves pass the archive dialog's title.
        /// </summary>
        private byte[] SaveVia(Func<frmViewer, MenuItem> oItem, string sName, string sTitle = "保存到...")
        {
            string sFile = Path.Combine(sDir, sName);
            ManualResetEvent oDone = Begin(v => oItem(v).PerformClick());
            AnswerFileDialog(sTitle, sFile);
            Assert.True(oDone.WaitOne(10000));
            return File.ReadAllBytes(sFile);
        }

        /// <summary>
        /// "&amp;" is removed before comparing, because in WinForms button text it only marks the
        /// access key.
        /// </summary>
        private void ClickButton(Form oForm, string sText)
        {
            Assert.True(w.WaitFor(v => oForm.Visible));
            w.BeginRun(v => oForm.Controls.OfType<Button>().First(b => b.Text.Replace("&", "") == sText).PerformClick());
        }

        [Fact]
        public void FileLoadsSeveralArchivesAndReopensOneFromRecents()
        {
            string sOne = Path.Combine(sDir, "one.saz"), sTwo = Path.Combine(sDir, "two.saz");
            // Add also lists these sessions, which is why the list is cleared before loading the
            // archives back.
            Assert.True(Utilities.WriteSessionArchive(sOne, new[] { Add("http://one.test/a"), Add("http://one.test/b") }));
            Assert.True(Utilities.WriteSessionArchive(sTwo, new[] { Add("http://two.test/c") }));
            w.ClearSessions();

            ManualResetEvent oDone = Begin(v => v.LoadArchiveMenuItem.PerformClick());
            AnswerFileDialog("加载会话存档", "\"" + sOne + "\" \"" + sTwo + "\"");
            Assert.True(oDone.WaitOne(10000));
            // OrderBy makes the check independent of the order in which the two archives were
            // loaded.
            Assert.Equal(new[] { "http://one.test/a", "http://one.test/b", "http://two.test/c" }, ListedUrls().OrderBy(s => s));
            RecentFileList oRecents = w.Field<RecentFileList>("m_SessionArchiveRecents");
            // Loading both puts both paths at the front of the recent list; only the first two are
            // compared, in sorted order.
            Assert.Equal(new[] { sOne, sTwo }, oRecents.GetRecentsArray().Take(2).OrderBy(s => s));

            w.ClearSessions();
            // The popup handler rebuilds the recent-archive items. The item whose Tag is the
            // second path is then clicked to reload just that archive.
            w.Click("RecentArchivesMenu_Popup");
            w.Run(v => v.RecentArchivesMenu.MenuItems.Cast<MenuItem>().First(m => sTwo.Equals(m.Tag)).PerformClick());
            Assert.Equal(new[] { "http://two.test/c" }, ListedUrls());
        }

        [Fact]
        public void RecentArchivesRemoveAMissingOnePruneAndClear()
        {
            string sKept = Path.Combine(sDir, "kept.saz"), sGone = Path.Combine(sDir, "gone.saz"), sOld = Path.Combine(sDir, "old.saz");
            Assert.True(Utilities.WriteSessionArchive(sKept, new[] { Add("http://kept.test/") }));
            RecentFileList oRecents = w.Field<RecentFileList>("m_SessionArchiveRecents");
            // Added in the order old, gone, kept; the list keeps the newest first, so it reads
            // kept, gone, old.
            w.Run(v => { oRecents.ClearList(); oRecents.AddToList(sOld); oRecents.AddToList(sGone); oRecents.AddToList(sKept); });

            // A missing archive: the code asks whether to drop it from the list
            ManualResetEvent oDone = Begin(v => v.OpenRecentArchive(sGone));
            // "Yes" drops the missing path, leaving kept and old, as the next assertion shows.
            ClickButton(w.WaitForForm(f => f.Text == "File not found"), "Yes");
            Assert.True(oDone.WaitOne(10000));
            Assert.Equal(new[] { sKept, sOld }, w.Run(v => oRecents.GetRecentsArray()));

            // old.saz was never written, so only the existing archive survives the prune.
            w.Click("DeleteOldArchivesMenuItem_Click");  // prune
            Assert.Equal(new[] { sKept }, w.Run(v => oRecents.GetRecentsArray()));
            w.Click("ClearRecentArchivesMenuItem_Click");  // clear
            Assert.Empty(w.Run(v => oRecents.GetRecentsArray()));
            w.Click("RecentArchivesMenu_Popup");
            // An empty recent list shows the single "<None>" item when the menu pops up.
            Assert.Equal("<None>", w.Run(v => v.RecentArchivesMenu.MenuItems[0].Text));
        }

        [Fact]
        public void RepairRecoversTheSessionsOfADamagedArchive()
        {
            string sSaz = Path.Combine(sDir, "whole.saz"), sDamaged = Path.Combine(sDir, "damaged.saz");
            Assert.True(Utilities.WriteSessionArchive(sSaz, new[] { Add("http://repair.test/1", "first"), Add("http://repair.test/2", "second") }));
            byte[] arrZip = File.ReadAllBytes(sSaz);
            // Offset of the first match of this four-byte sequence, used as the end of the cut-off
            // range below.
            int ixDirectory = Utilities.IndexOfSequence(new byte[] { 0x50, 0x4b, 0x01, 0x02 }, arrZip, 0);
            // Offset just past the entry name "raw/02_m.xml", which is 12 characters long.
            int ixLast = Utilities.IndexOfSequence(Encoding.ASCII.GetBytes("raw/02_m.xml"), arrZip, 0) + 12;
            // cut in the middle of the last entry: it and the central directory are lost
            File.WriteAllBytes(sDamaged, arrZip.Take(ixLast + (ixDirectory - ixLast) / 2).ToArray());
            w.ClearSessions();

            // A normal load of the cut file fails. The repair succeeds and writes a "_REPAIRED"
            // copy to the desktop folder, which is the test folder here.
            Assert.False((bool)w.Call("actLoadSessionArchive", sDamaged));
            Assert.True((bool)w.Call("RepairArchive", sDamaged));
            Assert.True(File.Exists(Path.Combine(sDir, "damaged_REPAIRED.saz")));
            Assert.Equal(new[] { "http://repair.test/1" }, ListedUrls());
            // Only the first session comes back; the log line names the entry that was skipped.
            Assert.Contains(FiddlerApplication.Log.GetLines(), s => s.Contains("Passed over raw/02"));
        }

        /// <summary>
        /// Waits for a visible frmPrompt, types the text and presses OK. Callers have already
        /// started the action that opens the prompt through Begin or BeginRun.
        /// </summary>
        private void AnswerPrompt(string sText)
        {
            frmPrompt oPrompt = (frmPrompt)w.WaitForForm(f => f is frmPrompt && f.Visible);
            Assert.NotNull(oPrompt);
            w.Run(v => { oPrompt.txtUserInput.Text = sText; oPrompt.btnOK.PerformClick(); });
        }

        [Fact]
        public void PasswordProtectedArchiveIsEncryptedAndLoadsOnlyWithItsPassword()
        {
            Add("http://secret.test/a", "hidden");
            string sFile = Path.Combine(sDir, "locked.saz");
            // FileDialog.FilterIndex is one-based, so 2 picks the second file type, the
            // password-protected archive.
            w.Run(v => v.SaveArchiveDialog.FilterIndex = 2);    // the type "密码保护 SAZ"
            try
            {
                ManualResetEvent oDone = Begin(v => v.SaveAllSessionsMenuItem.PerformClick());
                AnswerFileDialog("保存会话存档", sFile);
                // The password prompt appears after the file dialog closes, and before the save
                // completes.
                AnswerPrompt("s3cret");
                Assert.True(oDone.WaitOne(10000));
            }
            finally
            {
                // Restores the plain archive type for later saves, even if the save above failed.
                w.Run(v => v.SaveArchiveDialog.FilterIndex = 1);
            }
            using (ICSharpCode.SharpZipLib.Zip.ZipFile oZip = new ICSharpCode.SharpZipLib.Zip.ZipFile(sFile))
            {
                // SharpZipLib reads the file independently of the application, and every entry
                // must be encrypted.
                Assert.All(oZip.Cast<ICSharpCode.SharpZipLib.Zip.ZipEntry>(), e => Assert.True(e.IsCrypted));
            }
            w.ClearSessions();

            ManualResetEvent oLoaded = Begin(v => v.OpenRecentArchive(sFile));
            // Opening the archive asks for its password; the right one loads its single session.
            AnswerPrompt("s3cret");
            Assert.True(oLoaded.WaitOne(10000));
            Assert.Equal(new[] { "http://secret.test/a" }, ListedUrls());

            w.ClearSessions();
            oLoaded = Begin(v => v.OpenRecentArchive(sFile));
            // With the wrong password nothing loads. The Begin event is still set, because the
            // action ends normally after logging the failure.
            AnswerPrompt("wrong");
            Assert.True(oLoaded.WaitOne(10000));
            Assert.Empty(ListedUrls());
            Assert.Contains(FiddlerApplication.Log.GetLines(), s => s.Contains("Load Failed: '" + sFile + "' could not be read as a Session Archive."));
        }

        [Fact]
        public void SaveSessionsAsArchiveTextAndBodies()
        {
            Session oPost = Add("http://save.test/form", "reply", "POST");
            oPost.requestBodyBytes = Encoding.ASCII.GetBytes("a=1");
            Add("http://save.test/other");
            // Only the POST is selected; the "selected" save commands below act on it alone.
            Select(oPost);

            SaveVia(v => v.SaveAllSessionsMenuItem, "all.saz", "保存会话存档");
            // Save all writes both sessions, whatever is selected.
            Assert.Equal(2, Utilities.ReadSessionArchive(Path.Combine(sDir, "all.saz")).Length);
            SaveVia(v => v.SaveSelectedAsZipMenuItem, "sel.saz", "保存会话存档");
            Assert.Equal("http://save.test/form", Utilities.ReadSessionArchive(Path.Combine(sDir, "sel.saz")).Single().fullUrl);

            string sText = Encoding.ASCII.GetString(SaveVia(v => v.SaveSelectedAsTextMenuItem, "s.txt"));
            Assert.StartsWith("POST http://save.test/form HTTP/1.1\r\n", sText);
            // The request body "a=1" is followed at once by the response's status line.
            Assert.Contains("a=1\r\nHTTP/1.1 200 OK\r\n", sText);
            Assert.EndsWith("reply", sText);
            string sHeaders = Encoding.ASCII.GetString(SaveVia(v => v.SaveSelectedHeadersAsTextMenuItem, "h.txt"));
            // A header-only save keeps the response's Content-Length for "reply" (5) but not the
            // body itself.
            Assert.Contains("Content-Length: 5", sHeaders);
            Assert.DoesNotContain("reply", sHeaders);
            Assert.EndsWith("a=1", Encoding.ASCII.GetString(SaveVia(v => v.SaveAllRequestsMenuItem, "req.txt")));
            Assert.StartsWith("HTTP/1.1 200 OK", Encoding.ASCII.GetString(SaveVia(v => v.SaveAllResponsesMenuItem, "resp.txt")));
            Assert.Equal("a=1", Encoding.ASCII.GetString(SaveVia(v => v.SaveRequestBodyMenuItem, "reqbody")));
            Assert.Equal("reply", Encoding.ASCII.GetString(SaveVia(v => v.SaveResponseBodyMenuItem, "respbody")));
        }

        [Fact]
        public void EditCopyCommandsPutTheSelectionOnTheClipboard()
        {
            Session oOne = Add("http://copy.test/one", "first"), oTwo = Add("http://copy.test/two", "second");
            Select(oOne, oTwo);
            // Clears the clipboard, clicks the item and reads the text in one call, so each check
            // sees only that command's output.
            Func<Func<frmViewer, MenuItem>, string> Copy = oItem => w.Run(v => { Clipboard.Clear(); oItem(v).PerformClick(); return Clipboard.GetText(); });

            Assert.Equal("http://copy.test/one\r\nhttp://copy.test/two\r\n", Copy(v => v.CopyUrlMenuItem));
            Assert.StartsWith("GET http://copy.test/one\r\n200 OK (text/plain)\r\n", Copy(v => v.CopyBriefSummaryMenuItem));
            // The full summary is tab-separated; 6 is the response length for the body "second".
            Assert.Contains("\t200\tHTTP\tcopy.test\t/two\t6\t", Copy(v => v.CopyFullSummaryMenuItem));
            string sHeaders = Copy(v => v.CopyHeadersMenuItem);
            Assert.Contains("Content-Type: text/plain", sHeaders);
            Assert.DoesNotContain("first", sHeaders);
            string sSessions = Copy(v => v.CopySessionMenuItem);
            Assert.Contains("\r\n\r\nfirst", sSessions);
            Assert.Contains("\r\n\r\nsecond", sSessions);
            // One data URI per selected session, joined by Environment.NewLine, with no trailing
            // newline.
            Assert.Equal("data:text/plain;base64,Zmlyc3Q=" + Environment.NewLine + "data:text/plain;base64,c2Vjb25k", Copy(v => v.CopyResponseUriMenuItem));
            // lastContextPoint is set to a screen point two pixels inside column 3 of the first
            // row, so the copy-column command takes that column, here the host, from each selected
            // row.
            w.Run(v => v.lastContextPoint = v.lvSessions.PointToScreen(oOne.ViewItem.SubItems[3].Bounds.Location + new System.Drawing.Size(2, 2)));
            Assert.Equal("copy.test" + Environment.NewLine + "copy.test" + Environment.NewLine, Copy(v => v.CopyColumnsMenuItem));
        }

        [Fact]
        public void EditRemoveUndeleteKeepMarkedAndSelectAll()
        {
            Session oA = Add("http://rm.test/a"), oB = Add("http://rm.test/b"), oC = Add("http://rm.test/c");
            Select(oA);
            // The removed sessions leave the list and the application's session set; Undelete
            // below brings them back.
            object oRemoved = w.Run(v => { v.RemoveSelectedSessionsMenuItem.PerformClick(); return v.m_SessionHistoryList.Target; });   // held: Undelete works while memory allows
            Assert.Equal(new[] { "http://rm.test/b", "http://rm.test/c" }, ListedUrls());
            Assert.DoesNotContain(oA, FiddlerApplication.GetAllSessions());
            w.Run(v => v.UndeleteMenuItem.PerformClick());
            Assert.Contains(oA, FiddlerApplication.GetAllSessions());

            Select(oA);
            // Ctrl+1 is sent straight to the list's key handler and marks the selected session
            // red.
            w.Call("lvSessions_KeyDown", null, new KeyEventArgs(Keys.Control | Keys.D1));
            Assert.Equal("Red", oA["ui-color"]);
            // With KeepMarked on, Remove All keeps the red-marked session. The pref is turned off
            // right after, so later removals behave normally.
            FiddlerApplication.Prefs.SetBoolPref("fiddler.ui.CtrlX.KeepMarked", true);
            oRemoved = w.Run(v => { v.RemoveAllSessionsMenuItem.PerformClick(); return v.m_SessionHistoryList.Target; });
            FiddlerApplication.Prefs.SetBoolPref("fiddler.ui.CtrlX.KeepMarked", false);
            Assert.Equal(new[] { "http://rm.test/a" }, ListedUrls());

            w.Run(v => v.UndeleteMenuItem.PerformClick());
            Select(oB);
            // After Undelete restores a, b and c, removing the unselected sessions leaves only b.
            oRemoved = w.Run(v => { v.RemoveDeselectSessionsMenuItem.PerformClick(); return v.m_SessionHistoryList.Target; });
            Assert.Equal(new[] { "http://rm.test/b" }, ListedUrls());
            w.Run(v => v.UndeleteMenuItem.PerformClick());
            // Undelete brings the other two back, so Select All selects all three.
            w.Run(v => v.SelectAllMenuItem.PerformClick());
            Assert.Equal(3, w.Run(v => v.lvSessions.SelectedCount));
            // Keeps the object returned by the last removal reachable until this point.
            GC.KeepAlive(oRemoved);
        }

        [Fact]
        public void EditMarkStrikeoutCommentUnlockAndPaste()
        {
            Session oS = Add("http://mark.test/");
            Select(oS);
            w.Run(v => v.miHighlightBlue.PerformClick());
            Assert.Equal("Blue", oS["ui-color"]);
            w.Run(v => v.MarkStrikethroughMenuItem.PerformClick());
            Assert.NotNull(oS["ui-strikeout"]);
            // The context-menu strikeout item toggles off the mark set by the main-menu item.
            w.Run(v => v.ContextMarkStrikethroughMenuItem.PerformClick());
            Assert.Null(oS["ui-strikeout"]);
            // The comment command opens a modal prompt, so it is started without waiting and the
            // prompt is answered from here.
            w.BeginRun(v => v.miSessionComment.PerformClick());
            frmPrompt oPrompt = (frmPrompt)w.WaitForForm(f => f is frmPrompt && f.Visible);
            w.Run(v => { oPrompt.txtUserInput.Text = "a note"; oPrompt.btnOK.PerformClick(); });
            // The comment is stored in the session and shown in column 9 of its row.
            Assert.True(w.WaitFor(v => "a note" == oS["ui-comments"] && "a note" == oS.ViewItem.SubItems[9].Text));
            w.Run(v => v.UnlockEditMenuItem.PerformClick());
            Assert.NotNull(oS["x-Unlocked"]);

            // A request and its response as one block of text; pasting it adds a new session at
            // the end of the list.
            w.Run(v => Clipboard.SetText("POST http://paste.test/x HTTP/1.1\r\nHost: paste.test\r\n\r\nHTTP/1.1 201 Created\r\nContent-Length: 0\r\n\r\n"));
            w.Run(v => v.PasteToSessionMenuItem.PerformClick());
            Session oPasted = w.Run(v => v.GetAllSessions().Last());
            Assert.Equal("http://paste.test/x", oPasted.fullUrl);
            Assert.Equal(201, oPasted.responseCode);
            Assert.Contains(oPasted, FiddlerApplication.GetAllSessions());
        }

        [Fact]
        public void BreakpointedRequestIsResumedByTheTamperButtons()
        {
            int iOrigin = Loopback.StartOrigin();
            // The menu item switches on the break-on-request pref, checked on the next line.
            w.Run(v => v.miRulesBreakAtRequest.PerformClick());
            Assert.True(FiddlerApplication.Prefs.GetBoolPref("fiddler.ui.ephemeral.rules.breakonrequest", false));
            string sReply = null;
            // The client runs on its own thread, because its ReadToEnd blocks until the held
            // session is sent on and the proxy closes the connection.
            Thread oClient = new Thread(delegate ()
            {
                using (TcpClient oConn = new TcpClient("127.0.0.1", w.ProxyPort))
                {
                    byte[] arrRequest = Encoding.ASCII.GetBytes("GET http://127.0.0.1:" + iOrigin + "/bp HTTP/1.1\r\nHost: 127.0.0.1:" + iOrigin + "\r\nConnection: close\r\n\r\n");
                    oConn.GetStream().Write(arrRequest, 0, arrRequest.Length);
                    sReply = new StreamReader(oConn.GetStream()).ReadToEnd();
                }
            });
            oClient.Start();
            Session oS = null;
            Assert.True(w.WaitFor(v => null != (oS = v.GetAllSessions().FirstOrDefault(s => s.state == SessionStates.HandTamperRequest))));
            // Turning breakpoints off here affects only later requests; the session already held
            // stays held.
            w.Run(v => v.AutoBreakpointsDisabledMenuItem.PerformClick());
            Assert.False(FiddlerApplication.Prefs.GetBoolPref("fiddler.ui.ephemeral.rules.breakonrequest", true));
            Inspect(oS);
            Assert.True(w.WaitFor(v => v.pnlSessionControls.Visible));
            // Sending to the server moves the held session on. The wait below checks that it stops
            // again at the response stage with the controls shown.
            w.Run(v => v.btnTamperSendServer.PerformClick());
            Assert.True(w.WaitFor(v => oS.state == SessionStates.HandTamperResponse && v.pnlSessionControls.Visible));
            w.Run(v => v.btnTamperSendClient.PerformClick());
            Assert.True(oClient.Join(10000));
            // The reply ends with the body of the origin started without arguments, "origin".
            Assert.EndsWith("origin", sReply);
        }

        [Fact]
        public void PausedSessionGetsAResponsePickedInTheLoadFromList()
        {
            Directory.CreateDirectory(CONFIG.GetPath("Responses"));
            // The file name is appended to GetPath's result with no separator, so that path must
            // already end with one.
            File.WriteAllText(CONFIG.GetPath("Responses") + "picked.dat", "HTTP/1.1 203 Picked\r\nContent-Length: 6\r\n\r\npicked");
            // Refreshes the load-from list so it includes the new file.
            w.Run(v => v.UpdateLoadFromCbx());
            Session oS = SendPaused("http://loadfrom.test/");
            Inspect(oS);
            w.Run(v => v.cbxLoadFrom.SelectedItem = "picked.dat");
            // Setting SelectedItem from code does not raise SelectionChangeCommitted in WinForms,
            // so the handler is called directly.
            w.Call("cbxLoadFrom_SelectionChangeCommitted", null, EventArgs.Empty);
            Assert.Equal(SessionStates.HandTamperResponse, oS.state);
            w.Run(v => v.btnTamperSendClient.PerformClick());
            Assert.True(w.WaitFor(v => oS.state == SessionStates.Done));
            Assert.Equal(203, oS.responseCode);
            Assert.Equal("picked", Encoding.ASCII.GetString(oS.responseBodyBytes));
        }

        [Fact]
        public void ViewLayoutsAutoScrollStayOnTopAndTray()
        {
            w.Run(v => v.miViewStacked.PerformClick());
            Assert.Equal(DockStyle.Top, w.Run(v => v.pnlSessions.Dock));
            w.Run(v => v.miViewWide.PerformClick());
            // Wide layout docks the request tabs to the left and stores layout mode 2 in the
            // prefs.
            Assert.True(w.Run(v => v.miViewWide.Checked && DockStyle.Left == v.tabsRequest.Dock) && 2 == FiddlerApplication.Prefs.GetInt32Pref("fiddler.ui.layout.mode", 0));
            w.Run(v => v.miViewDefault.PerformClick());
            Assert.Equal(DockStyle.Left, w.Run(v => v.pnlSessions.Dock));

            w.Run(v => v.AutoScrollSessionListMenuItem.PerformClick());
            // The two auto-scroll menu items and the list's own flag are kept in step; one click
            // turns all three off.
            Assert.False(w.Run(v => v.miAutoScroll.Checked || v.AutoScrollSessionListMenuItem.Checked || v.lvSessions.AutoScrollNewItems));
            w.Run(v => v.miAutoScroll.PerformClick());
            Assert.True(w.Run(v => v.miAutoScroll.Checked && v.AutoScrollSessionListMenuItem.Checked && v.lvSessions.AutoScrollNewItems));

            w.Run(v => v.AlwaysOnTopMenuItem.PerformClick());
            Assert.True(w.Run(v => v.TopMost && v.AlwaysOnTopMenuItem.Checked));
            // A second click turns always-on-top off again, so the shared window is not left
            // topmost.
            w.Run(v => v.AlwaysOnTopMenuItem.PerformClick());

            w.Run(v => v.MinimizeToTrayMenuItem.PerformClick());
            // Minimizing to the tray hides the window and shows the tray icon; the tray's restore
            // item reverses both.
            Assert.True(w.Run(v => !v.Visible && v.TrayIcon.Visible));
            w.Run(v => v.miNotifyRestore.PerformClick());
            Assert.True(w.Run(v => v.Visible && !v.TrayIcon.Visible));
        }

        [Fact]
        public void ViewMenuShowsAndHidesTheToolbarWhoseWinConfigButtonRunsTheTool()
        {
            string sLog = Path.Combine(sDir, "stubs.log");
            // The launched tools write their command to the file named by FIDDLER_STUB_LOG, so the
            // test can see what was run.
            Environment.SetEnvironmentVariable("FIDDLER_STUB_LOG", sLog);
            // The first click hides the toolbar, which is visible at this point, and also stores
            // the hidden state in the prefs.
            w.Run(v => v.ShowToolbarMenuItem.PerformClick());
            Assert.False(w.Run(v => v.oToolbar.Visible || v.ShowToolbarMenuItem.Checked));
            Assert.False(FiddlerApplication.Prefs.GetBoolPref("fiddler.ui.toolbar.visible", true));
            w.Run(v => v.ShowToolbarMenuItem.PerformClick());
            Assert.True(w.Run(v => v.oToolbar.Visible && v.ShowToolbarMenuItem.Checked));
            Assert.True(FiddlerApplication.Prefs.GetBoolPref("fiddler.ui.toolbar.visible", false));

            w.Run(v => v.oToolbar.Items.Cast<ToolStripItem>().First(i => i.Text == "WinConfig").PerformClick());
            // The tool starts asynchronously, so the log is polled for up to ten seconds.
            Assert.True(SpinWait.SpinUntil(() => File.Exists(sLog) && File.ReadAllText(sLog).Contains("EnableLoopback.exe"), 10000));
        }

        [Fact]
        public void ContextMenuSelectsRelativesComparesOnlyTwoAndFiltersNow()
        {
            // oChild's Referer points at the page URL, oDupe repeats the page URL, and oOther is
            // on a different host.
            Session oPage = Add("http://fam.test/page"), oChild = Add("http://fam.test/img", "x", "GET", "Referer: http://fam.test/page\r\n"),
                oDupe = Add("http://fam.test/page"), oOther = Add("http://other.test/");
            Select(oChild);
            w.Run(v => v.SelectParentMenuItem.PerformClick());
            Assert.Equal(new[] { oPage }, Selected());
            // Select children adds the session whose Referer matches the selected page, and keeps
            // the page selected.
            w.Run(v => v.SelectChildMenuItem.PerformClick());
            Assert.Equal(new[] { oPage, oChild }, Selected());
            Select(oPage);
            w.Run(v => v.SelectDuplicateMenuItem.PerformClick());
            Assert.Equal(new[] { oPage, oDupe }, Selected());
            // lastContextPoint is placed two pixels inside the page row's column 3 cell, the host,
            // for the select-matching command.
            w.Run(v => v.lastContextPoint = v.lvSessions.PointToScreen(oPage.ViewItem.SubItems[3].Bounds.Location + new System.Drawing.Size(2, 2)));
            w.Run(v => v.SelectMatchingValueMenuItem.PerformClick());   // the Host cell: every fam.test session
            Assert.Equal(new[] { oPage, oChild, oDupe }, Selected());

            string sStubLog = Path.Combine(sDir, "stubs.log");
            Environment.SetEnvironmentVariable("FIDDLER_STUB_LOG", sStubLog);
            Select(oPage);
            w.Run(v => v.miSessionCompare.PerformClick());  // one session: nothing to compare
            Select(oPage, oOther);
            w.Run(v => v.miSessionCompare.PerformClick());
            // A trailing newline means the tool has written its whole line.
            Assert.True(w.WaitFor(v => File.Exists(sStubLog) && File.ReadAllText(sStubLog).EndsWith("\n")));
            Assert.Single(File.ReadAllLines(sStubLog));     // the diff tool ran once: for the two sessions
            // Deletes every quoted path in the logged command, so the files given to the compare
            // tool do not remain.
            foreach (System.Text.RegularExpressions.Match m in System.Text.RegularExpressions.Regex.Matches(File.ReadAllText(sStubLog), "\"([^\"]+)\"")) File.Delete(m.Groups[1].Value);

            Select(oPage);
            // The popup handler builds the hide items from the selected session; the host item is
            // then found by its text.
            w.Click("miSessionHideMenu_Popup");
            w.Run(v => v.miSessionHideMenu.MenuItems.Cast<MenuItem>().First(m => m.Text == "隐藏 'fam.test'").PerformClick());
            Assert.Equal(new[] { "http://other.test/" }, ListedUrls());

            // by process: the name entry hides every id of that name, "show only" keeps one id
            Session oCurl1 = Add("http://p.test/1"), oCurl2 = Add("http://p.test/2"), oWget = Add("http://p.test/3");
            // The values are name:id. The name item below hides both curl ids, while the "show
            // only" item keeps a single id.
            oCurl1.LocalProcess = "curl:101"; oCurl2.LocalProcess = "curl:102"; oWget.LocalProcess = "wget:103";
            Select(oCurl1);
            w.Click("miSessionHideMenu_Popup");
            w.Run(v => v.miSessionHideMenu.MenuItems.Cast<MenuItem>().First(m => m.Text == "隐藏 'curl:*'").PerformClick());
            Assert.Equal(new[] { "http://other.test/", "http://p.test/3" }, ListedUrls());
            Select(oWget);
            w.Click("miSessionHideMenu_Popup");
            w.Run(v => v.miSessionHideMenu.MenuItems.Cast<MenuItem>().First(m => m.Text == "仅显示&进程=103").PerformClick());
            Assert.Equal(new[] { "http://p.test/3" }, ListedUrls());
        }

        [Fact]
        public void ContextMenuReplaysAbortsClonesAndAverages()
        {
            // The finished session points at a live origin with a two-byte body "12". A replay
            // asks that origin again and gets "origin".
            Session oDone = Add("http://127.0.0.1:" + Loopback.StartOrigin() + "/replay", "12");
            Select(oDone);
            w.Run(v => v.ReplayRequestMenuItem.PerformClick());
            Session oReplay = null;
            // The replay is a new session, distinct from oDone, that reaches Done.
            Assert.True(w.WaitFor(v => null != (oReplay = v.GetAllSessions().FirstOrDefault(s => s != oDone && s.state == SessionStates.Done))));
            Assert.Equal(oDone.fullUrl, oReplay.fullUrl);
            Assert.Equal("origin", Encoding.ASCII.GetString(oReplay.responseBodyBytes));

            Session oAbort = SendPaused("http://abort.test/");
            Select(oAbort);
            // Aborting the held session sets it to Aborted at once, as the next assertion shows
            // without waiting.
            w.Run(v => v.miSessionAbort.PerformClick());
            Assert.Equal(SessionStates.Aborted, oAbort.state);

            Session oWaiting = SendPaused("http://clone.test/");
            // Both the finished session and the held one are selected; the clone copies the
            // finished response, body "12", into the held session, which moves to the response
            // stage.
            Select(oDone, oWaiting);
            w.Run(v => v.miSessionCloneResponse.PerformClick());
            Assert.Equal(SessionStates.HandTamperResponse, oWaiting.state);
            Assert.Equal("12", Encoding.ASCII.GetString(oWaiting.responseBodyBytes));
            Inspect(oWaiting);
            w.Run(v => v.btnTamperSendClient.PerformClick());
            Assert.True(w.WaitFor(v => oWaiting.state == SessionStates.Done));

            Select(oDone, oReplay);
            // The point is in column 5 of the first row, the column the average command works over
            // for the two selected sessions.
            w.Run(v => v.lastContextPoint = v.lvSessions.PointToScreen(oDone.ViewItem.SubItems[5].Bounds.Location + new System.Drawing.Size(2, 2)));
            ManualResetEvent oAveraged = Begin(v => v.AverageMenuItem.PerformClick());
            // The result appears in a message box whose title starts with "Analysis of '"; closing
            // it with OK lets the action finish.
            Form oBox = w.WaitForForm(f => f.Text.StartsWith("Analysis of '"));
            Assert.NotNull(oBox);
            ClickButton(oBox, "OK");
            Assert.True(oAveraged.WaitOne(10000));
        }

        [Fact]
        public void ReissueAndVerifyShowsTheVerdictInTheNewRow()
        {
            // The stored body equals what this origin returns, so the reissued session should be
            // reported as a match.
            Session oDone = Add("http://127.0.0.1:" + Loopback.StartOrigin() + "/verify", "origin");
            Select(oDone);
            w.Run(v => v.ReissueAndVerifyMenuItem.PerformClick());
            Session oNew = null;
            Assert.True(w.WaitFor(v => null != (oNew = v.GetAllSessions().FirstOrDefault(s => s != oDone && s.state == SessionStates.Done))));
            // The verdict shows in column 9 of the new row and names the original session's id.
            Assert.True(w.WaitFor(v => null != oNew.ViewItem && oNew.ViewItem.SubItems[9].Text == "Matches Session #" + oDone.id));
        }

        [Fact]
        public void CustomizeRulesCopiesTheSampleAndOpensItInTheEditor()
        {
            string sLog = Path.Combine(sDir, "stubs.log");
            Environment.SetEnvironmentVariable("FIDDLER_STUB_LOG", sLog);
            // The editor pref is set to a tool whose launch, with the rules file as an argument,
            // shows up in the stub log.
            FiddlerApplication.Prefs.SetStringPref("fiddler.config.path.scripteditor", "windiff.exe");   // a stand-in that logs its arguments
            // Removing the Scripts folder means no rules file exists, so the command must first
            // copy the sample into place.
            if (Directory.Exists(CONFIG.GetPath("Scripts"))) Directory.Delete(CONFIG.GetPath("Scripts"), true);
            try
            {
                w.Run(v => v.CustomRulesMenuItem.PerformClick());
                Assert.Contains("OnBeforeRequest", File.ReadAllText(CONFIG.GetPath("CustomRules")));
                Assert.True(SpinWait.SpinUntil(() => File.Exists(sLog) && File.ReadAllText(sLog).Contains(CONFIG.GetPath("CustomRules")), 10000));
            }
            finally
            {
                // Clears the editor pref so later tests use the default editor.
                FiddlerApplication.Prefs.SetStringPref("fiddler.config.path.scripteditor", null);
            }
        }

        [Fact]
        public void NewViewerStartsAViewOnlyInstance()
        {
            // Child processes are found below by matching their parent id against this process's
            // id.
            int iSelf = System.Diagnostics.Process.GetCurrentProcess().Id, iViewer = 0;
            w.Run(v => v.NewViewerMenuItem.PerformClick());
            // the process the menu item started: a child of this one with "-viewer" on its command line
            Assert.True(SpinWait.SpinUntil(delegate
            {
                foreach (string sProc in Directory.GetDirectories("/proc"))
                {
                    try
                    {
                        string sStat = File.ReadAllText(sProc + "/stat");
                        // In /proc/<pid>/stat the name in parentheses may itself hold spaces, so
                        // parsing starts two characters after the last ")". Field 1 of the rest is
                        // the parent id: "42 (mono) S 7 ..." gives "S 7 ..." and then "7". cmdline
                        // separates arguments with NUL characters.
                        if (sStat.Substring(sStat.LastIndexOf(')') + 2).Split(' ')[1] == iSelf.ToString()
                            && File.ReadAllText(sProc + "/cmdline").Contains("Fiddler.exe\0-viewer"))
                        {
                            // The directory name under /proc is the process id.
                            iViewer = int.Parse(Path.GetFileName(sProc));
                        }
                    }
                    catch (Exception) { }   // not a process, or gone meanwhile
                }
                return iViewer != 0;
            }, 20000));
            // Stops the started viewer so it does not outlive the test.
            System.Diagnostics.Process.GetProcessById(iViewer).Kill();
        }

        [Fact]
        public void HelpLinkIsHandedToTheDesktopAndItsErrorPathAnswers()
        {
            // The expected log text is the error path's message with the link's redirect URL, so
            // the check passes only if opening the link failed.
            w.Run(v => v.HttpReferenceMenuItem.PerformClick());
            Assert.Contains("Unable to open link: Your web browser could not be started to open:\n" + CONFIG.GetRedirUrl("HTTPREFERENCE"),
                String.Join("\n", FiddlerApplication.Log.GetLines()));
        }

        [Fact]
        public void StatusBarPanelsToggleCaptureProcessFilterAndBreakpoints()
        {
            // Builds the event args for one left click on the named status-bar panel and calls the
            // panel-click handler directly.
            Action<string> ClickPanel = s => w.Call("sbStatus_PanelClick", null, new StatusBarPanelClickEventArgs(w.Field<StatusBarPanel>(s), MouseButtons.Left, 1, 0, 0));
            // A click on the capture panel attaches the proxy and checks the matching menu and
            // tray items.
            ClickPanel("sbpCapture");
            Assert.True(FiddlerApplication.oProxy.IsAttached);
            Assert.True(w.Run(v => v.miCaptureEnabled.Checked && v.miNotifyCapturing.Checked && v.sbpCapture.Text.Length > 0));
            w.Run(v => v.miNotifyCapturing.PerformClick());     // the tray menu turns it off
            Assert.False(FiddlerApplication.oProxy.IsAttached);
            Assert.False(w.Run(v => v.miCaptureEnabled.Checked || v.miNotifyCapturing.Checked));

            ClickPanel("sbpProcessFilter");
            // After one click the process-filter panel shows this label; three more clicks, four
            // in all, end on the label checked below.
            Assert.Equal("Web浏览器", w.Run(v => v.sbpProcessFilter.Text));
            for (int i = 0; i < 3; i++) ClickPanel("sbpProcessFilter");
            Assert.Equal("所有进程", w.Run(v => v.sbpProcessFilter.Text));

            // The breakpoints panel cycles through its modes. One click turns on break-at-request,
            // and two more reach "disabled", which also clears the break-on-request pref.
            ClickPanel("sbpBreakpoints");
            Assert.True(w.Run(v => v.miRulesBreakAtRequest.Checked));
            ClickPanel("sbpBreakpoints");
            ClickPanel("sbpBreakpoints");
            Assert.True(w.Run(v => v.AutoBreakpointsDisabledMenuItem.Checked));
            Assert.False(FiddlerApplication.Prefs.GetBoolPref("fiddler.ui.ephemeral.rules.breakonrequest", true));
        }
    }
}
