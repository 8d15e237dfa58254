/*
 * A dialog collecting how to search sessions: the text, which parts to search (URLs, headers and
 * bodies, all on by default), case sensitivity, whether to select matches, and a mark color that
 * defaults to Yellow. Find and Cancel close it with their DialogResult, and IsMatch tests one
 * session against the current settings, so the caller reads the choices from its controls after
 * the dialog closes.
 */
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace Fiddler
{
    /// <summary>
    /// Edit > Find Sessions: what to look for, where, and what to do with the matches (frmViewer.actDoFind runs it).
    /// </summary>
    public class frmFind : Form
    {
        internal TextBox txtFind;
        internal CheckBox cbUrls, cbHeaders, cbBodies, cbMatchCase, cbSelect;
        internal ComboBox cbxMark;
        internal Button btnFind;

        public frmFind()
        {
            Text = "Find Sessions";
            Size = new Size(420, 230);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            txtFind = new TextBox { Location = new Point(80, 10), Width = 310 };
            cbUrls = new CheckBox { Text = "URLs", Checked = true, Location = new Point(80, 40), AutoSize = true };
            cbHeaders = new CheckBox { Text = "Headers", Checked = true, Location = new Point(160, 40), AutoSize = true };
            cbBodies = new CheckBox { Text = "Bodies", Checked = true, Location = new Point(250, 40), AutoSize = true };
            cbMatchCase = new CheckBox { Text = "Match case", Location = new Point(80, 70), AutoSize = true };
            cbSelect = new CheckBox { Text = "Select matches", Checked = true, Location = new Point(200, 70), AutoSize = true };
            cbxMark = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(80, 100), Width = 120 };
            cbxMark.Items.AddRange(new object[] { "(none)", "Yellow", "Red", "Blue", "Green", "Orange", "Purple" });
            // Index 1 selects Yellow as the default mark.
            cbxMark.SelectedIndex = 1;
            btnFind = new Button { Text = "Find Sessions", DialogResult = DialogResult.OK, Location = new Point(200, 150), Width = 100 };
            Button btnCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(310, 150) };
            Controls.AddRange(new Control[] { new Label { Text = "Find:", Location = new Point(10, 13), AutoSize = true }, txtFind,
                new Label { Text = "Search:", Location = new Point(10, 42), AutoSize = true }, cbUrls, cbHeaders, cbBodies, cbMatchCase, cbSelect,
                new Label { Text = "Mark:", Location = new Point(10, 103), AutoSize = true }, cbxMark, btnFind, btnCancel });
            // Enter acts as Find and Escape as Cancel, each closing with its DialogResult.
            AcceptButton = btnFind;
            CancelButton = btnCancel;
        }

        /// <summary>
        /// Whether the session's URL, headers or bodies (as chosen) hold the text.
        /// </summary>
        internal bool IsMatch(Session oSession)
        {
            // Comparison is ordinal, ignoring case only when Match case is off.
            StringComparison oCompare = cbMatchCase.Checked ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            string sFind = txtFind.Text;
            // Null or empty text never matches; an empty search string matches any non-empty text,
            // since IndexOf of "" returns 0.
            Predicate<string> fnHas = s => !string.IsNullOrEmpty(s) && s.IndexOf(sFind, oCompare) >= 0;
            // Bodies are decoded as UTF-8 before searching; a null body stays null and so never
            // matches.
            Func<byte[], string> fnText = b => (b == null) ? null : Encoding.UTF8.GetString(b);
            // Parts are tried as URL, headers, then bodies, and the first hit ends the test.
            // oRequest must be non-null, while the response and either header block may be null
            // and then count as no match.
            return (cbUrls.Checked && fnHas(oSession.fullUrl))
                || (cbHeaders.Checked && (fnHas(oSession.oRequest.headers?.ToString()) || fnHas(oSession.oResponse?.headers?.ToString())))
                || (cbBodies.Checked && (fnHas(fnText(oSession.requestBodyBytes)) || fnHas(fnText(oSession.responseBodyBytes))));
        }
    }
}
