/*
 * Runs the session list's right-click menu and the tray icon menu for the main viewer form. Each
 * click handler reads the current selection from lvSessions and either works on those Session
 * objects directly or hands off to act* helpers elsewhere in the form. mnuSessionContext_Popup
 * runs when the menu opens: it enables items by selection count and saves the cursor position in
 * lastContextPoint, which the column-based copy and match handlers later turn back into a column
 * index. The hide submenu is rebuilt each time it opens, as closures that select matching rows and
 * then call actRemoveSelectedSessions. Reissue and cache-verification paths resend captured
 * requests through oProxy.SendRequest, using extra flags from BuildReissueHeaders, and
 * CompareSessionResponses colours and comments the results.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Media;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.XPath;
using System.Xml.Xsl;
using Microsoft.Win32;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Fiddler;

namespace Fiddler
{
    public partial class frmViewer : System.Windows.Forms.Form
    {

        #region Session Context Menu

        /// <summary>
        /// Acts only on the first selected session. The popup enables this item only when that
        /// single session is in ReadingResponse. actRefreshUI follows so the list and inspectors
        /// reflect whatever COMETPeek changed on the session.
        /// </summary>
        private void miSessionCometPeek_Click(object sender, EventArgs e)
        {
            FiddlerApplication.oTelemetry.TrackFeature("InspectTraffic", "SessionsList.ContextMenu", "COMETPeek");
            Session oSession = GetFirstSelectedSession();
            if (null != oSession)
            {
                oSession.COMETPeek();
                FiddlerApplication.UI.actRefreshUI();
            }
        }

        private void miSessionAbort_Click(object sender, EventArgs e)
        {
            FiddlerApplication.oTelemetry.TrackFeature("InspectTraffic", "SessionsList.ContextMenu", "Abort");

            Session[] oSessions = GetSelectedSessions();
            // An empty selection returns here. Otherwise every selected session gets Abort,
            // whatever its state; the popup is what limits when the item can be clicked for a
            // single selection.
            if (oSessions.Length < 1) return;

            foreach (Session s in oSessions) s.Abort();
        }

        private void miSessionUnlock_Click(object sender, EventArgs e)
        {
            // The telemetry value records the item's Checked state as it stands when clicked,
            // before ToggleUnlock runs.
            FiddlerApplication.oTelemetry.TrackFeatureValue("InspectTraffic", "SessionsList.ContextMenu", "Ulock", (miSessionUnlock.Checked ? 1 : 0));
            ToggleUnlock();
        }

        /// <summary>
        /// Sets enabled and visible state for the context menu from the current selection before it
        /// is shown, so the click handlers are normally reached only with a suitable selection
        /// count. Later assignments in this method override earlier ones for the single-selection
        /// case.
        /// </summary>
        private void mnuSessionContext_Popup(object sender, EventArgs e)
        {
            // Stored in screen coordinates. Copy Column and Select Matching Column later pass it
            // through PointToClient to learn which column was right-clicked. It has to be captured
            // here, because by click time the cursor sits over the menu instead of the list.
            lastContextPoint = Cursor.Position;
            miSessionRemoveAll.Enabled = (lvSessions.Items.Count > 0); // Clear All is enabled on non-empty sessions list
            int iCount = lvSessions.SelectedCount;
            // These items only need at least one selected row. Abort and Unlock are narrowed
            // further below when exactly one row is selected.
            miSessionHideMenu.Enabled = miSessionReplay.Enabled = miSessionCopyUrl.Enabled = miSessionCopy.Enabled = miSessionMarkMenu.Enabled = (iCount > 0);
            miSessionRemove.Enabled = miSessionDelete.Enabled = miSessionSaveAs.Enabled = miSessionSave.Enabled = miSessionSaveAll.Enabled = miSessionResume.Enabled = miSessionAbort.Enabled = miSessionComment.Enabled = (iCount > 0);
            // Select and Inspect need exactly one session. Compare needs exactly two. Properties
            // accepts one or two.
            miSessionSelect.Enabled = miSessionInspect.Enabled = (1 == iCount);
            miSessionCompare.Enabled = (2 == iCount);
            miSessionProperties.Enabled = ((1 == iCount) || (2 == iCount));

            // Control column copy
            bool bShowControlColumn = false;
            // The column filter item appears only for a multi-row selection and only when the
            // right-click landed on a control column other than Result. An index of 0 or of -1
            // (outside any column) leaves it hidden.
            if (iCount > 1)
            {
                int iColIndex = lvSessions.GetSubItemIndexFromPoint(lvSessions.PointToClient(lastContextPoint));
                if (iColIndex > 0)
                {
                    bShowControlColumn = SessionListView.IsControlCol(iColIndex) && !((int)SessionColumns.Result == iColIndex);
                }
            }
            miSessionColumnFilter.Visible = bShowControlColumn;

            // The hide submenu is shown only for a single selection, even though it was enabled
            // above for any non-zero count.
            miSessionHideMenu.Visible = (1 == iCount);
            // Filters...
            miSessionHideMenu.MenuItems.Clear();
            // miSessionHideMenu_Popup clears this placeholder and builds the real items when the
            // submenu opens.
            miSessionHideMenu.MenuItems.Add("..."); // Add a nice placeholder so the top-level menu is enabled

            bool bValidForMatch = (2 == iCount);
            if (bValidForMatch)
            {
                // XOR means Clone Response is enabled only when exactly one of the two sessions is
                // past HandTamperResponse. For example, one Done session plus one paused at
                // HandTamperRequest gives true ^ false = true. Two Done sessions give false ^
                // false = false.
                bValidForMatch = ((lvSessions.SelectedItems[0].Tag as Session).state > SessionStates.HandTamperResponse) ^
                                ((lvSessions.SelectedItems[1].Tag as Session).state > SessionStates.HandTamperResponse);
            }
            miSessionCloneResponse.Enabled = bValidForMatch;
            if (1 == iCount)
            {
                Session oS = lvSessions.SelectedItems[0].Tag as Session;
                // With one row selected, Abort stays available for any session not yet Done. It
                // also stays available for finished blind, decrypting or WebSocket tunnels. This
                // overrides the count-based value set above.
                miSessionAbort.Enabled = (oS.state < SessionStates.Done) ||
                                        oS.isAnyFlagSet(SessionFlags.IsBlindTunnel | SessionFlags.IsDecryptingTunnel | SessionFlags.IsWebSocketTunnel);
                // Unlock applies only to completed sessions. Its checkmark mirrors whether the
                // session carries the X-Unlocked flag.
                miSessionUnlock.Enabled = (oS.state >= SessionStates.Done);
                miSessionUnlock.Checked = oS.oFlags.ContainsKey("X-Unlocked");
                miSessionCometPeek.Enabled = (oS.state == SessionStates.ReadingResponse);
            }
            else
            {
                // For zero or several selected rows these are forced off, so a checkmark left from
                // an earlier single selection does not linger.
                miSessionCometPeek.Enabled = miSessionUnlock.Checked = miSessionUnlock.Enabled = false;
            }
        }

        /// <summary>
        /// Rebuilds the submenu every time it opens, from the first selected session. Each item
        /// captures one value from that session in a local variable: the process name prefix, PID,
        /// host, path, URL or MIME type. Its click handler selects every row matching that value,
        /// inside BeginUpdate/EndUpdate, and then removes the selection with
        /// actRemoveSelectedSessions. Only the "show only process" item clears the selection first;
        /// the others add to the existing selection.
        /// </summary>
        private void miSessionHideMenu_Popup(object sender, EventArgs e)
        {
            miSessionHideMenu.MenuItems.Clear();
            Session oS = FiddlerApplication.UI.GetFirstSelectedSession();
            if (null == oS)
            {
                return;
            }
            int iProcessID = oS.LocalProcessID;
            // A zero process ID skips all three process-based items; host, path, URL and MIME
            // items are still built.
            if (0 != iProcessID)
            {
                // A colon is appended after trimming at the first ':'. The prefix match therefore
                // has to reach the colon, and the length test drops the case where only that ':'
                // remains because the process name is empty.
                string strLocalProcess = Utilities.TrimAfter(oS.LocalProcess, ':') + ":";
                if (strLocalProcess.Length > 1)
                {
                    // Lowered for the menu label. The later StartsWith uses OrdinalIgnoreCase, so
                    // case does not affect matching.
                    strLocalProcess = strLocalProcess.ToLower();
                    miSessionHideMenu.MenuItems.Add(string.Format("隐藏 '{0}*'", strLocalProcess)).Click += delegate (object s, EventArgs a)
                    {
                        lvSessions.BeginUpdate();
                        foreach (ListViewItem itmSess in lvSessions.Items)
                        {
                            if (((Session)itmSess.Tag).LocalProcess.StartsWith(strLocalProcess, StringComparison.OrdinalIgnoreCase))
                            {
                                Debug.Assert(((Session)itmSess.Tag).LocalProcess.Contains(strLocalProcess));
                                itmSess.Selected = true;
                            }
                        }
                        lvSessions.EndUpdate();
                        actRemoveSelectedSessions();
                    };
                }
                // Selects every row whose LocalProcessID equals this PID exactly, including the
                // session the menu was opened on.
                miSessionHideMenu.MenuItems.Add(string.Format("隐藏&进程={0}", iProcessID)).Click += delegate (object s, EventArgs a)
                {
                    lvSessions.BeginUpdate();
                    foreach (ListViewItem itmSess in lvSessions.Items)
                    {
                        if (iProcessID == ((Session)itmSess.Tag).LocalProcessID)
                        {
                            itmSess.Selected = true;
                        }
                    }
                    lvSessions.EndUpdate();
                    actRemoveSelectedSessions();
                };
                // Inverse of the item above. The selection is cleared, every row with a different
                // PID is selected, and those rows are removed, leaving only this process's rows.
                miSessionHideMenu.MenuItems.Add(string.Format("仅显示&进程={0}", iProcessID)).Click += delegate (object s, EventArgs a)
                {
                    lvSessions.BeginUpdate();
                    lvSessions.SelectedItems.Clear();
                    foreach (ListViewItem itmSess in lvSessions.Items)
                    {
                        if (iProcessID != ((Session)itmSess.Tag).LocalProcessID)
                        {
                            itmSess.Selected = true;
                        }
                    }
                    lvSessions.EndUpdate();
                    actRemoveSelectedSessions();
                };
            }
            // Read into a local so the closure uses the host as it was when the menu was built,
            // not whatever is selected when the item is clicked.
            string strHost = oS.hostname;
            miSessionHideMenu.MenuItems.Add(string.Format("隐藏 '{0}'", strHost)).Click += delegate (object s, EventArgs a)
            {
                lvSessions.BeginUpdate();
                foreach (ListViewItem itmSess in lvSessions.Items)
                {
                    Session oItem = (Session)itmSess.Tag;
                    if (strHost.Equals(oItem.hostname, StringComparison.OrdinalIgnoreCase) && // If the host is identical AND
                        !(oItem.PathAndQuery.StartsWith("/wsdl") || oItem.PathAndQuery.StartsWith("/soap") || oItem.PathAndQuery.StartsWith("/_vti_bin"))) // Don't remove WebService-y sessions
                    {
                        Debug.Assert(oItem.hostname.Contains(strHost));
                        itmSess.Selected = true;
                    }
                }
                lvSessions.EndUpdate();
                actRemoveSelectedSessions();
            };

            // The item is added only when a non-empty path is obtained. The label is shortened to
            // 32 characters, but the full lowered path is what the handler compares.
            string strPath = Utilities.GetPathAndQuery(oS.PathAndQuery);
            if (!String.IsNullOrEmpty(strPath))
            {
                strPath = strPath.ToLower();
                miSessionHideMenu.MenuItems.Add(string.Format("隐藏 '{0}'",
                        Utilities.PrefixEllipsizeIfNeeded(strPath, 32))).Click += delegate (object s, EventArgs a)
                        {
                            lvSessions.BeginUpdate();
                            foreach (ListViewItem itmSess in lvSessions.Items)
                            {
                                Session oItem = (Session)itmSess.Tag;

                                // Rows with no request object are skipped before their
                                // PathAndQuery is read.
                                if (oItem.oRequest == null) continue;

                                // A whole-string, case-insensitive equality, not a prefix match. A
                                // path with a different query string is not hidden.
                                if (0 == string.Compare(strPath, oItem.PathAndQuery, StringComparison.OrdinalIgnoreCase))
                                {
                                    itmSess.Selected = true;
                                }
                            }
                            lvSessions.EndUpdate();
                            actRemoveSelectedSessions();
                        };
            }

            string strFullURL = oS.fullUrl;
            // Requires both a case-insensitive host match and a fullUrl equal to the captured one
            // under ordinary, case-sensitive string equality.
            miSessionHideMenu.MenuItems.Add("隐藏 Url...").Click += delegate (object s, EventArgs a)
            {
                lvSessions.BeginUpdate();
                foreach (ListViewItem itmSess in lvSessions.Items)
                {
                    Session oItem = (Session)itmSess.Tag;
                    if (0 == string.Compare(strHost, oItem.hostname, StringComparison.OrdinalIgnoreCase) &&
                        (oItem.fullUrl == strFullURL)
                        )
                    {
                        Debug.Assert(oItem.fullUrl.Contains(strFullURL));
                        itmSess.Selected = true;
                    }
                }
                lvSessions.EndUpdate();
                actRemoveSelectedSessions();
            };

            // Remove Content-Type
            if (oS.bHasResponse)
            {
                // The MIME item is offered only when the session has a response with a non-empty
                // MIME type. In the click handler, rows whose oResponse is null are skipped, and
                // the comparison ignores case.
                string strMIMEType = oS.oResponse.MIMEType;
                if (!String.IsNullOrEmpty(strMIMEType))
                {
                    strMIMEType = strMIMEType.ToLower();
                    // A "-" entry renders as a separator, setting the MIME item apart from the
                    // request-based items.
                    miSessionHideMenu.MenuItems.Add("-");
                    miSessionHideMenu.MenuItems.Add(string.Format("隐藏 '{0}'",
                            strMIMEType)).Click += delegate (object s, EventArgs a)
                            {
                                this.lvSessions.BeginUpdate();
                                foreach (ListViewItem itmSess in this.lvSessions.Items)
                                {
                                    Session oItem = (Session)itmSess.Tag;
                                    if ((oItem.oResponse != null) &&
                                        (0 == string.Compare(strMIMEType, oItem.oResponse.MIMEType, StringComparison.OrdinalIgnoreCase)))
                                    {
                                        Debug.Assert(oItem.oResponse.MIMEType.ToLower().Contains(strMIMEType));
                                        itmSess.Selected = true;
                                    }
                                }
                                this.lvSessions.EndUpdate();
                                this.actRemoveSelectedSessions();
                            };
                }

            }
        }

        /// <summary>
        /// SmoothAutoScrollLists receives the item's current Checked state, the same value recorded
        /// in telemetry.
        /// </summary>
        private void miAutoScroll_Click(object sender, EventArgs e)
        {
            FiddlerApplication.oTelemetry.TrackFeatureValue("InspectTraffic", "SessionsList.ContextMenu", "AutoScroll", (miAutoScroll.Checked ? 1 : 0));
            SmoothAutoScrollLists(miAutoScroll.Checked);
        }
        /// <summary>
        /// Copies the response of one session into a second session that is paused at a breakpoint.
        /// Every failed condition falls through to the error box at the end; only the successful
        /// path returns early.
        /// </summary>
        private void miSessionCloneResponse_Click(object sender, System.EventArgs e)
        {
            FiddlerApplication.oTelemetry.TrackFeature("FilterTraffic", "SessionsList.ContextMenu", "CloneResponse");

            Session[] oSessions = GetSelectedSessions();
            if (2 == oSessions.Length)
            {
                Session oOldInvalidSession, oNewlyValidSession;
                // The session with the higher state is the source. For example, Done versus
                // HandTamperRequest picks the Done session; on equal states the first selected one
                // is the source.
                if (oSessions[0].state >= oSessions[1].state)
                {
                    oNewlyValidSession = oSessions[0];
                    oOldInvalidSession = oSessions[1];
                }
                else
                {
                    oNewlyValidSession = oSessions[1];
                    oOldInvalidSession = oSessions[0];
                }

                // The source must have a response, and the target must be paused at
                // HandTamperRequest or HandTamperResponse. Otherwise nothing is changed.
                if (oNewlyValidSession.bHasResponse)
                {
                    if ((oOldInvalidSession.state == SessionStates.HandTamperRequest) || (oOldInvalidSession.state == SessionStates.HandTamperResponse))
                    {
                        oOldInvalidSession.responseBodyBytes = Utilities.Dupe(
                            oNewlyValidSession.responseBodyBytes
                            );
                        oOldInvalidSession.oResponse.headers = (HTTPResponseHeaders)(oNewlyValidSession.oResponse.headers.Clone());
                        // Setting the target to HandTamperResponse moves a request-breakpointed
                        // session to the response-breakpoint stage, so it now holds the cloned
                        // status line, headers and body.
                        oOldInvalidSession.state = SessionStates.HandTamperResponse;

                        // Narrows the selection to the target alone, refreshes its row and updates
                        // the inspectors so the cloned response is shown.
                        lvSessions.SelectedItems.Clear();
                        oOldInvalidSession.ViewItem.Selected = oOldInvalidSession.ViewItem.Focused = true;
                        updateSession(oOldInvalidSession);

                        actUpdateInspector(false, true);

                        return;
                    }
                }
            }

            // Reached when the selection is not exactly two sessions, or when the source or target
            // conditions above are not met.
            MessageBox.Show("必须选择两个会话，其中一个有响应，\n另一个已中断等待响应。",
                            "无效操作");
        }

        private void OnSaveResponsesClick(object sender, EventArgs e)
        {
            actSaveResponses();
        }

        private void OnSaveRequestsClick(object sender, EventArgs e)
        {
            actSaveRequests();
        }

        private void OnSaveSessionsToZipClick(object sender, EventArgs e)
        {
            actSaveSessionsToZip();
        }

        private void OnCopyUrlClick(object sender, EventArgs e)
        {
            actSessionCopyURL();
        }

        private void OnCopySummaryClick(object sender, EventArgs e)
        {
            actSessionCopySummary();
        }

        /// <summary>
        /// Requires exactly two selected rows. They are passed to the compare action in
        /// SelectedItems order.
        /// </summary>
        private void OnCompareClick(object sender, EventArgs e)
        {
            if (2 == lvSessions.SelectedCount)
            {
                actDoCompareSessions((Session)lvSessions.SelectedItems[0].Tag, (Session)lvSessions.SelectedItems[1].Tag);
            }
        }

        /// <summary>
        /// Copies the text of the right-clicked column from every selected row, one line per row.
        /// The column comes from lastContextPoint, which was captured when the menu opened.
        /// </summary>
        private void miSessionCopyColumn_Click(object sender, EventArgs e)
        {
            // COPY COLUMN
            FiddlerApplication.oTelemetry.TrackFeature("Clipboard", "SessionsList.ContextMenu", "CopyColumn");

            try
            {
                ListView.SelectedListViewItemCollection oSS = this.lvSessions.SelectedItems;
                if (oSS.Count < 1) return;

                // A negative index means the right-click was not over a column, so nothing is
                // copied.
                int colIndex = lvSessions.GetSubItemIndexFromPoint(lvSessions.PointToClient(this.lastContextPoint));
                if (colIndex < 0) return;

                StringBuilder SB = new StringBuilder(512);
                foreach (ListViewItem itm in oSS)
                {
                    // Rows with fewer subitems than the column index contribute an empty line, so
                    // the number of lines always equals the number of selected rows.
                    string strCell = (itm.SubItems.Count > colIndex ? itm.SubItems[colIndex].Text : String.Empty);
                    SB.AppendLine(strCell);
                }
                Utilities.CopyToClipboard(SB.ToString());
            }
            catch
            {
            }
        }

        private void OnCopyHeadlinesClick(object sender, EventArgs e)
        {
            actSessionCopyHeadlines();
        }

        private void OnSaveHeadersClick(object sender, EventArgs e)
        {
            actSaveHeaders();
        }

        private void OnRemoveSelectedClick(object sender, EventArgs e)
        {
            actRemoveSelectedSessions();
        }

        /// <summary>
        /// Clears the whole session list, optionally asking first and optionally keeping marked
        /// sessions.
        /// </summary>
        private void OnRemoveAllClick(object sender, EventArgs e)
        {
            // A threshold of 0 (the default) disables the prompt. With a threshold of 500 and 800
            // rows, the user is asked, and No, which is the default button, cancels.
            int iRemoveAllPromptThreshold = FiddlerApplication.Prefs.GetInt32Pref("fiddler.ui.CtrlX.PromptIfMoreThan", 0);
            if ((iRemoveAllPromptThreshold > 0) && (lvSessions.Items.Count >= iRemoveAllPromptThreshold))
            {
                if (DialogResult.No == System.Windows.Forms.MessageBox.Show("Remove all " + lvSessions.Items.Count.ToString() + " sessions?", "Confirm Removal", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2))
                {
                    return;
                }
            }

            // With the KeepMarked preference set, TrimSessionList(0) does the clearing instead of
            // actRemoveAllSessions, as the status texts say, and the server connection pool is
            // purged afterwards.
            if (FiddlerApplication.Prefs.GetBoolPref("fiddler.ui.CtrlX.KeepMarked", false))
            {
                FiddlerApplication.UI.sbpInfo.Text = "清除所有未标记的会话";
                TrimSessionList(0);
                FiddlerApplication.oProxy.PurgeServerPipePool();
                FiddlerApplication.UI.sbpInfo.Text = "已清除所有未标记的会话";
            }
            else
            {
                actRemoveAllSessions();
            }
        }

        /// <summary>
        /// Builds one data: URI for each selected session that has a response, with URIs separated
        /// by newlines, and copies them to the clipboard. Exceptions are reported instead of being
        /// swallowed.
        /// </summary>
        private void miSessionCopyDataUri_Click(object sender, EventArgs e)
        {
            FiddlerApplication.oTelemetry.TrackFeature("Clipboard", "SessionsList.ContextMenu", "ResponseDataURI");

            // COPY THE RESPONSE AS A DATA URI
            try
            {
                Session[] oSessions = GetSelectedSessions();
                if (oSessions.Length < 1) return;

                StringBuilder SB = new StringBuilder(512);
                // bFirst keeps a newline out of the front of the text even when the first selected
                // sessions have no response and are skipped.
                bool bFirst = true;
                foreach (Session oS in oSessions)
                {
                    if (oS.bHasResponse)
                    {
                        if (!bFirst)
                        {
                            SB.Append(Environment.NewLine);
                        }

                        SB.Append("data:");
                        // A missing MIME type falls back to application/octet-stream. The result
                        // looks like "data:image/png;base64,<base64 of the body>".
                        SB.Append(String.IsNullOrEmpty(oS.oResponse.MIMEType) ? "application/octet-stream" : oS.oResponse.MIMEType);
                        SB.Append(";base64,");
                        // responseBodyBytes is encoded as it is stored. No utilDecodeResponse call
                        // is made here, unlike in SaveAndOpenResponses.
                        SB.Append(Convert.ToBase64String(oS.responseBodyBytes));
                        bFirst = false;
                    }
                }
                Utilities.CopyToClipboard(SB.ToString());
            }
            catch (Exception eX)
            {
                FiddlerApplication.ReportException(eX);
            }

        }

        private void OnCopyHeadersClick(object sender, EventArgs e)
        {
            actSessionCopyHeaders();
        }

        private void OnCopyClick(object sender, EventArgs e)
        {
            actSessionCopy();
        }

        private void miSessionComment_Click(object sender, EventArgs e)
        {
            FiddlerApplication.oTelemetry.TrackFeature("InspectTraffic", "SessionsList.ContextMenu", "Comment");
            CommentSelectedSessions();
        }

        /// <summary>
        /// Sets or clears the ui-comments flag on every selected session from a single prompt. Rows
        /// are updated inside BeginUpdate/EndUpdate so the list repaints once.
        /// </summary>
        internal void CommentSelectedSessions()
        {
            // Get all Sessions currently selected. 
            // Iterate thru them, to set (or clear) their ui-comments
            Session[] oSS = GetSelectedSessions();
            if (oSS.Length < 1) return;
            // The prompt is prefilled with the first selected session's comment, or with an empty
            // string when it has none.
            string strCurrentComment = oSS[0].oFlags["ui-comments"] ?? string.Empty;
            string strUserComment = frmPrompt.GetUserString("Set Comment",
                "Enter a comment to associate with the selected Sessions:",
                strCurrentComment,
                /*allowBlankInput*/ true
                );
            // A null result means the prompt was cancelled, and no session is changed. An empty
            // string is allowed and takes the branch below.
            if (null == strUserComment) return;
            lvSessions.BeginUpdate();
            foreach (Session oS in oSS)
            {
                // Non-empty text is written to all selected sessions. Empty text removes the flag
                // from each of them.
                if (strUserComment.Length > 0)
                {
                    oS.oFlags["ui-comments"] = strUserComment;
                }
                else
                {
                    oS.oFlags.Remove("ui-comments");
                }
                // The Comments cell is written directly, because changing oFlags alone does not
                // update the row here. Sessions without a ViewItem skip this step.
                if (null != oS.ViewItem) oS.ViewItem.SubItems[(int)SessionColumns.Comments].Text = strUserComment;
            }

            lvSessions.EndUpdate();
        }

        /// <summary>
        /// Mark and Highlight items share this handler and map to the same colour. A sender that
        /// matches none of them does nothing.
        /// </summary>
        private void OnMarkClick(object sender, EventArgs e)
        {
            if ((sender == this.miMarkRed) || (sender == this.miHighlightRed))
            {
                actSessionMark(Color.Red);
            }
            else if ((sender == this.miMarkBlue) || (sender == this.miHighlightBlue))
            {
                actSessionMark(Color.Blue);
            }
            else if ((sender == this.miMarkGold) || (sender == this.miHighlightGold))
            {
                actSessionMark(Color.Gold);
            }
            else if ((sender == this.miMarkGreen) || (sender == this.miHighlightGreen))
            {
                actSessionMark(Color.Green);
            }
            else if ((sender == this.miMarkOrange) || (sender == this.miHighlightOrange))
            {
                actSessionMark(Color.Orange);
            }
            else if ((sender == this.miMarkPurple) || (sender == this.miHighlightPurple))
            {
                actSessionMark(Color.Purple);
            }
            else if ((sender == this.miMarkNone) || (sender == this.miHighlightNone))
            {
                actSessionMark(Color.Empty); // no color = no flag
            }
        }

        private void OnSessionActionClick(object sender, EventArgs e)
        {
            DoSessionAction();
        }

        private void miSessionProperties_Click(object sender, EventArgs e)
        {
            FiddlerApplication.oTelemetry.TrackFeature("InspectTraffic", "SessionsList.ContextMenu", "Properties");
            actViewSessionProperties();
        }

        private void OnSaveAndOpenResponseClick(object sender, EventArgs e)
        {
            SaveAndOpenResponses();
        }

        /// <summary>
        /// Saves each selected response body to a uniquely named file on the desktop and then opens
        /// it. Holding Ctrl when the item is clicked chooses the "open with" dialog instead of the
        /// default file association.
        /// </summary>
        private void SaveAndOpenResponses()
        {
            // Compares the full modifier state, so Ctrl+Shift is not treated as Ctrl.
            bool bOpenPostSave = (ModifierKeys == Keys.Control);

            if (bOpenPostSave)
            {
                // Pumps pending messages so the closed menu is repainted before the save and open
                // work begins.
                Application.DoEvents();          // Flush the Display List to refresh the menu

            }
            bool bSavedAny = false;
            foreach (Session oSession in GetSelectedSessions())
            {
                // Does this Session even HAVE a Response?
                if (Utilities.IsNullOrEmpty(oSession.responseBodyBytes)) continue;

                try
                {
                    // EnsureUniqueFilename is given desktop-path\SuggestedFilename, so repeated
                    // saves of the same resource do not reuse one name.
                    string sFilename = Utilities.EnsureUniqueFilename(
                        String.Format(@"{0}\{1}", Environment.GetFolderPath(Environment.SpecialFolder.Desktop), oSession.SuggestedFilename)
                        );
                    oSession.utilDecodeResponse(); // Decode chunking and/or content-encoding
                    oSession.SaveResponseBody(sFilename);
                    bSavedAny = true;
                    if (bOpenPostSave)
                    {
                        Utilities.DoOpenFileWith(sFilename);
                    }
                    else
                    {
                        // using disposes the Process handle straight away. Process.Start can
                        // return null when no new process is started, and a using block accepts
                        // null.
                        using (Process.Start(sFilename)) { }
                    }
                }
                catch (Exception eX)
                {
                    FiddlerApplication.ReportException(eX, "Unable to open response", "Attempting to open the response body resulted in an error.");
                }
            }

            // bSavedAny is set only after SaveResponseBody succeeds. So this message also appears
            // when every save failed, as well as when no session had a body.
            if (!bSavedAny)
            {
                FiddlerApplication.DoNotifyUser("None of the selected sessions contained a response body.", "Nothing to do");
            }
        }

        private void OnSaveRequestBodyClick(object sender, EventArgs e)
        {
            actSaveSessionRequestBody();
        }

        private void OnSaveResponseBodyClick(object sender, EventArgs e)
        {
            actSaveSessionResponseBody();
        }

        private void miFileSaveAndOpenResponse_Click(object sender, EventArgs e)
        {
            FiddlerApplication.oTelemetry.TrackFeature("ShareTraffic", "Menu.File", "Save.Response.SaveAndOpen");
            SaveAndOpenResponses();
        }

        private void OnSaveSessionsClick(object sender, EventArgs e)
        {
            actSaveSessions();
        }

        private void OnRemoveUnselectedClick(object sender, EventArgs e)
        {
            actRemoveUnselectedSessions();
        }

        private void OnReissueSessionsClick(object sender, EventArgs e)
        {
            ReissueWithProxy();
        }

        private void OnBackgroundSendClick(object sender, EventArgs e)
        {
            SendSessionsInBackground();
        }
        /// <summary>
        /// Compares original and matching responses in three steps: status code, then decoded body
        /// length, then bytes. The first difference paints the matching session #FF4848, records
        /// the reason in ui-comments and returns. Only a full match paints it chartreuse and puts
        /// ui-strikeout on the original. For example, a 200 original against a 304 match stops at
        /// the status code step.
        /// </summary>
        private static void CompareSessionResponses(Session oOriginal, Session oMatching)
        {
            if (oMatching.responseCode != oOriginal.responseCode)
            {
                oMatching["ui-backcolor"] = "#FF4848";
                oMatching["ui-comments"] = string.Format("Response Status Code differs from Session #{0}", oOriginal.id);
                oMatching.RefreshUI();
                return;
            }

            // The decoded bodies are written into locals, so neither session's responseBodyBytes
            // field is reassigned by this comparison.
            byte[] byteBody1 = Utilities.Dupe(oOriginal.responseBodyBytes);
            Utilities.utilDecodeHTTPBody(oOriginal.oResponse.headers, ref byteBody1);
            byte[] byteBody2 = Utilities.Dupe(oMatching.responseBodyBytes);
            Utilities.utilDecodeHTTPBody(oMatching.oResponse.headers, ref byteBody2);
            // Comparing lengths first guarantees the byte loop below never indexes past byteBody2.
            if (byteBody2.Length != byteBody1.Length)
            {
                oMatching["ui-backcolor"] = "#FF4848";
                oMatching["ui-comments"] = string.Format("Response body size differs from Session #{0}", oOriginal.id);
                oMatching.RefreshUI();
                return;
            }
            for (int i = 0; i < byteBody1.Length; i++)
            {
                if (byteBody2[i] != byteBody1[i])
                {
                    oMatching["ui-backcolor"] = "#FF4848";
                    oMatching["ui-comments"] = string.Format("Response body content differs from Session #{0}", oOriginal.id);
                    oMatching.RefreshUI();
                    return;
                }
            }
            // Both rows are refreshed only on a match, because the original is changed only in
            // this case.
            oMatching["ui-backcolor"] = "chartreuse";
            oMatching["ui-comments"] = string.Format("Matches Session #{0}", oOriginal.id);
            oOriginal["ui-strikeout"] = "match";
            oOriginal.RefreshUI();
            oMatching.RefreshUI();
        }

        /// <summary>
        /// Builds the extra flags that SendRequest receives for reissued requests. Each call
        /// returns a new dictionary, so callers such as actReissueSessions can add breakpoint
        /// entries without affecting other calls.
        /// </summary>
        private StringDictionary BuildReissueHeaders()
        {
            var oHeaders = new StringDictionary();
            if (FiddlerApplication.Prefs.GetBoolPref("fiddler.reissue.autoauth", true))
            {
                // fiddler.reissue.autoauth defaults to true, so x-AutoAuth is added unless the
                // preference is turned off.
                oHeaders.Add("x-AutoAuth", "(default)");
            }
            // The redirect limit is sent only when positive. For example, a preference value of 3
            // adds x-Builder-MaxRedir with the value "3"; the default of 0 adds nothing.
            if (FiddlerApplication.Prefs.GetInt32Pref("fiddler.reissue.autoredircount", 0) > 0)
            {
                oHeaders.Add("x-Builder-MaxRedir",
                    FiddlerApplication.Prefs.GetInt32Pref("fiddler.reissue.autoredircount", 0).ToString());
            }
            return oHeaders;
        }

        /// <summary>
        /// Runs cache verification on a background thread so the UI stays responsive. One selected
        /// session and several selected sessions take different paths. Both workers end by showing
        /// a message box from the worker thread.
        /// </summary>
        private void SendSessionsInBackground()
        {
            Session[] oSelected = GetSelectedSessions();
            if (oSelected.Length < 1)
            {
                return;
            }

            // Single selection: the selected session is compared with every other session that has
            // the same URL and method.
            if (oSelected.Length == 1)
            {
                Session original = oSelected[0];
                ThreadStart verifySingle = delegate
                {
                    // Needs a response with a status below 400. The message mentions 200 or 30x,
                    // but any code under 400 passes this check.
                    if (original.oResponse == null || original.responseCode >= 400)
                    {
                        MessageBox.Show("Please select a session with a 200 or 30x response to compare.",
                            "Fiddler - Verify Cache",
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Asterisk);
                        return;
                    }
                    // Read once per run and shared by every resend made in this worker.
                    StringDictionary oHeaders = BuildReissueHeaders();
                    // Other sessions match on an ordinal fullUrl comparison and a case-insensitive
                    // method comparison. Sessions already flagged CompareAborted or
                    // CompareCompleted are skipped. Completed matches are compared at once. Unsent
                    // matches are resent only when the original response carries an ETag. All
                    // other states are ignored.
                    foreach (Session current in FiddlerApplication.GetAllSessions())
                    {
                        if (current != original)
                        {
                            if (original.fullUrl == current.fullUrl && original.RequestMethod.Equals(current.RequestMethod, StringComparison.OrdinalIgnoreCase))
                            {
                                if (!current.isFlagSet(SessionFlags.CompareAborted) && !current.isFlagSet(SessionFlags.CompareCompleted))
                                {
                                    if (current.state >= SessionStates.Done)
                                    {
                                        CompareSessionResponses(original, current);
                                    }
                                    else if (current.state < SessionStates.SendingRequest && original.oResponse.headers.Exists("ETag"))
                                    {
                                        // Set on current before sending, so the flag checks above
                                        // skip it on a later run. The callback below changes flags
                                        // on the new session passed as oSender, not on current.
                                        current.SetBitFlag(SessionFlags.CompareAborted, true);
                                        // The callback runs on state changes of the new session.
                                        // On Done with a body, it compares the new session against
                                        // the original; on Aborted, it clears that session's flag.
                                        // Afterwards the new session's Tag is pointed at current.
                                        int iSessionId = FiddlerApplication.oProxy.SendRequest(current.oRequest.headers, current.requestBodyBytes, oHeaders, delegate (object oSender, StateChangeEventArgs StateChangeArgs)
                                        {
                                            Session tmpCurrent = (Session)oSender;
                                            if (tmpCurrent.state == SessionStates.Done)
                                            {
                                                if (tmpCurrent.responseBodyBytes != null)
                                                {
                                                    CompareSessionResponses(original, tmpCurrent);
                                                    tmpCurrent.SetBitFlag(SessionFlags.CompareCompleted, true);
                                                    tmpCurrent.SetBitFlag(SessionFlags.CompareAborted, false);
                                                }
                                            }
                                            else if (tmpCurrent.state == SessionStates.Aborted)
                                            {
                                                tmpCurrent.SetBitFlag(SessionFlags.CompareAborted, false);
                                            }
                                        });
                                        (FiddlerApplication.GetSession(iSessionId)).Tag = current;
                                    }
                                }
                            }
                        }
                    }
                    // Shown once the loop has dispatched its requests, without waiting for their
                    // callbacks to fire.
                    MessageBox.Show("Cache Verification Complete!", "Fiddler - Verify Cache", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                };
                Thread worker = new Thread(verifySingle);
                worker.IsBackground = true;
                worker.Start();
            }
            else
            {
                // Multiple selection: for each selected session, all sessions are walked in order.
                // Each completed match is compared with the previous link and then becomes the new
                // previous link, so same-URL sessions A, B and C are compared as A against B, then
                // B against C.
                System.Threading.ThreadStart verifyMultiple = delegate
                {
                    StringDictionary oHeaders = BuildReissueHeaders();
                    // One slot per selected session. Each slot holds the latest pair for that
                    // selection: the previous link and the current match.
                    Session[][] prevMatchSession = new Session[oSelected.Length][];
                    for (int i = 0; i < oSelected.Length; i++)
                    {
                        int iMatch = i; // the SendRequest callback below runs after the loop has moved on
                        Session prevSessionMatch = oSelected[i];
                        Session[] allSessions = FiddlerApplication.GetAllSessions();
                        bool bPrevSessionMatchFound = false;
                        // Clears both compare flags on the selected session before its scan, so
                        // state from an earlier run does not carry over.
                        prevSessionMatch.ResetBitFlag(SessionFlags.CompareAborted | SessionFlags.CompareCompleted);
                        foreach (Session current in allSessions)
                        {
                            if (!(current == prevSessionMatch))
                            {
                                // Skips current when slot i already holds a pair whose first
                                // element is neither current nor the current link. It then
                                // requires a matching fullUrl and a case-insensitive method match.
                                // The single & evaluates both bool sides.
                                if (!(prevMatchSession[i] != null && prevMatchSession[i][0] != current & prevMatchSession[i][0] != prevSessionMatch) &&
                                    prevSessionMatch.fullUrl == current.fullUrl && prevSessionMatch.RequestMethod.Equals(current.RequestMethod, StringComparison.OrdinalIgnoreCase))
                                {
                                    bPrevSessionMatchFound = true;
                                    // Set on the current link once any match is found. The link
                                    // may already have advanced from the selected session.
                                    prevSessionMatch.SetBitFlag(SessionFlags.CompareCompleted, true);
                                    if (current.state >= SessionStates.Done)
                                    {
                                        prevMatchSession[i] = new Session[]
                                        {
                                            prevSessionMatch,
                                            current
                                        };
                                        CompareSessionResponses(prevSessionMatch, current);
                                        // Advancing the link makes the next completed match
                                        // compare against this session instead of the selected
                                        // one.
                                        prevSessionMatch = current;
                                    }
                                    else if (current.state < SessionStates.SendingRequest && prevSessionMatch.oResponse.headers.Exists("ETag"))
                                    {
                                        current.SetBitFlag(SessionFlags.CompareAborted, true);
                                        // Copied into a local so the callback compares against the
                                        // link as it is now, even though prevSessionMatch may
                                        // advance before the callback runs.
                                        Session oCompareWith = prevSessionMatch;
                                        int sessionId = FiddlerApplication.oProxy.SendRequest(current.oRequest.headers, current.requestBodyBytes, oHeaders, delegate (Object oSender, StateChangeEventArgs e)
                                        {
                                            Session s = (Session)oSender;
                                            if (s.state == SessionStates.Done)
                                            {
                                                if (s.responseBodyBytes != null)
                                                {
                                                    CompareSessionResponses(oCompareWith, s);
                                                    s.SetBitFlag(SessionFlags.CompareCompleted, true);
                                                    s.SetBitFlag(SessionFlags.CompareAborted, false);
                                                    // iMatch selects slot i when the callback fires. If
                                                    // that slot's first element has not completed, the
                                                    // comparison runs again and current, rather than the
                                                    // new session, gets its flags updated.
                                                    if (!prevMatchSession[iMatch][0].isFlagSet(SessionFlags.CompareCompleted))
                                                    {
                                                        CompareSessionResponses(oCompareWith, s);
                                                        current.SetBitFlag(SessionFlags.CompareCompleted, true);
                                                        current.SetBitFlag(SessionFlags.CompareAborted, false);
                                                    }
                                                }
                                            }
                                            else if (s.state == SessionStates.Aborted)
                                            {
                                                s.SetBitFlag(SessionFlags.CompareAborted, false);
                                            }
                                        });
                                        (FiddlerApplication.GetSession(sessionId)).Tag = current;
                                        // Records or updates the pair for slot i, with current as
                                        // the second element.
                                        if (prevMatchSession[i] == null)
                                        {
                                            prevMatchSession[i] = new Session[]
                                            {
                                                prevSessionMatch,
                                                current
                                            };
                                        }
                                        else
                                        {
                                            prevMatchSession[i][1] = current;
                                        }
                                    }
                                }
                            }
                        }
                        // When no other session matched, the selected session itself is resent.
                        // Its callback only toggles flags, so no comparison is made, and the new
                        // session's Tag points back to the selected one.
                        if (!bPrevSessionMatchFound)
                        {
                            prevSessionMatch.SetBitFlag(SessionFlags.CompareAborted, true);
                            var session = FiddlerApplication.GetSession(FiddlerApplication.oProxy.SendRequest(prevSessionMatch.oRequest.headers, prevSessionMatch.requestBodyBytes, oHeaders, delegate (Object oSender, StateChangeEventArgs e)
                            {
                                Session s = (Session)oSender;
                                if (s.state == SessionStates.Done)
                                {
                                    s.SetBitFlag(SessionFlags.CompareCompleted, true);
                                    s.SetBitFlag(SessionFlags.CompareAborted, false);
                                }
                                else if (s.state == SessionStates.Aborted)
                                {
                                    s.SetBitFlag(SessionFlags.CompareAborted, false);
                                }
                            }));
                            session.Tag = prevSessionMatch;
                        }
                    }
                    // Shown once, after every selected session has been scanned and its requests
                    // dispatched.
                    MessageBox.Show("Cache verification complete!", "Fiddler - Verify Cache", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                };
                new Thread(verifyMultiple)
                {
                    IsBackground = true
                }.Start();
            }
        }

        /// <summary>
        /// Resends each selected session whose state is past ReadingResponse, with no extra flags.
        /// Each reply is compared with its original through CompareSessionResponses. Sessions still
        /// in progress are skipped, and an aborted replay is painted red.
        /// </summary>
        private void ReissueWithProxy()
        {
            Session[] oSessions = GetSelectedSessions();
            if (oSessions.Length < 1)
            {
                return;
            }

            foreach (Session oOriginal in oSessions)
            {
                if (oOriginal.state > SessionStates.ReadingResponse)
                {
                    FiddlerApplication.oProxy.SendRequest(oOriginal.oRequest.headers, oOriginal.requestBodyBytes, null, delegate (Object oSender, StateChangeEventArgs e)
                    {
                        Session s = (Session)oSender;
                        if (s.state == SessionStates.Done)
                        {
                            if (s.responseBodyBytes != null)
                            {
                                CompareSessionResponses(oOriginal, s);
                            }
                        }
                        else if (s.state == SessionStates.Aborted)
                        {
                            s["ui-backcolor"] = "red";
                        }
                    });
                }
            }
        }

        private void OnReissueSelectedClick(object sender, EventArgs e)
        {
            this.actReissueSelected(false);
        }

        /// <summary>
        /// Reissue the requests specified by the list, optionally breaking on each request. If SHIFT key is held, user will be prompted for repeat count
        /// </summary>
        public void actReissueSessions(Session[] oSessions, bool bBreakOnRequest)
        {
            // An empty array returns before the Shift prompt is shown.
            if (0 == oSessions.Length) return;

            // Without Shift, each session is sent once. With Shift, the prompt defaults to 5.
            // Cancelling or typing non-numeric text ends the reissue. A count of zero or less
            // sends nothing because the loop never runs.
            int count = 1;
            if (Keys.Shift == (Control.ModifierKeys & Keys.Shift))
            {
                string sCount = frmPrompt.GetUserString("Repeat Count", "Repeat this request how many times?", "5", true,
                    frmPrompt.PromptIcon.Numbers);

                if (sCount == null) return; // Cancelled Prompt.

                if (!Int32.TryParse(sCount, out count)) return;
            }

            // Break mode adds x-breakrequest and x-Builder-Inspect on top of the base flags.
            var oHeaders = BuildReissueHeaders();
            if (bBreakOnRequest)
            {
                oHeaders.Add("x-breakrequest", "ReissueAndBreak");
                oHeaders.Add("x-Builder-Inspect", "1");
            }

            // The outer loop repeats the whole batch. For example, a count of 3 with sessions A
            // and B sends A, B, A, B, A, B.
            for (int i = 0; i < count; i++)
            {
                foreach (Session oSession in oSessions)
                {
                    // Sessions without a request or request headers are skipped silently.
                    if ((null != oSession.oRequest) && (null != oSession.oRequest.headers))
                    {
                        FiddlerApplication.oProxy.SendRequest(oSession.oRequest.headers, oSession.requestBodyBytes, oHeaders);
                    }
                }
            }
        }

        /// <summary>
        /// Reissues the current selection through actReissueSessions, with the same Shift prompt
        /// and break option.
        /// </summary>
        [CodeDescription("Reissue the selected requests, optionally breaking on each request. If SHIFT key is held down, user will be prompted for repeat count")]
        public void actReissueSelected(bool bBreakOnRequest)
        {
            this.actReissueSessions(GetSelectedSessions(), bBreakOnRequest);
        }

        private void OnUnconditionalReissueClick(object sender, EventArgs e)
        {
            actUnconditionallyReissueSelected();
        }

        [CodeDescription("Reissue the selected requests unconditionally. If SHIFT key is held down, user will be prompted for repeat count")]
        public void actUnconditionallyReissueSelected()
        {
            // Same Shift repeat prompt as actReissueSessions. The selection is read only after the
            // prompt, and no break flags are added.
            int count = 1;
            if (Keys.Shift == (Control.ModifierKeys & Keys.Shift))
            {
                string sCount = frmPrompt.GetUserString("Repeat Count", "Reissue this Request (Unconditionally) how many times?", "5", true,
                    frmPrompt.PromptIcon.Numbers);

                if (sCount == null) return; // Cancelled Prompt.


                if (!Int32.TryParse(sCount, out count)) return;
            }
            Session[] oSessions = GetSelectedSessions();
            var oHeaders = BuildReissueHeaders();
            for (int i = 0; i < count; i++)
            {
                foreach (Session oSession in oSessions)
                {
                    if (Utilities.HasHeaders(oSession.oRequest))
                    {
                        // RemoveRange works on the object returned by Clone, not on
                        // oSession.oRequest.headers. The resent request carries no Range or
                        // conditional headers, while the captured session keeps its own headers.
                        HTTPRequestHeaders oReqHeaders = (HTTPRequestHeaders)oSession.oRequest.headers.Clone();
                        oReqHeaders.RemoveRange("Range",
                                                "If-Modified-Since",
                                                "If-Unmodified-Since",
                                                "Unless-Modified-Since",
                                                "If-Range",
                                                "If-Match",
                                                "If-None-Match"
                            );

                        FiddlerApplication.oProxy.SendRequest(oReqHeaders, oSession.requestBodyBytes, oHeaders);
                    }
                }
            }
        }

        /// <summary>
        /// Opens every selected session's full URL with the configured revisit browser and
        /// arguments, one launch per session. An empty selection shows a message instead.
        /// </summary>
        private void miSessionRevisit_Click(object sender, EventArgs e)
        {
            FiddlerApplication.oTelemetry.TrackFeature("InspectTraffic", "SessionsList.ContextMenu", "Replay.RevisitInBrowser");

            Session[] arrSessions = GetSelectedSessions();
            if (arrSessions.Length < 1)
            {
                System.Windows.Forms.MessageBox.Show("Please select Sessions to revisit.", "Nothing to Do");
                return;
            }

            for (int i = 0; i < arrSessions.Length; i++)
            {
                Utilities.LaunchBrowser(CONFIG.sRevisitBrowserExec, CONFIG.sRevisitBrowserArgs, arrSessions[i].fullUrl);
            }
        }

        private void OnReissueBreakClick(object s, EventArgs e)
        {
            actReissueSelected(true);
        }

        /// <summary>
        /// Only the first selected session is cloned into the composer; an empty selection does
        /// nothing.
        /// </summary>
        private void OnComposeByCloningClick(object sender, EventArgs e)
        {
            Session oSession = FiddlerApplication.UI.GetFirstSelectedSession();
            if (null == oSession) return;
            FiddlerApplication.DoComposeByCloning(oSession);
        }

        /// <summary>
        /// Select all sessions whose method and full URL exactly match the first selected Session
        /// </summary>
        private void OnSelectDuplicatesClick(object sender, EventArgs e)
        {
            // The match key is the method joined directly to the full URL, compared with ordinal,
            // case-sensitive equality. The first session is focused so it stays the anchor of the
            // new selection.
            var oFirst = GetFirstSelectedSession();
            if (null == oFirst) return;
            oFirst.ViewItem.Focused = true;
            string verbPlusUrl = oFirst.RequestMethod + oFirst.fullUrl;

            SelectSessionsMatchingCriteria(delegate (Session oS) { return verbPlusUrl == (oS.RequestMethod + oS.fullUrl); });
            // The first session matches its own key and is selected too, so one is subtracted. For
            // example, 4 selected rows report "Found 3 duplicates."
            this.sbpInfo.Text = "Found " + (this.lvSessions.SelectedCount - 1).ToString() + " duplicates.";
        }

        private void OnSelectMatchingColumnClick(object sender, EventArgs e)
        {
            try
            {
                Session oFirst = GetFirstSelectedSession();
                if (null == oFirst) return;
                // Uses the right-click position captured when the menu opened. -1 means no column
                // was under the cursor, and a status message is shown.
                int iColumn = lvSessions.GetSubItemIndexFromPoint(lvSessions.PointToClient(this.lastContextPoint));
                if (iColumn < 0)
                {
                    this.SetStatusText("Unable to determine which column to match against.");
                    return;
                }

                // Icon column has image index
                int iImageIndex = (0 == iColumn) ? oFirst.ViewItem.ImageIndex : -1;
                // Text column has text to match
                string sText = oFirst.ViewItem.SubItems[iColumn].Text;

                // Column 0 compares icon image indexes. Other columns compare subitem text with
                // case-sensitive string.Compare. Any exception, including one from a row with
                // fewer subitems, is swallowed.
                this.SelectSessionsMatchingCriteria(true, 0, delegate (Session S)
                {
                    var targetCol = S.ViewItem.SubItems[iColumn];
                    return (0 == iColumn) ? (S.ViewItem.ImageIndex == iImageIndex) : (0 == string.Compare(sText, targetCol.Text)); // Case sensitive match
                });
            }
            catch { }
        }

        /// <summary>
        /// Selects the sessions that followed from the first selected session. If that session is a
        /// redirect with a target, the first later session whose fullUrl equals the target (with
        /// its fragment cut off) is selected and the scan stops. Otherwise, every later session
        /// whose Referer equals this session's fullUrl is selected.
        /// </summary>
        private void OnSelectChildrenClick(object sender, EventArgs e)
        {
            Session oSession = GetFirstSelectedSession();
            if (null == oSession) return;

            bool bRedirect = false;
            string targetURL = oSession.fullUrl;
            // Only redirect status codes with a non-empty target switch the search into redirect
            // mode. Otherwise targetURL stays as the session's own fullUrl.
            if (Utilities.IsRedirectStatus(oSession.responseCode))
            {
                string r = oSession.GetRedirectTargetURL();
                if (!String.IsNullOrEmpty(r))
                {
                    targetURL = Utilities.TrimAfter(r, '#');
                    bRedirect = true;
                }
            }

            string verbPlusUrl = oSession.RequestMethod + oSession.fullUrl;

            // Remember the Session's id here, why not
            int iSessionId = oSession.id;

            // Block Application Events while we play with selection & painting so nothing flashes
            FiddlerApplication.SuppressReportUpdates = true;

            // BeginUpdate & EndUpdate combine repaints into a single repaint, which avoids flicker.
            lvSessions.BeginUpdate();

            lvSessions.SelectedItems.Clear();

            // Find the session for the source.
            foreach (ListViewItem itmSess in lvSessions.Items)
            {
                Session oItem = (Session)itmSess.Tag;
                // Sessions with ids at or below the source are skipped, so only later traffic is
                // considered and the source itself never triggers the stop check at the bottom.
                if (oItem.id <= iSessionId) continue;

                if (
                        (oItem != null) &&
                        (oItem.oRequest != null) && (oItem.oRequest.headers != null))
                {
                    if (bRedirect)
                    {
                        if (oItem.fullUrl == targetURL)
                        {
                            itmSess.Selected = true;
                            itmSess.Focused = true;
                            // A redirect has a single follow-up, so the first URL match ends the
                            // scan.
                            break;
                        }
                    }
                    else if (oItem.oRequest.headers.ExistsAndEquals("Referer", targetURL))
                    {
                        itmSess.Selected = true;
                        itmSess.Focused = true;
                        //  No break - go thru to the end, as we'll select ALL child sessions
                    }
                }

                // Avoid going infinitely forward past the point we last saw this Session
                // Avoids an infinite loop if a session has a request header pointing to itself.
                if (verbPlusUrl.Equals(oItem.RequestMethod + oItem.fullUrl)) break;
            }

            // Focus the original as well
            oSession.ViewItem.Selected = true;

            // Scroll to that session
            // We will assume the user isn't trying to get another selection done right now
            if (lvSessions.SelectedCount > 0)
                lvSessions.SelectedItems[0].EnsureVisible();

            lvSessions.EndUpdate();

            // The original is selected again above, so one is subtracted. For example, 3 children
            // plus the source report "Found 3 children".
            this.sbpInfo.Text = string.Format("Found {0} children", lvSessions.SelectedCount - 1);
            FiddlerApplication.SuppressReportUpdates = false;
            this.actUpdateInspector(true, true);
        }

        /// <summary>
        /// Searches earlier sessions for the one that led to the first selected session. A
        /// candidate either has a fullUrl equal to this session's Referer or redirects to this
        /// session's URL, with the fragment cut off. The newest candidate wins.
        /// </summary>
        private void OnSelectParentClick(object sender, EventArgs e)
        {
            Session oSession = GetFirstSelectedSession();
            if (null == oSession) return;

            string targetURL = oSession.fullUrl;
            // Read before the selection is cleared. A candidate's fullUrl is later compared with
            // this value using string.Equals.
            string sReferer = oSession.oRequest["Referer"];

            // Store the SID for the Session - we'll next check only Sessions before this one
            int iSessionID = oSession.id;
            Session oBestMatch = null;

            // Block Application Events while we play with selection & painting so nothing flashes
            FiddlerApplication.SuppressReportUpdates = true;

            // BeginUpdate & EndUpdate combine repaints into a single repaint, which avoids flicker.
            lvSessions.BeginUpdate();
            lvSessions.SelectedItems.Clear();

            foreach (ListViewItem itmSess in lvSessions.Items)
            {
                Session oItem = (Session)itmSess.Tag;
                if ((oItem != null) && (oItem.id < iSessionID) && (oItem.oRequest != null))
                {
                    // Only consider Sessions at least as new as the current best match
                    bool bNotBeforeBest = null == oBestMatch || (oBestMatch.id <= oItem.id);
                    // Only sessions with an id at least as high as the current best replace it. So
                    // if #3 and #7 both match for session #9, #7 is chosen whatever the list
                    // order.
                    if (bNotBeforeBest)
                    {
                        if (oItem.fullUrl.Equals(sReferer))
                        {
                            oBestMatch = oItem;
                        }
                        else
                        {
                            // Or maybe compare location + redirect status code?
                            string r = oItem.GetRedirectTargetURL();
                            if (!String.IsNullOrEmpty(r) && (Utilities.TrimAfter(r, '#') == targetURL))
                            {
                                oBestMatch = oItem;
                            }
                        }
                    }
                }


            }

            sbpInfo.Text = String.Empty;

            // When a parent is found, it becomes the only selected row and is scrolled into view.
            // Otherwise the status bar says none was found and the selection stays empty.
            if (null != oBestMatch)
            {
                // Select the (newest) parent session
                oBestMatch.ViewItem.Selected = true;
                oBestMatch.ViewItem.Focused = true;
                oBestMatch.ViewItem.EnsureVisible();
            }
            else
            {
                this.sbpInfo.Text = "Parent session was not found.";
            }
            lvSessions.EndUpdate();
            FiddlerApplication.SuppressReportUpdates = false;

            actUpdateInspector(true, true);
        }


        /// <summary>
        /// Only a left-button click restores the window; other buttons do nothing here.
        /// </summary>
        private void notifyIcon_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                actRestoreWindow();
            }
        }

        private void miNotifyRestore_Click(object sender, EventArgs e)
        {
            actRestoreWindow();
        }

        private void miNotifyExit_Click(object sender, EventArgs e)
        {
            FiddlerApplication.oTelemetry.TrackFeature("Tray", "Menu", "Exit");
            actExit();
        }

        private void miNotifyCapturing_Click(object sender, EventArgs e)
        {
            FiddlerApplication.oTelemetry.TrackFeature("Tray", "Menu", "CaptureToggle");
            actToggleCapture();
        }
        #endregion

        /// <summary>
        /// Rescan the Responses subfolder of the Captures folder and list available files in Fiddler tampering UIs.
        /// </summary>
        [CodeDescription("Rescan the Responses subfolder of the Captures folder and list available files in Fiddler tampering UIs.")]
        public void UpdateLoadFromCbx()
        {
            // Rebuilds the dropdown from scratch. "Choose Response..." goes at index 0, followed
            // by the files from TemplateResponses and then Responses. Each file is also registered
            // as an AutoResponder rule suggestion.
            cbxLoadFrom.Items.Clear();
            this.cbxLoadFrom.Items.Add("Choose Response...");

            // Suggestions are cleared first so repeated calls do not pile up duplicate file names.
            FiddlerApplication.oAutoResponder.ClearRuleSuggestions();

            try
            {
                if (System.IO.Directory.Exists(CONFIG.GetPath("TemplateResponses")))
                {
                    System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(CONFIG.GetPath("TemplateResponses"));
                    foreach (System.IO.FileInfo fi in di.GetFiles())
                    {
                        // Files whose names begin with '_' are left out of both the dropdown and
                        // the suggestions.
                        if (!fi.Name.StartsWith("_", StringComparison.Ordinal))
                        {
                            this.cbxLoadFrom.Items.Add(fi.Name);
                            FiddlerApplication.oAutoResponder.AddRuleSuggestions(new string[] { fi.Name });
                        }
                    }
                }

                if (System.IO.Directory.Exists(CONFIG.GetPath("Responses")))
                {
                    System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(CONFIG.GetPath("Responses"));
                    foreach (System.IO.FileInfo fi in di.GetFiles())
                    {
                        if (!fi.Name.StartsWith("_", StringComparison.Ordinal))
                        {
                            this.cbxLoadFrom.Items.Add(fi.Name);
                            FiddlerApplication.oAutoResponder.AddRuleSuggestions(new string[] { fi.Name });
                        }
                    }

                }
            }
            catch
            {
            }

            // The placeholder guarantees at least one item here, so index 0 is always selected.
            // "Find a file..." is appended afterwards and is therefore always the last entry.
            if (this.cbxLoadFrom.Items.Count > 0)
            {
                this.cbxLoadFrom.SelectedIndex = 0;
            }
            this.cbxLoadFrom.Items.Add("Find a file...");
            // Fixed action suggestions are added after the file names, including the two
            // AutoResponder constants, so they appear on every rebuild even if reading the folders
            // failed.
            FiddlerApplication.oAutoResponder.AddRuleSuggestions(new string[] { "*bpu", "*bpafter", "*exit", "*drop", "*reset", "*delay:100", "*ReplyWithTunnel", "*CORSPreflightAllow", "*flag:ui-backcolor=#FFD700", "*header:HeaderName=NewValue", "*redir:http://www.example.com", "*script:FiddlerScriptFunctionName", "http://www.example.com", AutoResponder.sFindFileSuggestion, AutoResponder.sNewResponseSuggestion });
        }
    
    }
}
