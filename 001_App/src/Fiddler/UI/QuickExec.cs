/*
 * QuickExec is a TextBox that shows a grey hint while it is empty and unfocused, and
 * frmViewer.actQuickExec runs the command typed into it. The hint is held in the base Text with
 * bCueShown set, so the Text override hides it from callers and the ForeColor override keeps the
 * caller's colour in clrFore until HideCue puts it back. Focus events drive the swap: gaining
 * focus clears the hint before typing starts, and losing focus restores it if nothing was typed.
 */
using System;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Fiddler
{
    /// <summary>
    /// The QuickExec command box below the session list; shows CueText while it is empty and unfocused.
    /// </summary>
    public class QuickExec : TextBox
    {
        private string sCueText = string.Empty;
        private bool bCueShown;
        private Color clrFore = SystemColors.WindowText;

        public string CueText
        {
            get { return sCueText; }
            set { HideCue(); sCueText = value ?? string.Empty; ShowCue(); }
        }

        public override string Text
        {
            get { return bCueShown ? string.Empty : base.Text; }
            // HideCue first, so the value replaces the real text rather than the hint; ShowCue
            // then brings the hint back only if the new value is empty.
            set { HideCue(); base.Text = value; ShowCue(); }
        }

        public override Color ForeColor
        {
            get { return clrFore; }
            set { clrFore = value; if (!bCueShown) base.ForeColor = value; }
        }

        private void ShowCue()
        {
            // The hint appears only when it is not already shown, the box is unfocused, the real
            // text is empty and a hint has been set.
            if (bCueShown || Focused || (0 != base.Text.Length) || (0 == sCueText.Length)) return;
            bCueShown = true;
            base.ForeColor = Color.Gray;
            base.Text = sCueText;
        }

        private void HideCue()
        {
            if (!bCueShown) return;
            bCueShown = false;
            base.Text = string.Empty;
            base.ForeColor = clrFore;
        }

        protected override void OnGotFocus(EventArgs e)
        {
            // Cleared before the base handler runs, so the user starts typing into an empty
            // black-text box.
            HideCue();
            base.OnGotFocus(e);
        }

        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);
            ShowCue();
        }
    }

    public partial class frmViewer
    {
        /// <summary>
        /// Runs a command typed into QuickExec: "help"; "?text" (or "?regex:pattern") selects the sessions whose URL
        /// matches.
        /// </summary>
        /// <returns>false when the command is unknown</returns>
        internal bool actQuickExec(string sCommand)
        {
            sCommand = (sCommand ?? string.Empty).Trim();
            if (sCommand.StartsWith("?"))
            {
                string sMatch = sCommand.Substring(1);
                Regex oRegex = null;
                if (sMatch.StartsWith("regex:", StringComparison.OrdinalIgnoreCase))
                {
                    try
                    {
                        // Substring(6) drops the "regex:" prefix, so "?regex:^https" yields the
                        // pattern "^https", matched case-insensitively.
                        oRegex = new Regex(sMatch.Substring(6), RegexOptions.IgnoreCase);
                    }
                    catch (ArgumentException eX)
                    {
                        SetStatusText("Invalid regular expression: " + eX.Message);
                        // Returns true: the command was recognised and only its pattern failed,
                        // and the status bar already says why.
                        return true;
                    }
                }
                // oRegex stays null for plain "?text" searches, and a null fullUrl is matched as
                // an empty string.
                SelectSessionsMatchingCriteria(delegate (Session oS) { return MatchesText(oS.fullUrl ?? string.Empty, oRegex, sMatch, false); });
                SetStatusText(string.Format("Selected {0} sessions matching '{1}'.", lvSessions.SelectedCount, sMatch));
                return true;
            }
            // Lower-cased so that "Help" and "HELP" reach the same case.
            string sVerb = Utilities.TrimAfter(sCommand, ' ').ToLowerInvariant();
            switch (sVerb)
            {
                case "help":
                    Utilities.LaunchHyperlink(CONFIG.GetUrl("QuickExec"));
                    return true;
            }
            SetStatusText("Unknown QuickExec command: " + sCommand);
            return false;
        }
    }
}
