/*
 * A dialog that edits one responder rule in place. The constructor copies the rule's fields into
 * controls laid out in a two-column table, and ShowResponse fills the response box from the rule's
 * stored headers and body. Picking a suggestion in the action box either lets the user choose a
 * file or gives the rule a fresh 200 response at once. Save writes every control back into the
 * same rule, reparses the response text only if it was edited, passes the rule to
 * AutoResponder.UpdateRuleItem and closes.
 */
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace Fiddler
{
    /// <summary>
    /// Edits one AutoResponder rule: its match, action (with the AutoResponder's suggestions), latency, comment,
    /// "match only once", and the text of its saved response when it has one.
    /// </summary>
    public class UIARRuleEditor : Form
    {
        /// <summary>
        /// The rule being edited; Save and the New Response suggestion both write into it.
        /// </summary>
        private readonly ResponderRule oRule;
        internal TextBox txtMatch, txtComment, txtResponse;
        internal ComboBox cbxAction;
        internal NumericUpDown udLatency;
        internal CheckBox cbOnce;
        internal Button btnSave;

        public UIARRuleEditor(ResponderRule oRule)
        {
            this.oRule = oRule;
            Text = "Rule Editor";
            Size = new Size(520, 420);
            StartPosition = FormStartPosition.CenterParent;
            txtMatch = new TextBox { Text = oRule.sMatch };
            cbxAction = new ComboBox { Text = oRule.sAction, DropDownStyle = ComboBoxStyle.DropDown };
            // The suggestions come from the AutoResponder, and the box stays an editable
            // drop-down, so a typed action is kept as well.
            cbxAction.Items.AddRange(FiddlerApplication.oAutoResponder.GetRuleSuggestions());
            cbxAction.SelectionChangeCommitted += new EventHandler(cbxAction_SelectionChangeCommitted);
            // Maximum is set before Value because the default maximum is 100 and a larger stored
            // latency would be refused; a latency outside 0..600000 makes the Value assignment
            // throw.
            udLatency = new NumericUpDown { Maximum = 600000, Value = oRule.iLatency };
            txtComment = new TextBox { Text = oRule.sComment };
            cbOnce = new CheckBox { Text = "Match only once", Checked = oRule.bDisableOnMatch, AutoSize = true };
            txtResponse = new TextBox { Multiline = true, AcceptsReturn = true, ScrollBars = ScrollBars.Both, WordWrap = false, Font = new Font(FontFamily.GenericMonospace, 9f) };
            btnSave = new Button { Text = "Save" };
            btnSave.Click += new EventHandler(btnSave_Click);
            AcceptButton = btnSave;

            TableLayoutPanel oTable = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 7 };
            oTable.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 110));
            oTable.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            // Labels and fields pair by index; the check box in row 4 has an empty label, and row
            // 6 holds only the Save button.
            string[] arrLabels = { "If request matches:", "then respond with:", "Latency (ms):", "Comment:", "", "Response:" };
            Control[] arrFields = { txtMatch, cbxAction, udLatency, txtComment, cbOnce, txtResponse };
            for (int i = 0; i < arrFields.Length; i++)
            {
                oTable.Controls.Add(new Label { Text = arrLabels[i], AutoSize = true, Anchor = AnchorStyles.Left }, 0, i);
                arrFields[i].Dock = DockStyle.Fill;
                oTable.Controls.Add(arrFields[i], 1, i);
                oTable.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            }
            // Row 5, the response box, is switched from auto-size to take all leftover height, so
            // it grows with the form.
            oTable.RowStyles[5] = new RowStyle(SizeType.Percent, 100);
            oTable.Controls.Add(btnSave, 1, 6);
            Controls.Add(oTable);
            ShowResponse();
        }

        private void ShowResponse()
        {
            // A rule without an imported response gets an empty, disabled box, and Save leaves its
            // response alone.
            txtResponse.Enabled = oRule.HasImportedResponse;
            // Headers and body are decoded as UTF-8 into one text, the form Save splits again at
            // the first blank line.
            txtResponse.Text = oRule.HasImportedResponse
                ? Encoding.UTF8.GetString(oRule.responseHeaders.ToByteArray(true, true)) + Encoding.UTF8.GetString(oRule.responseBytes)
                : string.Empty;
            // Clearing Modified after filling the box means Save reparses the response only after
            // the user types in it.
            txtResponse.Modified = false;
        }

        private void cbxAction_SelectionChangeCommitted(object sender, EventArgs e)
        {
            // SelectedItem is null when nothing is picked, which matches neither suggestion.
            string sChoice = cbxAction.SelectedItem as string;
            if (sChoice == AutoResponder.sFindFileSuggestion)
            {
                using (OpenFileDialog dlgOpen = new OpenFileDialog { Title = "Choose the file to respond with" })
                {
                    // The text is set through BeginInvoke so it lands after the selection change
                    // completes, which would otherwise replace it with the suggestion text;
                    // cancelling the file dialog restores the rule's stored action.
                    BeginInvoke(new MethodInvoker(delegate { cbxAction.Text = (DialogResult.OK == dlgOpen.ShowDialog(this)) ? dlgOpen.FileName : oRule.sAction; }));
                }
            }
            else if (sChoice == AutoResponder.sNewResponseSuggestion)
            {
                // This changes the rule immediately, before Save: a 200 text/html header block
                // with an empty body, then shown for editing.
                oRule.responseHeaders = HTTPResponseHeaders.Parse("HTTP/1.1 200 OK\r\nContent-Type: text/html\r\n");
                oRule.responseBytes = Utilities.emptyByteArray;
                ShowResponse();
                BeginInvoke(new MethodInvoker(delegate { cbxAction.Text = "NewResponse"; }));
            }
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            oRule.sMatch = txtMatch.Text;
            oRule.sAction = cbxAction.Text;
            oRule.iLatency = (int)udLatency.Value;
            oRule.sComment = txtComment.Text;
            oRule.bDisableOnMatch = cbOnce.Checked;
            if (oRule.HasImportedResponse && txtResponse.Modified)
            {
                // Line ends become CRLF: every CRLF first turns into LF, then every LF into CRLF,
                // so "a\nb\r\n" ends as "a\r\nb\r\n" with no doubled CR.
                string sResponse = txtResponse.Text.Replace("\r\n", "\n").Replace("\n", "\r\n");
                // The first blank line splits headers from body; with none, all text is headers.
                int iEnd = sResponse.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                if (iEnd < 0)
                {
                    iEnd = sResponse.Length;
                }
                oRule.responseHeaders = HTTPResponseHeaders.Parse(sResponse.Substring(0, iEnd));
                // iEnd + 4 skips the blank line, and Math.Min keeps the start at Length when no
                // separator exists, giving an empty body. For "HTTP/1.1 200 OK\r\n\r\nhi", iEnd is
                // 15 and the body is "hi".
                oRule.responseBytes = Encoding.UTF8.GetBytes(sResponse.Substring(Math.Min(sResponse.Length, iEnd + 4)));
            }
            // The rule is handed on only after every field has been written.
            AutoResponder.UpdateRuleItem(oRule);
            Close();
        }
    }
}
