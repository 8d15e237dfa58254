/*
 * Offers the plugins found as a checked list, with every plugin checked at first. After the dialog
 * closes, the caller reads SelectedPlugins, which builds a new list from the checked items.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Fiddler.WebTesting
{
    /// <summary>
    /// Lets the user pick the web-test plug-ins to add to the exported test.
    /// </summary>
    public class frmSelectPlugins : Form
    {
        private Label lblInfo;
        private CheckedListBox clbPlugins;
        private Button btnOK;
        private Button btnCancel;

        public frmSelectPlugins(List<PluginClassReference> listPlugins)
        {
            InitializeComponent();
            foreach (PluginClassReference oPlugin in listPlugins)
            {
                // Because each plugin starts checked, pressing OK without changes selects them
                // all.
                clbPlugins.Items.Add(oPlugin, true);
            }
            if (listPlugins.Count < 1)
            {
                // With no plugins, SelectedPlugins is always empty.
                lblInfo.Text = "No web-test plug-ins were found. The test will be saved without plug-ins.";
            }
        }

        public List<PluginClassReference> SelectedPlugins
        {
            get
            {
                List<PluginClassReference> listSelected = new List<PluginClassReference>();
                foreach (PluginClassReference oPlugin in clbPlugins.CheckedItems)
                {
                    listSelected.Add(oPlugin);
                }
                return listSelected;
            }
        }

        /// <summary>
        /// The buttons' DialogResult values close the form with OK or Cancel. AcceptButton and
        /// CancelButton bind Enter and Esc to them.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblInfo = new Label();
            this.clbPlugins = new CheckedListBox();
            this.btnOK = new Button();
            this.btnCancel = new Button();
            this.SuspendLayout();
            this.lblInfo.Name = "lblInfo";
            this.lblInfo.Location = new Point(12, 9);
            this.lblInfo.Size = new Size(360, 30);
            this.lblInfo.Text = "Choose the web-test plug-ins to add to the test:";
            this.clbPlugins.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.clbPlugins.CheckOnClick = true;
            this.clbPlugins.Name = "clbPlugins";
            this.clbPlugins.Location = new Point(12, 42);
            this.clbPlugins.Size = new Size(360, 154);
            this.btnOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnOK.DialogResult = DialogResult.OK;
            this.btnOK.Name = "btnOK";
            this.btnOK.Location = new Point(216, 206);
            this.btnOK.Size = new Size(75, 23);
            this.btnOK.Text = "&OK";
            this.btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Location = new Point(297, 206);
            this.btnCancel.Size = new Size(75, 23);
            this.btnCancel.Text = "&Cancel";
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(384, 241);
            this.Controls.Add(this.lblInfo);
            this.Controls.Add(this.clbPlugins);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = FormBorderStyle.SizableToolWindow;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Select WebTest Plugins";
            this.ResumeLayout(false);
        }
    }
}
