/*
 * Handles the main window's commands and events: start and close, capture on and off, the status
 * bar, the session list and its selection, saving and copying sessions, pasting and dropping data,
 * shortcuts, pane layout and breakpoint buttons. Captured sessions are posted to the UI thread
 * with BeginInvoke before they touch the list. Bulk list changes set
 * FiddlerApplication.SuppressReportUpdates around BeginUpdate/EndUpdate, then call
 * lvSessions_SelectedIndexChanged once so the status bar, inspectors and statistics refresh a
 * single time. The last batch removed is held in a weak reference for Undelete.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Fiddler
{
    /// <summary>
    /// The main window's actions: capture, the session list and its File/Edit/View commands, breakpoints,
    /// the status bar, keys and drag/drop.
    /// </summary>
    public partial class frmViewer
    {
        /// <summary>
        /// The toolbar, and its Save button (set by the toolbar).
        /// </summary>
        internal FiddlerToolbar oToolbar;

        internal ToolStripItem tsFile_SaveSAZ;

        /// <summary>
        /// Where the session context menu was opened (screen coordinates).
        /// </summary>
        internal Point lastContextPoint;

        /// <summary>
        /// Archive paths that are loaded or saved are added here; its Changed event refreshes the
        /// welcome screen's recent list, wired in frmViewer_Load.
        /// </summary>
        internal RecentFileList m_SessionArchiveRecents = new RecentFileList("fiddler.ui.recentarchives", 10);

        /// <summary>
        /// The sessions removed last (a Session[]), for Edit > Undelete while memory allows.
        /// </summary>
        internal WeakReference m_SessionHistoryList;

        /// <summary>
        /// The process filter shown in the status bar; All lets every session through. Clicking its
        /// panel moves it to the next value.
        /// </summary>
        private ProcessFilterCategories m_ProcessFilter = ProcessFilterCategories.All;
        /// <summary>
        /// Names shown for the process filter, indexed by the filter's integer value; the click
        /// handler cycles modulo this length, 4.
        /// </summary>
        private static readonly string[] arrProcessFilterNames = { "所有进程", "Web浏览器", "非浏览器", "全部隐藏" };
        /// <summary>
        /// Lower-case process names that count as Web browsers for the process filter.
        /// </summary>
        private static readonly string[] arrBrowserNames = { "chrome", "firefox", "iexplore", "msedge", "opera", "safari" };
        /// <summary>
        /// Colours for Ctrl+0 to Ctrl+6, indexed by the digit; Color.Empty at 0 clears the mark.
        /// </summary>
        private static readonly Color[] arrMarkColors = { Color.Empty, Color.Red, Color.Blue, Color.Gold, Color.Green, Color.Orange, Color.Purple };
        /// <summary>
        /// Sizes remembered by ToggleDockedSize before collapsing the session pane and the request
        /// inspector pane, so the next toggle gives them back.
        /// </summary>
        private int iRestoreSessionsSize, iRestoreRequestSize;

        #region Start and close

        private void frmViewer_Load(object sender, EventArgs e)
        {
            InitializeInspectors();
            InitializeAutoResponder();
            UpdateLoadFromCbx();
            InitializeWelcomeScreen();
            // Any change to the recent archives redraws the welcome screen's list.
            m_SessionArchiveRecents.Changed += delegate { RefreshWelcomeRecents(); };

            // The Rules menu shows the prefs the engine reads
            Preferences oPrefs = FiddlerApplication.Prefs;
            miRulesIgnoreConnects.Checked = oPrefs.GetBoolPref("fiddler.ui.rules.hideconnects", false);
            miManipulateIgnoreImages.Checked = oPrefs.GetBoolPref("fiddler.ui.rules.hideimages", false);
            miRulesRemoveEncoding.Checked = oPrefs.GetBoolPref("fiddler.ui.rules.removeencoding", false);
            miManipulateRequireProxyAuth.Checked = oPrefs.GetBoolPref("fiddler.ui.ephemeral.rules.requireproxyauth", false);
            miManipulateGZIP.Checked = oPrefs.GetBoolPref("fiddler.ui.ephemeral.rules.forcegzip", false);
            IgnoreImagesMenuItem.Checked = !CONFIG.bBreakOnImages;
            miRulesBreakAtRequest.Checked = oPrefs.GetBoolPref("fiddler.ui.ephemeral.rules.breakonrequest", false);
            // Request breakpoints win: Response is checked only when Request is not, so at most
            // one breakpoint mode is set. E.g. both prefs true gives Request checked, Response
            // unchecked and Disabled unchecked.
            miRulesBreakAtResponse.Checked = !miRulesBreakAtRequest.Checked && oPrefs.GetBoolPref("fiddler.ui.ephemeral.rules.breakonresponse", false);
            // Disabled is checked exactly when neither mode is, so one of the three items always
            // carries the check.
            AutoBreakpointsDisabledMenuItem.Checked = !miRulesBreakAtRequest.Checked && !miRulesBreakAtResponse.Checked;
            ApplyBreakpointMode();

            // The toolbar is created after the layout is oriented and before ApplyViewPrefs, which
            // sets oToolbar.Visible and needs the toolbar to exist.
            OrientScreenLayout(oPrefs.GetInt32Pref("fiddler.ui.layout.mode", 0));
            Controls.Add(oToolbar = new FiddlerToolbar(this));
            ApplyViewPrefs();
            AlwaysOnTopMenuItem.Click += delegate { ApplyViewPrefs(); };  // after AlwaysOnTopMenuItem_Click has stored the pref
            ShowToolbarMenuItem.Click += delegate { ApplyViewPrefs(); };  // after ShowToolbarMenuItem_Click
            lvSessions.MouseClick += lvSessions_MouseClick;

            // A viewer-mode instance has no capture, so both capture items are greyed out.
            miCaptureEnabled.Enabled = miNotifyCapturing.Enabled = !FiddlerApplication.IsViewerMode;
            UpdateCaptureState();
            // Subscribed only after the list and capture state are set up; frmViewer_Closing
            // removes this handler again.
            FiddlerApplication.RequestHeadersAvailable += OnCapturedSession;
            UpdateStatusBar();
        }

        /// <summary>
        /// Always-on-top and the toolbar (and their checks) follow their prefs.
        /// </summary>
        private void ApplyViewPrefs()
        {
            // Chained assignment: the stored pref sets the window's TopMost and the menu check in
            // one step.
            TopMost = AlwaysOnTopMenuItem.Checked = FiddlerApplication.Prefs.GetBoolPref("fiddler.ui.stayontop", false);
            oToolbar.Visible = ShowToolbarMenuItem.Checked = FiddlerApplication.Prefs.GetBoolPref("fiddler.ui.toolbar.visible", true);
        }

        private void frmViewer_Shown(object sender, EventArgs e)
        {
            WarnAboutAppContainersIfNeeded();
            lvSessions.Focus();
        }

        private void frmViewer_Closing(object sender, CancelEventArgs e)
        {
            // Unsubscribes first so OnCapturedSession stops posting work to this window; Detach
            // runs only when a proxy exists and is attached.
            FiddlerApplication.RequestHeadersAvailable -= OnCapturedSession;
            if ((null != FiddlerApplication.oProxy) && FiddlerApplication.oProxy.IsAttached)
            {
                FiddlerApplication.oProxy.Detach();
            }
            TrayIcon.Visible = false;
        }

        public void actExit()
        {
            Close();
        }

        public void actMinimizeToTray()
        {
            // The tray icon is shown before hiding, so the hidden window still has a way back
            // through actRestoreWindow.
            TrayIcon.Visible = true;
            Hide();
        }

        public void actRestoreWindow()
        {
            Show();
            // Show alone leaves a minimized window minimized, so its state is set back to Normal
            // before it is activated.
            if (FormWindowState.Minimized == WindowState) WindowState = FormWindowState.Normal;
            Activate();
            TrayIcon.Visible = false;
        }

        private void WelcomeMenuItem_Click(object sender, EventArgs e)
        {
            FiddlerApplication.oTelemetry.TrackFeature("Help", "Menu.Help", "Welcome");
            if (!tabsViews.TabPages.Contains(WelcomeScreenTab))
            {
                // The welcome page may have been closed with a middle click, so it is put back as
                // the first tab.
                tabsViews.TabPages.Insert(0, WelcomeScreenTab);
                // the selected index now names the new page, which is not shown: select the old page's new index first
                if (0 == tabsViews.SelectedIndex && tabsViews.TabCount > 1) tabsViews.SelectedIndex = 1;
            }
            tabsViews.SelectedTab = WelcomeScreenTab;
        }

        /// <summary>
        /// Work started beside the troubleshooter: writes what it needs to know to the log.
        /// </summary>
        private void LogTroubleshootingInfo()
        {
            Proxy oProxy = FiddlerApplication.oProxy;
            // Capture is logged as false when there is no proxy at all.
            FiddlerApplication.Log.LogFormat("Troubleshooter: listen port {0}, system proxy attached: {1}, {2} sessions recorded.",
                CONFIG.ListenPort, (null != oProxy) && oProxy.IsAttached, FiddlerApplication.GetAllSessions().Length);
        }

        #endregion

        #region Capture

        /// <summary>
        /// Each session the proxy reads joins the list as it arrives (unless the process filter hides it).
        /// </summary>
        private void OnCapturedSession(Session oSession)
        {
            // State events can come after the window closes or before it has a handle, and
            // BeginInvoke needs a handle.
            if (IsDisposed || !IsHandleCreated) return;
            // The session is not dropped: it is flagged ui-hide with the value ProcessFilter and
            // is still passed to AddSession.
            if (!ProcessFilterShows(oSession))
            {
                oSession["ui-hide"] = "ProcessFilter";
            }
            // Subscribed before the row is posted, so breakpoint and completion changes from here
            // on reach OnCapturedSessionStateChanged.
            oSession.OnStateChanged += OnCapturedSessionStateChanged;
            try
            {
                // BeginInvoke, not Invoke, so the calling thread does not wait for the UI thread
                // to add the row.
                BeginInvoke(new MethodInvoker(delegate
                {
                    lvSessions.AddSession(oSession);
                    UpdateStatusBar();
                }));
            }
            catch (InvalidOperationException) { }  // the window is closing
        }

        /// <summary>
        /// A selected session that reaches or leaves a breakpoint, or ends, is shown again, with or without the tamper controls.
        /// </summary>
        private void OnCapturedSessionStateChanged(object sender, StateChangeEventArgs e)
        {
            Session oSession = (Session)sender;
            // && binds tighter than ||. A change into or out of either breakpoint state, or to
            // Done or later, goes on; any other change returns, as does every change once the
            // window is gone.
            if (!IsBreakpointState(e.newState) && !IsBreakpointState(e.oldState) && (e.newState < SessionStates.Done) || IsDisposed || !IsHandleCreated) return;
            BeginInvoke(new MethodInvoker(delegate
            {
                // Only a selected row's inspectors are refreshed; a session with no row is
                // skipped.
                if ((null != oSession.ViewItem) && oSession.ViewItem.Selected) actUpdateInspector(true, true);
            }));
        }

        private static bool IsBreakpointState(SessionStates oState)
        {
            return (SessionStates.HandTamperRequest == oState) || (SessionStates.HandTamperResponse == oState);
        }

        /// <summary>
        /// All shows everything. A session with LocalProcessID 0 shows unless the filter is
        /// Browsers, so HideAll still shows it, since that test comes first. HideAll hides the
        /// rest. Otherwise the name from Utilities.TrimAfter, lower-cased, is looked up in
        /// arrBrowserNames, and the session shows when "is a browser" equals "filter is Browsers".
        /// E.g. chrome shows under Browsers and hides under the fourth filter.
        /// </summary>
        private bool ProcessFilterShows(Session oSession)
        {
            if (ProcessFilterCategories.All == m_ProcessFilter) return true;
            if (0 == oSession.LocalProcessID) return (ProcessFilterCategories.Browsers != m_ProcessFilter);
            if (ProcessFilterCategories.HideAll == m_ProcessFilter) return false;
            bool bBrowser = Array.IndexOf(arrBrowserNames, Utilities.TrimAfter(oSession.LocalProcess, ':').ToLowerInvariant()) >= 0;
            return bBrowser == (ProcessFilterCategories.Browsers == m_ProcessFilter);
        }

        /// <summary>
        /// Attaches or detaches the proxy as the system proxy; the check marks and the capture panel follow.
        /// </summary>
        public void actToggleCapture()
        {
            Proxy oProxy = FiddlerApplication.oProxy;
            if (null == oProxy) return;     // a viewer has no proxy
            if (oProxy.IsAttached) oProxy.Detach(); else oProxy.Attach();
            // The checks and the panel are recomputed from IsAttached rather than flipped, so they
            // match the proxy whether or not Attach took effect.
            UpdateCaptureState();
        }

        private void UpdateCaptureState()
        {
            bool bCapturing = (null != FiddlerApplication.oProxy) && FiddlerApplication.oProxy.IsAttached;
            miCaptureEnabled.Checked = miNotifyCapturing.Checked = bCapturing;
            // OwnerDraw with empty text leaves the panel's look to the status bar's DrawItem event
            // while capture is off.
            sbpCapture.Style = bCapturing ? StatusBarPanelStyle.Text : StatusBarPanelStyle.OwnerDraw;
            sbpCapture.Text = bCapturing ? "正在捕获" : String.Empty;
            // Starting capture dismisses the top notice.
            if (bCapturing) pnlTopNotice.Visible = false;
        }

        private void btnWarnDetached_Click(object sender, EventArgs e)
        {
            // Only starts capture when it is off, so this button never detaches; the notice is
            // hidden either way.
            if ((null != FiddlerApplication.oProxy) && !FiddlerApplication.oProxy.IsAttached) actToggleCapture();
            pnlTopNotice.Visible = false;
        }

        #endregion

        #region Status bar

        public void SetStatusText(string sText)
        {
            // Callable from any thread: off the UI thread it posts itself to the UI thread and
            // returns at once.
            if (InvokeRequired)
            {
                BeginInvoke(new Action<string>(SetStatusText), sText);
                return;
            }
            sbpInfo.Text = sText;
        }

        private void UpdateStatusBar()
        {
            int iSelected = lvSessions.SelectedCount;
            // E.g. 3 rows selected of 120 shows "3 / 120"; with none selected it shows "120".
            sbpSelCount.Text = (iSelected > 0) ? iSelected + " / " + lvSessions.Items.Count : lvSessions.Items.Count.ToString();
            // Shifting right by 20 turns bytes into whole mebibytes, e.g. 52,428,800 shows "50mb";
            // false means no collection is forced first.
            sbpMemory.Text = (GC.GetTotalMemory(false) >> 20) + "mb";
        }

        private void sbStatus_PanelClick(object sender, StatusBarPanelClickEventArgs e)
        {
            if (e.StatusBarPanel == sbpCapture)
            {
                actToggleCapture();
            }
            else if (e.StatusBarPanel == sbpProcessFilter)
            {
                // Steps the filter through its four values; 3 + 1 wraps back to 0.
                m_ProcessFilter = (ProcessFilterCategories)(((int)m_ProcessFilter + 1) % arrProcessFilterNames.Length);
                sbpProcessFilter.Text = arrProcessFilterNames[(int)m_ProcessFilter];
            }
            else if (e.StatusBarPanel == sbpBreakpoints)
            {
                // Moves Request to Response to Disabled to Request by handing the next item to the
                // menu's click handler: Request checked picks Response, Response checked picks
                // Disabled, else Request.
                OnBreakpointModeClick(miRulesBreakAtRequest.Checked ? miRulesBreakAtResponse :
                    (miRulesBreakAtResponse.Checked ? AutoBreakpointsDisabledMenuItem : miRulesBreakAtRequest), EventArgs.Empty);
            }
        }

        /// <summary>
        /// The clickable panels (capture, process filter, breakpoints) show a hand cursor.
        /// </summary>
        private void sbStatus_MouseMove(object sender, MouseEventArgs e)
        {
            // Panel widths are summed left to right to find the panel under the pointer; a point
            // right of every panel finds none and shows the default cursor.
            int iRight = 0;
            StatusBarPanel oOver = null;
            foreach (StatusBarPanel oPanel in sbStatus.Panels)
            {
                iRight += oPanel.Width;
                if (e.X < iRight) { oOver = oPanel; break; }
            }
            sbStatus.Cursor = ((oOver == sbpCapture) || (oOver == sbpProcessFilter) || (oOver == sbpBreakpoints)) ? Cursors.Hand : Cursors.Default;
        }

        #endregion

        #region The session list

        public Session GetFirstSelectedSession()
        {
            // Tag holds the row's Session; as yields null if it holds anything else.
            return (lvSessions.SelectedItems.Count > 0) ? lvSessions.SelectedItems[0].Tag as Session : null;
        }

        public Session[] GetSelectedSessions()
        {
            List<Session> listSessions = new List<Session>();
            foreach (ListViewItem oLVI in lvSessions.SelectedItems) listSessions.Add((Session)oLVI.Tag);
            return listSessions.ToArray();
        }

        public Session[] GetAllSessions()
        {
            List<Session> listSessions = new List<Session>();
            foreach (ListViewItem oLVI in lvSessions.Items) listSessions.Add((Session)oLVI.Tag);
            return listSessions.ToArray();
        }

        /// <summary>
        /// Records the sessions and lists them (loaded, pasted, dropped or undeleted ones).
        /// </summary>
        private void AddSessionsToList(Session[] arrSessions)
        {
            // Recorded with FiddlerApplication before being listed; BeginUpdate and EndUpdate keep
            // the list from repainting for each row.
            FiddlerApplication.AddSessions(arrSessions);
            lvSessions.BeginUpdate();
            foreach (Session oSession in arrSessions) lvSessions.AddSession(oSession);
            lvSessions.EndUpdate();
            UpdateStatusBar();
        }

        /// <summary>
        /// Takes the sessions off the list and out of the record; Undelete can bring them back.
        /// </summary>
        private void RemoveSessionsFromList(Session[] arrSessions)
        {
            // An empty batch returns early, so it does not replace the Undelete history with
            // nothing.
            if (arrSessions.Length < 1) return;
            // Selection reports are suppressed during removal; the refresh runs once at the end.
            FiddlerApplication.SuppressReportUpdates = true;
            lvSessions.BeginUpdate();
            // When the counts match, every row goes with a single Clear instead of one Remove
            // each.
            if (arrSessions.Length == lvSessions.Items.Count)
            {
                lvSessions.Items.Clear();
            }
            else
            {
                foreach (Session oSession in arrSessions)
                {
                    // Only rows in this list are removed; a session without a row, or whose row is
                    // in another list, is skipped.
                    if ((null != oSession.ViewItem) && (lvSessions == oSession.ViewItem.ListView)) oSession.ViewItem.Remove();
                }
            }
            lvSessions.EndUpdate();
            FiddlerApplication.SuppressReportUpdates = false;
            FiddlerApplication.RemoveSessions(arrSessions);
            // Each removal replaces the history, so Undelete brings back only the last batch, and
            // only while the array has not been collected.
            m_SessionHistoryList = new WeakReference(arrSessions);
            // Called directly because selection reports were suppressed above; the flag is already
            // cleared, so it runs.
            lvSessions_SelectedIndexChanged(lvSessions, EventArgs.Empty);
        }

        public void actRemoveSelectedSessions()
        {
            RemoveSessionsFromList(GetSelectedSessions());
        }

        public void actRemoveUnselectedSessions()
        {
            List<Session> listRemove = new List<Session>();
            foreach (ListViewItem oLVI in lvSessions.Items)
            {
                if (!oLVI.Selected) listRemove.Add((Session)oLVI.Tag);
            }
            RemoveSessionsFromList(listRemove.ToArray());
        }

        public void actRemoveAllSessions()
        {
            RemoveSessionsFromList(GetAllSessions());
        }

        /// <summary>
        /// Removes the oldest sessions that carry no mark (colour) until at most iTrimTo remain.
        /// </summary>
        public void TrimSessionList(int iTrimTo)
        {
            // Rows are walked in list order, and unmarked ones are removed until the count reaches
            // iTrimTo, so marked rows can leave more than iTrimTo. E.g. 10 rows, iTrimTo 6, rows 2
            // and 3 marked: rows 1, 4, 5 and 6 go, and 6 remain.
            List<Session> listRemove = new List<Session>();
            int iLeft = lvSessions.Items.Count;
            foreach (Session oSession in GetAllSessions())
            {
                if (iLeft <= iTrimTo) break;
                // A session counts as marked with either a text colour or a back colour flag.
                if ((null == oSession["ui-color"]) && (null == oSession["ui-backcolor"]))
                {
                    listRemove.Add(oSession);
                    iLeft--;
                }
            }
            RemoveSessionsFromList(listRemove.ToArray());
        }

        public void UndeleteSelectedSessions()
        {
            // Target is null once the array has been collected; the history is cleared either way,
            // so a second Undelete does nothing.
            Session[] arrSessions = (null != m_SessionHistoryList) ? m_SessionHistoryList.Target as Session[] : null;
            m_SessionHistoryList = null;
            if (null != arrSessions) AddSessionsToList(arrSessions);
        }

        public void actSelectAll()
        {
            SelectSessionsMatchingCriteria(delegate { return true; });
        }

        public void SelectSessionsMatchingCriteria(Predicate<Session> oCriteria)
        {
            // Clears the selection first and sets no limit (0).
            SelectSessionsMatchingCriteria(true, 0, oCriteria);
        }

        /// <summary>
        /// Selects the sessions that match (after clearing the selection if bClearSelection), at most iMaxMatches (0: all).
        /// </summary>
        public void SelectSessionsMatchingCriteria(bool bClearSelection, int iMaxMatches, Predicate<Session> oCriteria)
        {
            FiddlerApplication.SuppressReportUpdates = true;
            lvSessions.BeginUpdate();
            if (bClearSelection) lvSessions.SelectedItems.Clear();
            ListViewItem oFirst = null;
            int iMatches = 0;
            foreach (ListViewItem oLVI in lvSessions.Items)
            {
                // With iMaxMatches 2 the scan stops before a third match is selected; 0 or less
                // means no limit.
                if ((iMaxMatches > 0) && (iMatches >= iMaxMatches)) break;
                if (!oCriteria((Session)oLVI.Tag)) continue;
                oLVI.Selected = true;
                iMatches++;
                if (null == oFirst) oFirst = oLVI;
            }
            // Scrolls the first newly selected row into view.
            if (null != oFirst) oFirst.EnsureVisible();
            lvSessions.EndUpdate();
            FiddlerApplication.SuppressReportUpdates = false;
            // One refresh for the whole change, since selection reports were suppressed above.
            lvSessions_SelectedIndexChanged(lvSessions, EventArgs.Empty);
        }

        private void lvSessions_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Bulk operations set this flag and call this handler themselves once they finish.
            if (FiddlerApplication.SuppressReportUpdates) return;
            UpdateStatusBar();
            actUpdateInspector(true, true);
            actUpdateStatistics();
        }

        public void updateSession(Session oSession)
        {
            // Off the UI thread it posts itself and returns, like SetStatusText.
            if (InvokeRequired)
            {
                BeginInvoke(new Action<Session>(updateSession), oSession);
                return;
            }
            UpdateSessionViewItem_VerifiedID(oSession, oSession.ViewItem);
        }

        /// <summary>
        /// Rewrites the row, if it is still this session's row in the list.
        /// </summary>
        internal void UpdateSessionViewItem_VerifiedID(Session oSession, ListViewItem oLVI)
        {
            // The row must still carry this session and still sit in lvSessions; a removed or
            // reused row is left alone.
            if ((null != oLVI) && (oSession == oLVI.Tag) && (lvSessions == oLVI.ListView))
            {
                SessionListView.UpdateSessionViewItem(oSession, oLVI);
            }
        }

        public void actRefreshUI()
        {
            RefreshIfUnderLimit();
            actUpdateInspector(true, true);
            UpdateStatusBar();
        }

        /// <summary>
        /// The default action on a session (double-click, Enter): show it in the Inspectors.
        /// </summary>
        public void DoSessionAction()
        {
            // The Inspectors tab may have been closed with a middle click, so it is added again
            // before being selected.
            if (!tabsViews.TabPages.Contains(pageInspector)) tabsViews.TabPages.Add(pageInspector);
            tabsViews.SelectedTab = pageInspector;
            actUpdateInspector(true, true);
        }

        public void actSessionMark(Color oColor)
        {
            foreach (Session oSession in GetSelectedSessions())
            {
                // Color.Empty removes both flags and so unmarks; any other colour is stored in its
                // HTML form and the row is flagged bold.
                oSession["ui-color"] = oColor.IsEmpty ? null : ColorTranslator.ToHtml(oColor);
                oSession["ui-bold"] = oColor.IsEmpty ? null : "user-marked";
                UpdateSessionViewItem_VerifiedID(oSession, oSession.ViewItem);
            }
        }

        private void MarkStrikethroughMenuItem_Click(object sender, EventArgs e)
        {
            foreach (Session oSession in GetSelectedSessions())
            {
                // Toggles: a missing flag is set to "userset", and a present one is removed.
                oSession["ui-strikeout"] = (null == oSession["ui-strikeout"]) ? "userset" : null;
                UpdateSessionViewItem_VerifiedID(oSession, oSession.ViewItem);
            }
        }

        private void ContextMarkStrikethroughMenuItem_Click(object sender, EventArgs e)
        {
            MarkStrikethroughMenuItem_Click(sender, e);
        }

        /// <summary>
        /// Unlocks a completed session for editing in the inspectors (flag x-Unlocked), or locks it again.
        /// </summary>
        public void ToggleUnlock()
        {
            // Acts only when exactly one session is selected and it has reached Done; sessions
            // still in flight stay as they are.
            Session oSession = (1 == lvSessions.SelectedCount) ? GetFirstSelectedSession() : null;
            if ((null == oSession) || (oSession.state < SessionStates.Done)) return;
            // The flag's presence decides the toggle, whatever its value.
            oSession["x-Unlocked"] = oSession.oFlags.ContainsKey("x-Unlocked") ? null : "true";
            UpdateSessionViewItem_VerifiedID(oSession, oSession.ViewItem);
            actUpdateInspector(true, true);
        }

        #endregion

        #region Archives, saving and copying

        internal bool actLoadSessionArchive(string sFilename)
        {
            // The delegate answers a password request with the user's input, or null when the
            // prompt is cancelled.
            Session[] arrSessions = Utilities.ReadSessionArchive(sFilename, delegate (string sSAZ, string sInnerFile)
            {
                return frmPrompt.GetUserString("Password-Protected Session Archive", "Enter the password for\n" + sSAZ, string.Empty, true, frmPrompt.PromptIcon.Password);
            });
            if (null == arrSessions)
            {
                // A null result for a file that does not exist fails without a message; only an
                // existing file that could not be read is reported.
                if (File.Exists(sFilename))
                {
                    FiddlerApplication.DoNotifyUser("'" + sFilename + "' could not be read as a Session Archive.\n\nFile > Load Archive can try to repair it (file type '修复损坏').", "Load Failed", MessageBoxIcon.Warning);
                }
                return false;
            }
            AddSessionsToList(arrSessions);
            // Only a successful load goes into the recent archives.
            m_SessionArchiveRecents.AddToList(sFilename);
            SetStatusText(String.Format("Loaded {0} sessions from {1}", arrSessions.Length, sFilename));
            return true;
        }

        private void OnRecentArchiveClick(object sender, EventArgs e)
        {
            // The menu item's Tag carries the archive path.
            OpenRecentArchive((sender as MenuItem).Tag as string);
        }

        public void SaveAll_miClick()
        {
            SaveSessionArchive(GetAllSessions());
        }

        public void actSaveSessionsToZip()
        {
            SaveSessionArchive(GetSelectedSessions());
        }

        /// <summary>
        /// Asks where to save; the type "密码保护 SAZ" (the second) also asks for a password: an empty one saves plain.
        /// </summary>
        private void SaveSessionArchive(Session[] arrSessions)
        {
            // Nothing to save, or a cancelled dialog, returns before any password prompt.
            if ((arrSessions.Length < 1) || (DialogResult.OK != SaveArchiveDialog.ShowDialog(this))) return;
            string sFilename = SaveArchiveDialog.FileName;
            string sPassword = null;
            // FilterIndex counts from 1, so 2 is the dialog's second file type.
            if (2 == SaveArchiveDialog.FilterIndex)
            {
                sPassword = frmPrompt.GetUserString("Password-Protect Session Archive", "Enter the password that will protect\n" + sFilename, string.Empty, true, frmPrompt.PromptIcon.Password);
                // Cancelling the password prompt cancels the whole save.
                if (null == sPassword) return;
            }
            if (Utilities.WriteSessionArchive(sFilename, arrSessions, sPassword))
            {
                // Only a successful write goes into the recent archives and the status text.
                m_SessionArchiveRecents.AddToList(sFilename);
                SetStatusText(String.Format("Saved {0} sessions to {1}", arrSessions.Length, sFilename));
            }
        }

        /// <summary>
        /// Asks where to save (SaveFileDialog, prefilled with sName) and writes the bytes; false when cancelled.
        /// </summary>
        private bool SaveBytesAs(string sName, byte[] arrData)
        {
            SaveFileDialog.FileName = sName;
            // Returns true after OK even when the write fails (the error is reported), so only a
            // cancel stops the callers' loops.
            if (DialogResult.OK != SaveFileDialog.ShowDialog(this)) return false;
            try
            {
                File.WriteAllBytes(SaveFileDialog.FileName, arrData);
                SetStatusText("Saved " + SaveFileDialog.FileName);
            }
            catch (Exception eX)
            {
                FiddlerApplication.ReportException(eX, "Save Failed");
            }
            return true;
        }

        private static byte[] Join(params byte[][] arrParts)
        {
            MemoryStream oStream = new MemoryStream();
            foreach (byte[] arrPart in arrParts)
            {
                // Null parts are skipped, which lets callers pass null to leave out a body.
                if (null != arrPart) oStream.Write(arrPart, 0, arrPart.Length);
            }
            return oStream.ToArray();
        }

        private static byte[] RequestBytes(Session oSession, bool bHeadersOnly)
        {
            // A session without request headers contributes no bytes.
            if (!Utilities.HasHeaders(oSession.oRequest)) return Utilities.emptyByteArray;
            return Join(oSession.oRequest.headers.ToByteArray(true, true, true), bHeadersOnly ? null : oSession.requestBodyBytes);
        }

        private static byte[] ResponseBytes(Session oSession, bool bHeadersOnly)
        {
            // A session without a response contributes no bytes to the response half.
            if (!oSession.bHasResponse) return Utilities.emptyByteArray;
            return Join(oSession.oResponse.headers.ToByteArray(true, true), bHeadersOnly ? null : oSession.responseBodyBytes);
        }

        /// <summary>
        /// The sessions as text: each request then its response, sessions divided by a rule.
        /// </summary>
        private static byte[] SessionsBytes(Session[] arrSessions, bool bHeadersOnly)
        {
            byte[] arrCRLF = Encoding.ASCII.GetBytes("\r\n");
            byte[] arrRule = Encoding.ASCII.GetBytes("\r\n------------------------------------------------------------------\r\n\r\n");
            List<byte[]> listParts = new List<byte[]>();
            foreach (Session oSession in arrSessions)
            {
                // The rule goes between sessions, never before the first one.
                if (listParts.Count > 0) listParts.Add(arrRule);
                listParts.Add(RequestBytes(oSession, bHeadersOnly));
                // A CRLF separates each request from its response.
                listParts.Add(arrCRLF);
                listParts.Add(ResponseBytes(oSession, bHeadersOnly));
            }
            return Join(listParts.ToArray());
        }

        public void actSaveSessions()
        {
            Session[] arrSessions = GetSelectedSessions();
            // The suggested name counts the sessions, e.g. 3 selected suggest "3_Full.txt".
            if (arrSessions.Length > 0) SaveBytesAs(arrSessions.Length + "_Full.txt", SessionsBytes(arrSessions, false));
        }

        public void actSaveHeaders()
        {
            Session[] arrSessions = GetSelectedSessions();
            if (arrSessions.Length > 0) SaveBytesAs(arrSessions.Length + "_Headers.txt", SessionsBytes(arrSessions, true));
        }

        public void actSaveRequests()
        {
            foreach (Session oSession in GetSelectedSessions())
            {
                // One dialog per session; cancelling any of them stops the rest, while sessions
                // without request headers are skipped with no dialog.
                if (Utilities.HasHeaders(oSession.oRequest) && !SaveBytesAs(oSession.id + "_Request.txt", RequestBytes(oSession, false))) return;
            }
        }

        public void actSaveResponses()
        {
            foreach (Session oSession in GetSelectedSessions())
            {
                if (oSession.bHasResponse && !SaveBytesAs(oSession.id + "_Response.txt", ResponseBytes(oSession, false))) return;
            }
        }

        public void actSaveSessionRequestBody()
        {
            foreach (Session oSession in GetSelectedSessions())
            {
                if (!Utilities.HasHeaders(oSession.oRequest)) continue;
                // The extension comes from the request's Content-Type, e.g. a name like
                // "12_RequestBody" plus that extension.
                string sName = oSession.id + "_RequestBody" + Utilities.FileExtensionForMIMEType(oSession.oRequest["Content-Type"]);
                // A missing body is saved as an empty file.
                if (!SaveBytesAs(sName, oSession.requestBodyBytes ?? Utilities.emptyByteArray)) return;
            }
        }

        /// <summary>
        /// Saves each selected response body, decoded (chunking, gzip/deflate); the session keeps its own bytes.
        /// </summary>
        public void actSaveSessionResponseBody()
        {
            foreach (Session oSession in GetSelectedSessions())
            {
                if (!oSession.bHasResponse) continue;
                // Decoding works on a copy, so the session's stored body stays as it was.
                byte[] arrBody = Utilities.Dupe(oSession.responseBodyBytes);
                try
                {
                    Utilities.utilDecodeHTTPBody(oSession.oResponse.headers, ref arrBody);
                }
                catch (Exception eX)
                {
                    // On failure, arrBody is saved as it stands after the exception.
                    FiddlerApplication.Log.LogFormat("Session #{0}: the body is saved as it is: {1}", oSession.id, ExceptionText.Describe(eX));
                }
                if (!SaveBytesAs(oSession.SuggestedFilename, arrBody ?? Utilities.emptyByteArray)) return;
            }
        }

        private void CopySessionsText(Func<Session, string> oLine)
        {
            StringBuilder sbText = new StringBuilder();
            foreach (Session oSession in GetSelectedSessions()) sbText.Append(oLine(oSession));
            // An empty result, such as nothing selected, leaves the clipboard untouched.
            if (sbText.Length > 0) Utilities.CopyToClipboard(sbText.ToString());
        }

        public void actSessionCopyURL()
        {
            CopySessionsText(oS => oS.fullUrl + "\r\n");
        }

        /// <summary>
        /// The list's columns of each selected row, tab-separated.
        /// </summary>
        public void actSessionCopySummary()
        {
            CopySessionsText(delegate (Session oS)
            {
                List<string> listCells = new List<string>();
                // Cells are taken in column order from the session's own row.
                foreach (ListViewItem.ListViewSubItem oCell in oS.ViewItem.SubItems) listCells.Add(oCell.Text);
                return String.Join("\t", listCells.ToArray()) + "\r\n";
            });
        }

        /// <summary>
        /// One line for each request and one for its response status.
        /// </summary>
        public void actSessionCopyHeadlines()
        {
            // The request line, then, when there is a response, its status text with the MIME type
            // in parentheses, then a blank line; without a response only the request line and the
            // blank line.
            CopySessionsText(oS => oS.RequestMethod + " " + oS.fullUrl + "\r\n" +
                (oS.bHasResponse ? oS.oResponse.headers.HTTPResponseStatus + " (" + oS.oResponse.MIMEType + ")\r\n" : String.Empty) + "\r\n");
        }

        public void actSessionCopyHeaders()
        {
            // Each session is turned into text on its own, so sessions are parted by the added
            // line breaks rather than the rule.
            CopySessionsText(oS => Encoding.UTF8.GetString(SessionsBytes(new Session[] { oS }, true)) + "\r\n");
        }

        public void actSessionCopy()
        {
            CopySessionsText(oS => Encoding.UTF8.GetString(SessionsBytes(new Session[] { oS }, false)) + "\r\n\r\n");
        }

        #endregion

        #region Paste and drop

        /// <summary>
        /// A completed GET of http://localhost/NAME whose response carries the data.
        /// </summary>
        private static Session MakeSession(string sName, string sMIMEType, byte[] arrBody)
        {
            // The name is percent-escaped into the path, e.g. "my file.txt" gives
            // "/my%20file.txt".
            byte[] arrRequest = Encoding.UTF8.GetBytes("GET /" + Uri.EscapeDataString(sName) + " HTTP/1.1\r\nHost: localhost\r\n\r\n");
            // Content-Length is the body's byte count, so the response describes exactly the data
            // that follows.
            byte[] arrHeaders = Encoding.UTF8.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: " + sMIMEType + "\r\nContent-Length: " + arrBody.Length + "\r\n\r\n");
            return new Session(arrRequest, Join(arrHeaders, arrBody));
        }

        /// <summary>
        /// Archives (.saz) are loaded; any other file becomes a session whose response is the file.
        /// </summary>
        private void ImportFiles(string[] arrFiles)
        {
            List<Session> listSessions = new List<Session>();
            foreach (string sFile in arrFiles)
            {
                // Names passing OICEndsWithAny(".saz") are loaded as archives.
                if (sFile.OICEndsWithAny(".saz"))
                {
                    // Each archive is listed at once by actLoadSessionArchive; the other files are
                    // gathered and added together at the end.
                    actLoadSessionArchive(sFile);
                }
                else if (File.Exists(sFile))
                {
                    // Paths that are not existing files, such as folders, are skipped.
                    listSessions.Add(MakeSession(Path.GetFileName(sFile), "application/octet-stream", File.ReadAllBytes(sFile)));
                }
            }
            // Runs even when no files were gathered.
            AddSessionsToList(listSessions.ToArray());
        }

        internal void PasteFiles()
        {
            StringCollection oFiles = Clipboard.GetFileDropList();
            string[] arrFiles = new string[oFiles.Count];
            oFiles.CopyTo(arrFiles, 0);
            ImportFiles(arrFiles);
        }

        internal void PasteImage()
        {
            using (Image oImage = Clipboard.GetImage())
            using (MemoryStream oStream = new MemoryStream())
            {
                // Whatever format the clipboard image had, it is stored as PNG.
                oImage.Save(oStream, ImageFormat.Png);
                AddSessionsToList(new Session[] { MakeSession("Clipboard.png", "image/png", oStream.ToArray()) });
            }
        }

        /// <summary>
        /// Text that starts with a request line is taken as a raw request, followed by its raw response
        /// if a line starts with "HTTP/"; any other text becomes the body of a text/plain response.
        /// </summary>
        internal void PasteText()
        {
            string sText = Clipboard.GetText();
            if (String.IsNullOrEmpty(sText)) return;
            Session oSession;
            // The first line must be a method, a target and an HTTP/x.y version, then a line
            // break, e.g. "GET / HTTP/1.1".
            if (Regex.IsMatch(sText, @"^[A-Za-z]+ \S+ HTTP/\d\.\d\r?\n"))
            {
                // The request line's own "HTTP/" follows a space, not a newline, so it does not
                // match. The + 1 steps past the newline, e.g. a newline at 80 gives 81; not found,
                // -1 + 1 gives 0 and the text is taken as a request only.
                int ixResponse = sText.IndexOf("\nHTTP/", StringComparison.Ordinal) + 1;
                oSession = (ixResponse > 0)
                    ? new Session(Encoding.UTF8.GetBytes(sText.Substring(0, ixResponse)), Encoding.UTF8.GetBytes(sText.Substring(ixResponse)))
                    : new Session(Encoding.UTF8.GetBytes(sText), null);
            }
            else
            {
                oSession = MakeSession("Clipboard.txt", "text/plain; charset=utf-8", Encoding.UTF8.GetBytes(sText));
            }
            AddSessionsToList(new Session[] { oSession });
        }

        private void lvSessions_DragEnter(object sender, DragEventArgs e)
        {
            // Only files can be dropped on the list.
            e.Effect = e.Data.GetDataPresent(DataFormats.FileDrop) ? DragDropEffects.Copy : DragDropEffects.None;
        }

        private void lvSessions_DragDrop(object sender, DragEventArgs e)
        {
            string[] arrFiles = e.Data.GetData(DataFormats.FileDrop) as string[];
            if (null != arrFiles) ImportFiles(arrFiles);
        }

        private void lvSessions_ItemDrag(object sender, ItemDragEventArgs e)
        {
            Session[] arrSessions = GetSelectedSessions();
            // The Session[] itself is the drag data, which txtExec and tabsViews look for by type.
            if (arrSessions.Length > 0) lvSessions.DoDragDrop(arrSessions, DragDropEffects.Copy);
        }

        private void txtExec_DragOver(object sender, DragEventArgs e)
        {
            // Sessions, files or text can be dropped on the command box.
            bool bAccept = e.Data.GetDataPresent(typeof(Session[])) || e.Data.GetDataPresent(DataFormats.FileDrop) || e.Data.GetDataPresent(DataFormats.Text);
            e.Effect = bAccept ? DragDropEffects.Copy : DragDropEffects.None;
        }

        /// <summary>
        /// Dropped sessions give their URLs, files their paths, text itself.
        /// </summary>
        private void txtExec_DragDrop(object sender, DragEventArgs e)
        {
            List<string> listParts = new List<string>();
            Session[] arrSessions = e.Data.GetData(typeof(Session[])) as Session[];
            string[] arrFiles = e.Data.GetData(DataFormats.FileDrop) as string[];
            // Sessions win over files, and files over text, when the data offers more than one
            // format.
            if (null != arrSessions)
            {
                foreach (Session oSession in arrSessions) listParts.Add(oSession.fullUrl);
            }
            else if (null != arrFiles)
            {
                listParts.AddRange(arrFiles);
            }
            else
            {
                // Neither sessions nor files, so the text format that DragOver accepted.
                listParts.Add(e.Data.GetData(DataFormats.Text) as string);
            }
            // Replaces the selection, or inserts at the caret, with the parts joined by spaces.
            txtExec.SelectedText = String.Join(" ", listParts.ToArray());
            txtExec.Focus();
        }

        private void tabsViews_DragOver(object sender, DragEventArgs e)
        {
            if (!e.Data.GetDataPresent(typeof(Session[])))
            {
                e.Effect = DragDropEffects.None;
                return;
            }
            // A session drag over a tab header switches to that tab, so the drop can land on its
            // page.
            TabPage oPage = TabAt(tabsViews, tabsViews.PointToClient(new Point(e.X, e.Y)));
            if (null != oPage) tabsViews.SelectedTab = oPage;
            e.Effect = DragDropEffects.Copy;
        }

        #endregion

        #region Keys and mouse

        private void frmViewer_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyData == (Keys.Alt | Keys.Q))
            {
                txtExec.Focus();
                txtExec.SelectAll();
            }
            else if (e.KeyData == (Keys.Control | Keys.W))
            {
                OnCompareClick(sender, e);
            }
            else
            {
                // Other keys stay unhandled and reach the focused control.
                return;
            }
            e.Handled = e.SuppressKeyPress = true;
        }

        /// <summary>
        /// The session list's shortcuts that the menus only show as text.
        /// </summary>
        private void lvSessions_KeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl with a top-row digit 0 to 6 marks the selection, e.g. Ctrl+2 gives index 2,
            // Blue, and Ctrl+0 gives Color.Empty, which unmarks.
            if ((e.Modifiers == Keys.Control) && (e.KeyCode >= Keys.D0) && (e.KeyCode <= Keys.D6))
            {
                actSessionMark(arrMarkColors[e.KeyCode - Keys.D0]);
                e.Handled = e.SuppressKeyPress = true;
                return;
            }
            // KeyData includes the modifiers, so a plain key such as R or Delete matches only when
            // no modifier is held, unless a case lists one.
            switch (e.KeyData)
            {
                case Keys.Delete: actRemoveSelectedSessions(); break;
                case Keys.Shift | Keys.Delete: actRemoveUnselectedSessions(); break;
                case Keys.Control | Keys.X: OnRemoveAllClick(sender, e); break;
                case Keys.Control | Keys.A: actSelectAll(); break;
                case Keys.Control | Keys.C: actSessionCopySummary(); break;
                case Keys.Control | Keys.U: actSessionCopyURL(); break;
                case Keys.Control | Keys.Shift | Keys.C: actSessionCopyHeaders(); break;
                case Keys.Control | Keys.Shift | Keys.S: actSessionCopy(); break;
                case Keys.Control | Keys.Shift | Keys.T: actSessionCopyHeadlines(); break;
                case Keys.OemMinus:
                case Keys.Subtract: MarkStrikethroughMenuItem_Click(sender, e); break;
                case Keys.M: CommentSelectedSessions(); break;
                case Keys.R:
                // R and Shift+R both reissue with false; E reissues with true.
                case Keys.Shift | Keys.R: actReissueSelected(false); break;
                case Keys.U:
                // U and Shift+U both run the unconditional reissue.
                case Keys.Shift | Keys.U: actUnconditionallyReissueSelected(); break;
                case Keys.E: actReissueSelected(true); break;
                case Keys.V: ReissueWithProxy(); break;
                case Keys.S: ReplaySequentialMenuItem_Click(sender, e); break;
                case Keys.P: OnSelectParentClick(sender, e); break;
                case Keys.C: OnSelectChildrenClick(sender, e); break;
                case Keys.D: OnSelectDuplicatesClick(sender, e); break;
                case Keys.F2: ToggleUnlock(); break;
                case Keys.Enter: DoSessionAction(); break;
                case Keys.Shift | Keys.Enter: actInspectInNewWindow(); break;
                default: return;
            }
            e.Handled = e.SuppressKeyPress = true;
        }

        private void lvSessions_KeyUp(object sender, KeyEventArgs e)
        {
            // The list's keys act on KeyDown (lvSessions_KeyDown).
        }

        /// <summary>
        /// Alt+Click selects the sessions with the same value in the clicked column.
        /// </summary>
        private void lvSessions_MouseClick(object sender, MouseEventArgs e)
        {
            // A left click with Alt as the only modifier held.
            if ((MouseButtons.Left == e.Button) && (Keys.Alt == ModifierKeys))
            {
                // lastContextPoint is set first so it names this click, in screen coordinates, as
                // a context menu opening would.
                lastContextPoint = lvSessions.PointToScreen(e.Location);
                OnSelectMatchingColumnClick(sender, e);
            }
        }

        private void txtExec_TextChanged(object sender, EventArgs e)
        {
            // Commands run on Enter (txtExec_KeyUp).
        }

        private void txtExec_KeyUp(object sender, KeyEventArgs e)
        {
            if (Keys.Enter == e.KeyCode)
            {
                // Blank input is ignored; the box is cleared only when actQuickExec returns true,
                // so a command that fails stays to be edited.
                if (txtExec.Text.Trim().Length > 0 && actQuickExec(txtExec.Text.Trim())) txtExec.Clear();
            }
            else if (Keys.Escape == e.KeyCode)
            {
                // Escape drops the command and gives the focus back to the session list.
                txtExec.Clear();
                lvSessions.Focus();
            }
        }

        #endregion

        #region Layout and tabs

        /// <summary>
        /// 0: session list left of the inspectors, 1: above them (stacked), 2: above them, request beside response (wide).
        /// </summary>
        public void OrientScreenLayout(int iLayout)
        {
            // Any value outside 0 to 2 falls back to 0.
            if ((iLayout < 0) || (iLayout > 2)) iLayout = 0;
            SuspendLayout();
            pnlSessions.Dock = splitterMain.Dock = (0 == iLayout) ? DockStyle.Left : DockStyle.Top;
            // The session pane starts at 2/5 of the window, e.g. 400 of a 1000-pixel width in
            // layout 0, otherwise 2/5 of the height.
            if (0 == iLayout) pnlSessions.Width = ClientSize.Width * 2 / 5; else pnlSessions.Height = ClientSize.Height * 2 / 5;
            tabsRequest.Dock = splitterInspector.Dock = (2 == iLayout) ? DockStyle.Left : DockStyle.Top;
            splitterMain.Size = splitterInspector.Size = new Size(3, 3);
            // Layout is resumed before sizing tabsRequest, so pageInspector's ClientSize already
            // reflects the new docking.
            ResumeLayout(true);
            if (2 == iLayout) tabsRequest.Width = pageInspector.ClientSize.Width / 2; else tabsRequest.Height = pageInspector.ClientSize.Height / 2;
            miViewDefault.Checked = (0 == iLayout);
            miViewStacked.Checked = (1 == iLayout);
            miViewWide.Checked = (2 == iLayout);
            // Stored so frmViewer_Load opens the same layout next time.
            FiddlerApplication.Prefs.SetInt32Pref("fiddler.ui.layout.mode", iLayout);
        }

        /// <summary>
        /// Collapses a docked pane to iCollapsed, or gives back the size it had (half its parent if none).
        /// </summary>
        private static void ToggleDockedSize(Control oPane, int iCollapsed, ref int iRestore)
        {
            // A left-docked pane toggles its width; any other pane toggles its height.
            bool bWidth = (DockStyle.Left == oPane.Dock);
            int iNow = bWidth ? oPane.Width : oPane.Height;
            int iNew = iCollapsed;
            // At the collapsed size it gives back the remembered size, or half the parent when
            // nothing larger was remembered; otherwise it remembers the current size and
            // collapses. E.g. width 500, collapse to 0: 500 is remembered, the width becomes 0,
            // and the next call restores 500.
            if (iNow == iCollapsed)
            {
                iNew = (iRestore > iCollapsed) ? iRestore : (bWidth ? oPane.Parent.ClientSize.Width : oPane.Parent.ClientSize.Height) / 2;
            }
            else
            {
                iRestore = iNow;
            }
            if (bWidth) oPane.Width = iNew; else oPane.Height = iNew;
        }

        /// <summary>
        /// Narrows the session list to its first two columns, or widens it again.
        /// </summary>
        public void actToggleSquish()
        {
            // The collapsed width is the first two columns plus a scrollbar and 4 pixels; it
            // shares its remembered size with splitterMain's double-click.
            ToggleDockedSize(pnlSessions, NumberColumnHeader.Width + ResultColumnHeader.Width + SystemInformation.VerticalScrollBarWidth + 4, ref iRestoreSessionsSize);
        }

        private void splitterMain_DoubleClick(object sender, EventArgs e)
        {
            // Collapses the session pane fully, sharing the remembered size with actToggleSquish.
            ToggleDockedSize(pnlSessions, 0, ref iRestoreSessionsSize);
        }

        private void splitterInspector_DoubleClick(object sender, EventArgs e)
        {
            ToggleDockedSize(tabsRequest, 0, ref iRestoreRequestSize);
        }

        /// <summary>
        /// Called with the check mark as it was: turns autoscroll over and keeps both check marks in step.
        /// </summary>
        public void SmoothAutoScrollLists(bool bWasOn)
        {
            // Given the old state, all three take its inverse: passing true turns autoscroll off.
            AutoScrollSessionListMenuItem.Checked = miAutoScroll.Checked = lvSessions.AutoScrollNewItems = !bWasOn;
        }

        private static TabPage TabAt(TabControl oTabs, Point ptClient)
        {
            // Returns the page whose tab header contains the point, or null when the point is over
            // no header.
            for (int i = 0; i < oTabs.TabCount; i++)
            {
                if (oTabs.GetTabRect(i).Contains(ptClient)) return oTabs.TabPages[i];
            }
            return null;
        }

        private void tabsViews_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Only the tab now shown is refreshed.
            if (tabsViews.SelectedTab == pageStatistics) actUpdateStatistics();
            else if (tabsViews.SelectedTab == pageInspector) actUpdateInspector(true, true);
        }

        /// <summary>
        /// A middle click closes a tab (View and Help > Welcome bring it back).
        /// </summary>
        private void tabsViews_MouseClick(object sender, MouseEventArgs e)
        {
            TabPage oPage = TabAt(tabsViews, e.Location);
            // Only a middle click on a tab header removes that page.
            if ((MouseButtons.Middle == e.Button) && (null != oPage)) tabsViews.TabPages.Remove(oPage);
        }

        private void tabsRequest_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Only the request side needs refreshing when a request inspector tab changes.
            actUpdateInspector(true, false);
        }

        private void tabsResponse_SelectedIndexChanged(object sender, EventArgs e)
        {
            actUpdateInspector(false, true);
        }

        /// <summary>
        /// A right click first selects the inspector under the mouse, which the inspector menu acts on.
        /// </summary>
        private void tabsRequest_MouseClick(object sender, MouseEventArgs e)
        {
            TabControl oTabs = (TabControl)sender;
            TabPage oPage = TabAt(oTabs, e.Location);
            // Both inspector tab controls share this handler, which works on whichever control
            // sent the click.
            if ((MouseButtons.Right == e.Button) && (null != oPage)) oTabs.SelectedTab = oPage;
        }

        private void tabsResponse_MouseClick(object sender, MouseEventArgs e)
        {
            tabsRequest_MouseClick(sender, e);
        }

        #endregion

        #region Breakpoints and the inspector bars

        private Session GetPausedSession()
        {
            Session oSession = GetFirstSelectedSession();
            // Only a selected session paused at a request or response breakpoint counts; otherwise
            // null, and the breakpoint buttons do nothing.
            return ((null != oSession) && IsBreakpointState(oSession.state)) ? oSession : null;
        }

        /// <summary>
        /// Run to completion: the session goes on with no further breakpoint.
        /// </summary>
        private void btnTamperSendClient_Click(object sender, EventArgs e)
        {
            Session oSession = GetPausedSession();
            if (null == oSession) return;
            // Clearing x-breakresponse drops any pending response breakpoint before the session
            // resumes.
            oSession["x-breakresponse"] = null;
            oSession["x-RunToCompletion"] = "button";
            oSession.ThreadResume();
        }

        /// <summary>
        /// Break on response: the request goes on and the session stops again when its response arrives.
        /// </summary>
        private void btnTamperSendServer_Click(object sender, EventArgs e)
        {
            Session oSession = GetPausedSession();
            // Only a session paused at its request can go on with a break on response.
            if ((null == oSession) || (SessionStates.HandTamperRequest != oSession.state)) return;
            oSession["x-breakresponse"] = "button";
            oSession.ThreadResume();
        }

        /// <summary>
        /// Gives the paused session the response picked in the list (a file of the Responses or
        /// ResponseTemplates folder, or one found with "Find a file...").
        /// </summary>
        private void cbxLoadFrom_SelectionChangeCommitted(object sender, EventArgs e)
        {
            Session oSession = GetPausedSession();
            int iPicked = cbxLoadFrom.SelectedIndex;
            // Index 0 is the resting entry the list goes back to, so picking it does nothing.
            if ((null == oSession) || (iPicked < 1)) return;
            string sFilename = cbxLoadFrom.Items[iPicked].ToString();
            // The last entry opens a file dialog in the Responses folder; a cancel leaves
            // sFilename null.
            if (iPicked == cbxLoadFrom.Items.Count - 1)
            {
                using (OpenFileDialog oDialog = new OpenFileDialog())
                {
                    oDialog.InitialDirectory = CONFIG.GetPath("Responses");
                    sFilename = (DialogResult.OK == oDialog.ShowDialog(this)) ? oDialog.FileName : null;
                }
            }
            // Reset before the null check, so the list returns to index 0 even when the dialog is
            // cancelled.
            cbxLoadFrom.SelectedIndex = 0;
            if (null == sFilename) return;
            AutoResponder.RespondWithFile(oSession, sFilename);
            // The session is put in the response-breakpoint state, so it stays paused with the new
            // response shown in the inspectors.
            oSession.state = SessionStates.HandTamperResponse;
            UpdateSessionViewItem_VerifiedID(oSession, oSession.ViewItem);
            actUpdateInspector(true, true);
        }

        /// <summary>
        /// Reissues the selected requests one after another: each is sent when the one before has finished.
        /// </summary>
        private void ReplaySequentialMenuItem_Click(object sender, EventArgs e)
        {
            FiddlerApplication.oTelemetry.TrackFeature("InspectTraffic", "SessionsList.ContextMenu", "Replay.Sequential");
            // Sessions without request headers are left out of the replay.
            Session[] arrSessions = Array.FindAll(GetSelectedSessions(), oS => Utilities.HasHeaders(oS.oRequest));
            StringDictionary oFlags = BuildReissueHeaders();
            int iNext = 0;
            // Declared before it is assigned, so the delegate can pass itself on to SendNext.
            EventHandler<StateChangeEventArgs> oOnStateChange = null;
            oOnStateChange = delegate (object oSender, StateChangeEventArgs oArgs)
            {
                // Handed to each SendRequest, this runs on that request's state changes: at Done
                // or later the next index goes out, with iNext shared by the closure. E.g. 3
                // sessions: the first goes below, the second when it finishes, the third after
                // that.
                if ((oArgs.newState >= SessionStates.Done) && (iNext < arrSessions.Length)) SendNext(arrSessions[iNext++], oFlags, oOnStateChange);
            };
            if (arrSessions.Length > 0) SendNext(arrSessions[iNext++], oFlags, oOnStateChange);
        }

        private static void SendNext(Session oSession, StringDictionary oFlags, EventHandler<StateChangeEventArgs> oOnStateChange)
        {
            FiddlerApplication.oProxy.SendRequest(oSession.oRequest.headers, oSession.requestBodyBytes, oFlags, oOnStateChange);
        }

        private void btnPromptHTTPS_Click(object sender, EventArgs e)
        {
            actShowOptions("HTTPS");
        }

        private void btnResponseBodyDropped_Click(object sender, EventArgs e)
        {
            FiddlerApplication.DoNotifyUser("The response body was not kept, to save memory. Reissue the request (R) to get it again.", "Response Body Dropped", MessageBoxIcon.Information);
        }

        #endregion
    }
}
