/*
 * An options dialog whose pages are tabs; each page and field hooks its own save step onto the OK
 * button's Click, so nothing is written on Cancel and the steps run in the order they were added.
 * The constructor adds the Tools page of four path prefs, then lets HttpsOptionsPage.AddTo add its
 * page. SelectPage switches to a page by name.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Fiddler
{
    /// <summary>
    /// Tools > Options: one page per name; each page's values are saved when OK is clicked.
    /// </summary>
    public class frmOptions : Form
    {
        internal TabControl tabsOptions;
        internal Button btnOK;

        public frmOptions()
        {
            Text = "Options";
            Size = new Size(560, 320);
            StartPosition = FormStartPosition.CenterParent;
            tabsOptions = new TabControl { Dock = DockStyle.Fill };
            btnOK = new Button { Text = "OK", DialogResult = DialogResult.OK };
            Button btnCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            FlowLayoutPanel pnlButtons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 34, FlowDirection = FlowDirection.RightToLeft };
            // With right-to-left flow, Cancel sits at the far right and OK to its left.
            pnlButtons.Controls.AddRange(new Control[] { btnCancel, btnOK });
            Controls.Add(tabsOptions);
            Controls.Add(pnlButtons);
            AcceptButton = btnOK;
            CancelButton = btnCancel;
            AddToolsPage();
            HttpsOptionsPage.AddTo(this);
        }

        /// <summary>
        /// Adds the page sName (actShowOptions(sName) opens it); fnSave, if any, runs when OK is clicked.
        /// </summary>
        internal TabPage AddPage(string sName, Action fnSave = null)
        {
            // Name equals sName so SelectPage can find the tab by key.
            TabPage oPage = new TabPage(sName) { Name = sName, Padding = new Padding(6) };
            tabsOptions.TabPages.Add(oPage);
            if (fnSave != null)
            {
                // fnSave is wrapped in a handler on OK's Click, so it runs only when OK is
                // clicked.
                btnOK.Click += delegate { fnSave(); };
            }
            return oPage;
        }

        internal void SelectPage(string sName)
        {
            // A null or unknown name leaves the current tab selected.
            if (sName != null && tabsOptions.TabPages.ContainsKey(sName))
            {
                tabsOptions.SelectedTab = tabsOptions.TabPages[sName];
            }
        }

        /// <summary>
        /// A labelled text box for a string pref, below the page's other fields; OK saves it.
        /// </summary>
        internal TextBox AddPrefField(TabPage oPage, string sLabel, string sPref, string sValue)
        {
            // Each field adds two controls, so Count / 2 counts the fields already on the page, 30
            // pixels apart: the third field gets 10 + 2 * 30 = 70.
            int iTop = 10 + oPage.Controls.Count / 2 * 30;
            TextBox txtValue = new TextBox { Name = sPref, Text = sValue, Location = new Point(170, iTop), Width = 340 };
            oPage.Controls.Add(new Label { Text = sLabel, Location = new Point(8, iTop + 3), AutoSize = true });
            oPage.Controls.Add(txtValue);
            // The handler captures this field's pref name and box, so each field saves its own
            // trimmed value.
            btnOK.Click += delegate { FiddlerApplication.Prefs.SetStringPref(sPref, txtValue.Text.Trim()); };
            return txtValue;
        }

        private void AddToolsPage()
        {
            TabPage oPage = AddPage("Tools");
            // Each field starts from the setting it edits and saves into the named pref.
            AddPrefField(oPage, "FiddlerScript editor:", "fiddler.config.path.scripteditor", CONFIG.JSEditor);
            AddPrefField(oPage, "Compare (diff) tool:", "fiddler.config.path.differ", frmViewer.sDiffer);
            AddPrefField(oPage, "Revisit browser:", "fiddler.config.path.browser", CONFIG.sRevisitBrowserExec);
            AddPrefField(oPage, "Revisit browser arguments:", "fiddler.config.path.browserargs", CONFIG.sRevisitBrowserArgs);
        }
    }
}
