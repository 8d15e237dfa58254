/*
 * A fixed-size dialog showing the product name, version, runtime, bitness, OS, the listening port
 * or viewer mode, and the settings root in one read-only text box. ShowAboutBox opens it modally
 * over the main window and disposes it when closed.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using App.Interop;

namespace Fiddler
{
    /// <summary>
    /// Help > About: the version, the runtime and system, and where the proxy listens.
    /// </summary>
    public class frmAbout : Form
    {
        internal TextBox txtAbout;

        public frmAbout()
        {
            Text = "About " + AppConstants.ProductName;
            Size = new Size(440, 240);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = MinimizeBox = false;
            txtAbout = new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, BorderStyle = BorderStyle.None };
            // Bitness is IntPtr.Size * 8: a 4-byte pointer gives 32, an 8-byte one 64.
            txtAbout.Text = AppConstants.ProductName + string.Format("\r\nVersion {0}\r\n\r\n.NET runtime {1}, {2}-bit\r\n{3}\r\n\r\n{4}\r\nSettings: {5}",
                Application.ProductVersion, Environment.Version, IntPtr.Size * 8, Environment.OSVersion.VersionString,
                FiddlerApplication.IsViewerMode ? "Viewer mode: no proxy." : "Listening on 127.0.0.1:" + CONFIG.ListenPort,
                CONFIG.GetPath("Root"));
            Button btnOK = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            // btnOK, added last, docks at the bottom first, and txtAbout fills the space above it.
            Controls.Add(txtAbout);
            Controls.Add(btnOK);
            AcceptButton = btnOK;
        }

        public static void ShowAboutBox()
        {
            using (frmAbout oAbout = new frmAbout())
            {
                oAbout.ShowDialog(FiddlerApplication.UI);
            }
        }
    }
}
