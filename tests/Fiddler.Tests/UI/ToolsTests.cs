/*
 * Exercises tools reached from the main window: AutoResponder rules and their editor, the text
 * wizard, the Options Tools page, Find, session comparison, the update check and the WinINET menu
 * items. Programs launched by the code under test append lines to the per-instance log whose path
 * goes into FIDDLER_STUB_LOG. WaitForStubLog polls that log for the line starting with a program
 * name. The constructor turns QuietMode on, and Dispose restores the earlier value and deletes the
 * log. Tests that add rules, prefs, files or directories undo them in finally blocks, because the
 * window is shared across the collection.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Fiddler;
using Xunit;

namespace Fiddler.Tests.UI
{
    /// <summary>
    /// The tools the main window opens: AutoResponder, text wizard, Options, Find, Compare, update check, WinINET.
    /// Programs started by name are the stand-ins of stubs/bin (on PATH); they log to FIDDLER_STUB_LOG.
    /// </summary>
    [Collection("Window")]
    public class ToolsTests : IDisposable
    {
        private readonly WindowFixture w;
        /// <summary>
        /// A GUID in the file name gives each test instance its own log, so one test never reads
        /// another's lines.
        /// </summary>
        private readonly string sStubLog = Path.Combine(Path.GetTempPath(), "stubs-" + Guid.NewGuid().ToString("N") + ".log");
        /// <summary>
        /// Field initializers run before the constructor body, so this captures the mode before the
        /// constructor forces it on, and Dispose can put it back.
        /// </summary>
        private readonly bool bWasQuiet = CONFIG.QuietMode;

        public ToolsTests(WindowFixture w)
        {
            this.w = w;
            w.ClearSessions();
            Environment.SetEnvironmentVariable("FIDDLER_STUB_LOG", sStubLog);
            CONFIG.QuietMode = true;   // what the program tells the user goes to the log only
        }

        public void Dispose()
        {
            CONFIG.QuietMode = bWasQuiet;
            File.Delete(sStubLog);
        }

        /// <summary>
        /// Builds a finished session without any network traffic. Content-Length equals
        /// sBody.Length because ASCII uses one byte per character.
        /// </summary>
        private static Session MakeSession(string sUrl, string sBody)
        {
            return new Session(Encoding.ASCII.GetBytes("GET " + sUrl + " HTTP/1.1\r\nHost: " + new Uri(sUrl).Authority + "\r\n\r\n"),
                Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: text/plain\r\nContent-Length: " + sBody.Length + "\r\n\r\n" + sBody));
        }

        private string ProxyGet(string sUrl)
        {
            // StartProxy supplies the port to connect to. Connection: close lets ReadToEnd stop at
            // the end of the reply, and the headers and body are returned together.
            using (TcpClient oClient = new TcpClient("127.0.0.1", w.StartProxy()))
            {
                byte[] arrRequest = Encoding.ASCII.GetBytes("GET " + sUrl + " HTTP/1.1\r\nHost: " + new Uri(sUrl).Authority + "\r\nConnection: close\r\n\r\n");
                oClient.GetStream().Write(arrRequest, 0, arrRequest.Length);
                return new StreamReader(oClient.GetStream()).ReadToEnd();
            }
        }

        private string WaitForStubLog(string sProgram)
        {
            // Polls for about ten seconds at 100 ms intervals. The log file may not exist yet, and
            // null means no line for sProgram appeared.
            for (int i = 0; i < 100; i++, Thread.Sleep(100))
            {
                string sLine = File.Exists(sStubLog) ? File.ReadAllLines(sStubLog).FirstOrDefault(s => s.StartsWith(sProgram)) : null;
                if (sLine != null) return sLine;
            }
            return null;
        }

        [Fact]
        public void AutoResponderAnswersMatchingRequestsWithAFileOrAnAction()
        {
            AutoResponder oAR = FiddlerApplication.oAutoResponder;
            string sFile = Path.GetTempFileName();
            File.WriteAllText(sFile, "from the file");
            w.Run(v =>
            {
                v.tabsViews.SelectedTab = v.pageResponder;
                oAR.cbEnabled.Checked = true;
                oAR.AddRule("/ar/file", sFile);
                oAR.AddRule("REGEX:/ar/re[d]ir$", "*redir:http://elsewhere.test/");
            });
            try
            {
                // Port 1 has no server: only the rules can answer.
                string sResponse = ProxyGet("http://127.0.0.1:1/ar/file");
                Assert.StartsWith("HTTP/1.1 200 OK", sResponse);
                Assert.EndsWith("\r\n\r\nfrom the file", sResponse);
                sResponse = ProxyGet("http://127.0.0.1:1/ar/redir");
                // The *redir: action is expected to produce a 307 carrying the given Location.
                Assert.StartsWith("HTTP/1.1 307", sResponse);
                Assert.Contains("Location: http://elsewhere.test/", sResponse);
            }
            finally
            {
                // Selects every rule, removes them all, then disables the responder, so later
                // tests start with an empty, switched-off AutoResponder.
                w.Run(v => { foreach (ListViewItem o in oAR.lvRules.Items) o.Selected = true; oAR.RemoveSelectedRules(); oAR.cbEnabled.Checked = false; });
                File.Delete(sFile);
            }
        }

        [Fact]
        public void EnterInTheRuleEditorsResponseMakesANewLine()
        {
            AutoResponder oAR = FiddlerApplication.oAutoResponder;
            // One session yields one rule, so Single below throws if an earlier test left a rule
            // behind.
            w.Run(v => { v.tabsViews.SelectedTab = v.pageResponder; oAR.AddRulesFromSessions(new[] { MakeSession("http://enter.test/", "body") }); });
            ResponderRule oRule = oAR.GetRules().Single();
            try
            {
                w.Run(v => oAR.EditRule(oRule));
                Assert.True(w.WaitFor(v => oRule.editor != null && oRule.editor.Visible));
                w.Run(delegate (frmViewer v)
                {
                    // Enter as the message loop hands it on: first to PreProcessMessage (the form's AcceptButton), else to the box
                    TextBox oBox = oRule.editor.txtResponse;
                    oBox.Select(0, 0);
                    Message oKey = Message.Create(oBox.Handle, 0x100, (IntPtr)Keys.Return, IntPtr.Zero);
                    // If PreProcessMessage consumes the key, the box never sees it and its text is
                    // unchanged, which the Matches assertion below then catches.
                    if (oBox.PreProcessMessage(ref oKey)) return;
                    System.Reflection.MethodInfo oWndProc = typeof(TextBox).GetMethod("WndProc", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                    // WndProc is protected, so reflection calls it directly: first with the key
                    // message, then with the second message the loop would dispatch.
                    oWndProc.Invoke(oBox, new object[] { oKey });
                    oWndProc.Invoke(oBox, new object[] { Message.Create(oBox.Handle, 0x102, (IntPtr)13, IntPtr.Zero) });
                });
                // Saving sets editor to null, as the next test shows, so a non-null editor means
                // Enter did not save and close the form.
                Assert.NotNull(oRule.editor);
                // Select(0, 0) put the caret at the start, so the new line must come before the
                // status line. The \r? accepts either line-ending style.
                Assert.Matches("^\r?\nHTTP/1.1 200", w.Run(v => oRule.editor.txtResponse.Text));
                w.Run(v => oRule.editor.Close());
            }
            finally
            {
                w.Run(v => { foreach (ListViewItem o in oAR.lvRules.Items) o.Selected = true; oAR.RemoveSelectedRules(); });
            }
        }

        [Fact]
        public void RulesAreAddedEditedDisabledAndRemoved()
        {
            AutoResponder oAR = FiddlerApplication.oAutoResponder;
            // The Add button creates a rule matching * and opens its editor, which the next two
            // lines check.
            w.Run(v => { v.tabsViews.SelectedTab = v.pageResponder; oAR.btnAdd.PerformClick(); });
            ResponderRule oRule = oAR.GetRules().Single();
            Assert.Equal("*", oRule.sMatch);
            Assert.True(w.WaitFor(v => oRule.editor != null && oRule.editor.Visible));
            w.Run(v =>
            {
                Assert.Contains("*delay:100", oRule.editor.cbxAction.Items.Cast<string>());   // suggestions from UpdateLoadFromCbx
                oRule.editor.txtMatch.Text = "EXACT:http://edit.test/";
                oRule.editor.cbxAction.Text = "*drop";
                oRule.editor.udLatency.Value = 20;
                oRule.editor.btnSave.PerformClick();
            });
            Assert.True(w.WaitFor(v => oRule.editor == null));
            // After saving, the row's first three columns are the match, the action and the
            // latency (20 from udLatency).
            Assert.Equal(new[] { "EXACT:http://edit.test/", "*drop", "20" }, w.Run(v => oRule.ruleListItem.SubItems.Cast<ListViewItem.ListViewSubItem>().Take(3).Select(s => s.Text).ToArray()));
            // Unchecking the list item is enough to disable the rule, as IsEnabled shows.
            w.Run(v => oRule.ruleListItem.Checked = false);
            Assert.False(oRule.IsEnabled);
            w.Run(v => { oRule.ruleListItem.Selected = true; oAR.btnRemove.PerformClick(); });
            Assert.Empty(oAR.GetRules());
            Assert.Equal(0, w.Run(v => oAR.lvRules.Items.Count));
        }

        [Fact]
        public void TextWizardTransformsBothWays()
        {
            // The text mixes a space, &, <, >, =, ? and the non-ASCII é, so every encoder has
            // something to change and every round trip has to restore all of it.
            const string sText = "a b&<é>=?";
            w.Run(v => v.actShowTextWizard(sText));
            frmTextWizard oTW = (frmTextWizard)w.WaitForForm(f => f is frmTextWizard);
            try
            {
                // Hex output is space-separated pairs, so "ab" gives "61 62". Setting SelectedItem
                // recomputes txtOutput right away, which lets the lambda read it immediately.
                Assert.Equal("61 62", w.Run(v => { oTW.txtInput.Text = "ab"; oTW.cbxTransform.SelectedItem = "To Hex"; return oTW.txtOutput.Text; }));
                // Each pair is an encoding followed by the decoding meant to undo it. Both steps
                // run inside one Run, and the decoded text must equal the original.
                foreach (string[] arrPair in new[] { new[] { "URLEncode", "URLDecode" }, new[] { "To Base64", "From Base64" }, new[] { "To Hex", "From Hex" }, new[] { "HTML Encode", "HTML Decode" } })
                {
                    string sBack = w.Run(v =>
                    {
                        oTW.txtInput.Text = sText;
                        oTW.cbxTransform.SelectedItem = arrPair[0];
                        // Guards against a transform that leaves the text unchanged, which would
                        // make the round trip pass trivially.
                        Assert.NotEqual(sText, oTW.txtOutput.Text);
                        oTW.txtInput.Text = oTW.txtOutput.Text;
                        oTW.cbxTransform.SelectedItem = arrPair[1];
                        return oTW.txtOutput.Text;
                    });
                    Assert.Equal(sText, sBack);
                }
                // %% is not valid Base64, so the wizard must put an error message in the output
                // instead of throwing.
                Assert.StartsWith("Cannot transform", w.Run(v => { oTW.txtInput.Text = "%%"; oTW.cbxTransform.SelectedItem = "From Base64"; return oTW.txtOutput.Text; }));
            }
            finally
            {
                w.Run(v => oTW.Close());
            }
        }

        [Fact]
        public void OptionsToolsPageSavesThePrefsTheProgramReads()
        {
            // BeginRun is used because the Options form opened here is then awaited with
            // WaitForForm.
            w.BeginRun(v => v.actShowOptions("Tools"));
            frmOptions oOptions = (frmOptions)w.WaitForForm(f => f is frmOptions);
            try
            {
                w.Run(v =>
                {
                    Assert.Equal("Tools", oOptions.tabsOptions.SelectedTab.Name);
                    // Boxes on the Tools page are named after the pref keys they edit, so Find
                    // locates them by the key that the finally block later resets.
                    oOptions.Controls.Find("fiddler.config.path.scripteditor", true)[0].Text = "/opt/editor";
                    oOptions.Controls.Find("fiddler.config.path.differ", true)[0].Text = "meld";
                    oOptions.btnOK.PerformClick();
                });
                Assert.True(w.WaitFor(v => oOptions.IsDisposed));
                // CONFIG.JSEditor must return the scripteditor value once OK has saved it.
                Assert.Equal("/opt/editor", CONFIG.JSEditor);
                Assert.Equal("meld", FiddlerApplication.Prefs.GetStringPref("fiddler.config.path.differ", null));
            }
            finally
            {
                // Both prefs are reset to null, so later tests see no configured editor or diff
                // tool.
                FiddlerApplication.Prefs.SetStringPref("fiddler.config.path.scripteditor", null);
                FiddlerApplication.Prefs.SetStringPref("fiddler.config.path.differ", null);
            }
        }

        [Fact]
        public void FindSelectsAndMarksTheSessionsThatHoldTheText()
        {
            Session oInUrl = MakeSession("http://find.test/needle", "x"), oInBody = MakeSession("http://find.test/b", "a NEEDLE here"), oNone = MakeSession("http://find.test/c", "hay");
            // Only oInUrl (needle in its URL) and oInBody (NEEDLE in its body, so matching ignores
            // case) should be found. oNone holds neither.
            w.Run(v => { SessionListView lv = w.Field<SessionListView>("lvSessions"); lv.AddSession(oInUrl); lv.AddSession(oInBody); lv.AddSession(oNone); });
            w.BeginRun(v => v.actDoFind());
            frmFind oFind = (frmFind)w.WaitForForm(f => f is frmFind);
            w.Run(v => { oFind.txtFind.Text = "needle"; oFind.cbxMark.SelectedItem = "Red"; oFind.btnFind.PerformClick(); });
            // Pressing Find closes the dialog, so waiting for disposal is the signal that the
            // search has run.
            Assert.True(w.WaitFor(v => oFind.IsDisposed));
            Assert.Equal(new[] { true, true, false }, w.Run(v => new[] { oInUrl.ViewItem.Selected, oInBody.ViewItem.Selected, oNone.ViewItem.Selected }));
            // Marking with Red stores the colour name in ui-backcolor. The unmatched session gets
            // no flag and reads null.
            Assert.Equal(new[] { "Red", "Red", null }, new[] { oInUrl["ui-backcolor"], oInBody["ui-backcolor"], oNone["ui-backcolor"] });
        }

        [Fact]
        public void CompareRunsTheDiffToolOnBothSessionsFiles()
        {
            Session oA = MakeSession("http://cmp.test/a", "first"), oB = MakeSession("http://cmp.test/b", "second");
            w.Run(v => v.actDoCompareSessions(oA, oB));
            string sLine = WaitForStubLog("windiff.exe");
            Assert.NotNull(sLine);
            // Pulls out every double-quoted argument. Exactly two are expected: A's file first,
            // then B's.
            string[] arrFiles = Regex.Matches(sLine, "\"([^\"]+)\"").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
            Assert.Equal(2, arrFiles.Length);
            Assert.Contains("GET http://cmp.test/a HTTP/1.1", File.ReadAllText(arrFiles[0]));
            Assert.EndsWith("second", File.ReadAllText(arrFiles[1]));
            foreach (string sFile in arrFiles) File.Delete(sFile);
        }

        [Fact]
        public void UpdateCheckTellsWhatTheServerAnsweredOrTheError()
        {
            // Port 0 lets the operating system choose a free port. The thread serves one
            // connection only, reading just the request line before replying.
            TcpListener oServer = new TcpListener(IPAddress.Loopback, 0);
            oServer.Start();
            int iPort = ((IPEndPoint)oServer.LocalEndpoint).Port;
            new Thread(delegate ()
            {
                using (TcpClient c = oServer.AcceptTcpClient())
                {
                    new StreamReader(c.GetStream()).ReadLine();
                    // The first line of the body is the version and the rest is the notes. The log
                    // must show both.
                    const string sBody = "99.1.0.0\nFaster things";
                    byte[] arrReply = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: " + sBody.Length + "\r\nConnection: close\r\n\r\n" + sBody);
                    c.GetStream().Write(arrReply, 0, arrReply.Length);
                }
            }) { IsBackground = true }.Start();
            // Points the update check at the local listener, and the finally block removes this
            // pref again.
            FiddlerApplication.Prefs.SetStringPref("fiddler.updatecheck.url", "http://127.0.0.1:" + iPort + "/check?ver=");
            try
            {
                w.Click("CheckForUpdatesMenuItem_Click");
                Assert.True(w.WaitFor(v => FiddlerApplication.Log.GetLines().Any(s => s.Contains("Update Available: Version 99.1.0.0 is available") && s.Contains("Faster things"))));
                // Stopping the listener makes the second check fail to connect, and the log must
                // name the check URL in the failure line.
                oServer.Stop();
                w.Click("CheckForUpdatesMenuItem_Click");
                Assert.True(w.WaitFor(v => FiddlerApplication.Log.GetLines().Any(s => s.Contains("Update Check Failed: The update check at http://127.0.0.1:" + iPort))));
            }
            finally
            {
                FiddlerApplication.Prefs.SetStringPref("fiddler.updatecheck.url", null);
            }
        }

        [Fact]
        public void WinINETItemsReachTheStandIns()
        {
            // The cache directory is passed through WININET_CACHE_DIR. One file holds a cached
            // page, and the other, starting with Cookie:, holds a cookie.
            string sCache = Path.Combine(Path.GetTempPath(), "wininet-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(sCache);
            Environment.SetEnvironmentVariable("WININET_CACHE_DIR", sCache);
            File.WriteAllText(Path.Combine(sCache, "page"), "http://cached.test/page\nbody");
            File.WriteAllText(Path.Combine(sCache, "cookie"), "Cookie:user@cached.test/\nsid=1");
            try
            {
                w.Click("ClearWinInetCacheMenuItem_Click");
                // Clearing the cache must remove the page file but keep the cookie file. Clearing
                // cookies then removes that file too.
                Assert.Equal(new[] { "cookie" }, Directory.GetFiles(sCache).Select(Path.GetFileName));
                w.Click("ClearWinInetCookiesMenuItem_Click");
                Assert.Empty(Directory.GetFiles(sCache));

                w.Click("WinInetOptionsMenuItem_Click");
                // The options item must launch control.exe with the quoted inetcpl.cpl argument,
                // exactly as logged.
                Assert.Equal("control.exe \"inetcpl.cpl,,4\"", WaitForStubLog("control.exe"));
            }
            finally
            {
                // Deletes the directory recursively, whatever the menu items left in it.
                Directory.Delete(sCache, true);
            }
        }
    }
}
