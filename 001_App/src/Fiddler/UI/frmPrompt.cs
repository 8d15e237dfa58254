using System;
using System.Drawing;
using System.Windows.Forms;

namespace Fiddler
{
    /// <summary>
    /// A small modal dialog that asks the user for one line of text.
    /// </summary>
    public class frmPrompt : Form
    {
        /// <summary>
        /// The kind of answer asked for; it names the icon beside the prompt (no art ships, so none is drawn).
        /// A password is not shown as it is typed.
        /// </summary>
        public enum PromptIcon
        {
            Default,
            Numbers,
            Password
        }

        internal Label lblPrompt;
        internal TextBox txtUserInput;
        internal Button btnOK;
        internal Button btnCancel;

        public frmPrompt()
        {
            this.lblPrompt = new Label();
            this.txtUserInput = new TextBox();
            this.btnOK = new Button();
            this.btnCancel = new Button();
            this.SuspendLayout();
            this.lblPrompt.Location = new Point(12, 9);
            this.lblPrompt.Size = new Size(360, 40);
            this.txtUserInput.Location = new Point(12, 52);
            this.txtUserInput.Size = new Size(360, 20);
            this.btnOK.DialogResult = DialogResult.OK;
            this.btnOK.Location = new Point(216, 82);
            this.btnOK.Text = "确定";
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new Point(297, 82);
            this.btnCancel.Text = "取消";
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(384, 115);
            this.Controls.AddRange(new Control[] { this.lblPrompt, this.txtUserInput, this.btnOK, this.btnCancel });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = this.MinimizeBox = this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Asks for a string. When the user cancels: null if bReturnNullIfCancelled, else sDefault.
        /// </summary>
        public static string GetUserString(string sTitle, string sPrompt, string sDefault, bool bReturnNullIfCancelled, PromptIcon oIcon = PromptIcon.Default)
        {
            using (frmPrompt oPrompt = new frmPrompt())
            {
                oPrompt.Text = sTitle;
                oPrompt.lblPrompt.Text = sPrompt;
                oPrompt.txtUserInput.Text = sDefault;
                oPrompt.txtUserInput.SelectAll();
                oPrompt.txtUserInput.UseSystemPasswordChar = (PromptIcon.Password == oIcon);
                if (DialogResult.OK == oPrompt.ShowDialog(FiddlerApplication.UI))
                {
                    return oPrompt.txtUserInput.Text;
                }
                return bReturnNullIfCancelled ? null : sDefault;
            }
        }
    }
}
