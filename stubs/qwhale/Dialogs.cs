// STAND-IN (see SyntaxEdit.cs): the editor control's dialogs: search (modeless), go to line and
// the settings dialog (both modal).
using System;
using System.Drawing;
using System.Windows.Forms;

namespace QWhale.Editor
{
    internal static class Dialogs
    {
        /// <summary>
        /// Shows a modal dialog holding the control above OK and Cancel.
        /// </summary>
        internal static DialogResult Run(IWin32Window owner, string sTitle, Control body)
        {
            using (Form f = new Form())
            {
                FlowLayoutPanel pnl = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 34 };
                Button btnCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
                Button btnOK = new Button { Text = "OK", DialogResult = DialogResult.OK };
                pnl.Controls.AddRange(new Control[] { btnCancel, btnOK });
                body.Dock = DockStyle.Fill;
                f.Text = sTitle;
                f.FormBorderStyle = FormBorderStyle.FixedDialog;
                f.MinimizeBox = f.MaximizeBox = f.ShowInTaskbar = false;
                f.StartPosition = FormStartPosition.CenterParent;
                f.ClientSize = new Size(Math.Max(body.Width, 240), body.Height + pnl.Height);
                f.Controls.Add(body);
                f.Controls.Add(pnl);
                f.AcceptButton = btnOK;
                f.CancelButton = btnCancel;
                return f.ShowDialog(owner);
            }
        }
    }

    public class GotoLineDialog
    {
        /// <summary>
        /// Asks for a line number between 1 and iLineCount; on OK iLine holds it.
        /// </summary>
        public DialogResult Execute(IWin32Window owner, int iLineCount, ref int iLine)
        {
            NumericUpDown nud = new NumericUpDown { Minimum = 1, Maximum = Math.Max(1, iLineCount) };
            nud.Value = Math.Max(1, Math.Min(iLine, iLineCount));
            Panel pnl = new Panel { Size = new Size(240, 50) };
            pnl.Controls.Add(nud);
            pnl.Controls.Add(new Label { Text = "Line number (1 - " + iLineCount + "):", Dock = DockStyle.Top });
            nud.Top = 24;
            DialogResult dr = Dialogs.Run(owner, "Go To Line", pnl);
            if (dr == DialogResult.OK) iLine = (int)nud.Value;
            return dr;
        }
    }

    /// <summary>
    /// Find Next searches the edit from its selection on, wrapping at the end.
    /// </summary>
    internal class SearchDialog : Form
    {
        private readonly TextBox txtFind = new TextBox { Width = 220 };
        private readonly CheckBox cbCase = new CheckBox { Text = "Match case", AutoSize = true };
        private readonly CheckBox cbRegex = new CheckBox { Text = "Regular expression", AutoSize = true };
        private readonly Label lblResult = new Label { AutoSize = true };

        public SearchDialog(SyntaxEdit edit)
        {
            Button btnFind = new Button { Text = "Find Next" };
            Button btnClose = new Button { Text = "Close" };
            btnFind.Click += delegate
            {
                SearchOptions options = SearchOptions.Wrap | SearchOptions.MoveToSelection;
                if (cbCase.Checked) options |= SearchOptions.MatchCase;
                if (cbRegex.Checked) options |= SearchOptions.Regex;
                try
                {
                    lblResult.Text = edit.Find(txtFind.Text, options, null) ? String.Empty : "Not found.";
                }
                catch (ArgumentException eX)
                {
                    lblResult.Text = eX.Message;
                }
            };
            btnClose.Click += delegate { Close(); };
            FlowLayoutPanel pnl = new FlowLayoutPanel { Dock = DockStyle.Fill, Padding = new Padding(6) };
            pnl.Controls.AddRange(new Control[] { new Label { Text = "Find what:", AutoSize = true }, txtFind, cbCase, cbRegex, btnFind, btnClose, lblResult });
            Controls.Add(pnl);
            Text = "Find";
            ClientSize = new Size(250, 140);
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            ShowInTaskbar = false;
            AcceptButton = btnFind;
        }
    }
}
