/*
 * Implements the main window's Tools actions: the Options dialog, Find, comparing two sessions
 * with an external diff program, the Internet Options panel and clearing the WinINET cache or
 * cookies. Find walks every session, recolours and optionally selects the matches, and reports the
 * count in the status bar. Compare writes each session to its own temporary text file, then passes
 * both paths to the diff tool.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using WindowsPlatform;

namespace Fiddler
{
    /// <summary>
    /// The main window's tools: Options, Find, Compare, the WinINET items and the AutoResponder tab.
    /// </summary>
    public partial class frmViewer
    {
        /// <summary>
        /// The diff tool Compare runs with the two session files.
        /// </summary>
        internal static string sDiffer
        {
            get
            {
                // The pref is read on every access, so a changed path takes effect on the next
                // compare.
                return FiddlerApplication.Prefs.GetStringPref("fiddler.config.path.differ", "windiff.exe");
            }
        }

        internal void InitializeAutoResponder()
        {
            FiddlerApplication.oAutoResponder.CreateView(pageResponder);
        }

        public void actShowOptions(string sTab = null)
        {
            // Modal, and disposed as soon as it closes.
            using (frmOptions oOptions = new frmOptions())
            {
                oOptions.SelectPage(sTab);
                oOptions.ShowDialog(this);
            }
        }

        public void actDoFind()
        {
            using (frmFind oFind = new frmFind())
            {
                // Cancelling, or confirming with empty search text, leaves sessions and status
                // text unchanged.
                if (DialogResult.OK != oFind.ShowDialog(this) || oFind.txtFind.Text.Length < 1)
                {
                    return;
                }
                int iMatches = 0;
                // The first mark entry means "no colour"; any later entry's text is used as the
                // colour.
                string sColor = (oFind.cbxMark.SelectedIndex > 0) ? oFind.cbxMark.Text : null;
                foreach (Session oSession in GetAllSessions())
                {
                    if (!oFind.IsMatch(oSession))
                    {
                        continue;
                    }
                    iMatches++;
                    if (sColor != null)
                    {
                        oSession["ui-backcolor"] = sColor;
                        // Setting the flag alone does not repaint; the list item has to be
                        // refreshed.
                        SessionListView.UpdateSessionViewItem(oSession, oSession.ViewItem);
                    }
                }
                if (oFind.cbSelect.Checked)
                {
                    // Selection is a second pass that uses the same IsMatch predicate.
                    SelectSessionsMatchingCriteria(oFind.IsMatch);
                }
                SetStatusText(iMatches + " session(s) match '" + oFind.txtFind.Text + "'.");
            }
        }

        /// <summary>
        /// Writes both sessions to temporary text files and runs the diff tool on them.
        /// </summary>
        public void actDoCompareSessions(Session oSession1, Session oSession2)
        {
            string sFile1 = WriteSessionForCompare(oSession1), sFile2 = WriteSessionForCompare(oSession2);
            // Each path is quoted so that temp paths containing spaces reach the tool as single
            // arguments.
            Utilities.RunExecutable(sDiffer, "\"" + sFile1 + "\" \"" + sFile2 + "\"");
        }

        private static string WriteSessionForCompare(Session oSession)
        {
            // The session id plus 8 hex characters of a new GUID keep repeated compares of the
            // same session from overwriting each other.
            string sFilename = Path.Combine(CONFIG.GetPath("SafeTemp"), "Session" + oSession.id + "_" + Guid.NewGuid().ToString("N").Substring(0, 8) + ".txt");
            using (FileStream oFS = File.Create(sFilename))
            {
                // Request headers, request body, a blank-line separator, response headers, then
                // response body. A null part is skipped, so a session with no response body ends
                // after its headers.
                byte[][] arrParts = { oSession.oRequest.headers.ToByteArray(true, true, true), oSession.requestBodyBytes, new byte[] { 13, 10, 13, 10 },
                    (oSession.oResponse.headers == null) ? null : oSession.oResponse.headers.ToByteArray(true, true), oSession.responseBodyBytes };
                foreach (byte[] arrPart in arrParts)
                {
                    if (arrPart != null)
                    {
                        oFS.Write(arrPart, 0, arrPart.Length);
                    }
                }
            }
            return sFilename;
        }

        /// <summary>
        /// Tools > WinINET Options: the Internet Options panel on its Connections page.
        /// </summary>
        public void actLaunchIEProxy()
        {
            Utilities.RunExecutable("control.exe", "inetcpl.cpl,,4");
        }

        public void actClearWinINETCache()
        {
            ClearWinINET(true, false, "cache");
        }

        public void actClearWinINETCookies()
        {
            ClearWinINET(false, true, "cookies");
        }

        private void ClearWinINET(bool bFiles, bool bCookies, string sWhat)
        {
            // On failure the exception is reported and no status text is set.
            try
            {
                WinInetService.Instance.ClearCacheItems(bFiles, bCookies);
                SetStatusText("Cleared the WinINET " + sWhat + ".");
            }
            catch (Exception eX)
            {
                FiddlerApplication.ReportException(eX, "Cannot clear the WinINET " + sWhat);
            }
        }
    }
}
