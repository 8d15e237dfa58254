using System;
using System.Drawing;
using System.Windows.Forms;

namespace Fiddler
{
    /// <summary>
    /// Options > HTTPS (the info bar's "HTTPS decryption is disabled" opens it): the decryption box,
    /// saved to the pref Proxy.sDecryptHTTPSPref by OK, and the command that makes the root certificate
    /// and trusts it in the current user's Root store once the user agrees.
    /// </summary>
    internal static class HttpsOptionsPage
    {
        internal static void AddTo(frmOptions oOptions)
        {
            CheckBox cbxDecrypt = new CheckBox
            {
                Name = "cbxDecryptHTTPS", Text = "Decrypt HTTPS traffic", AutoSize = true, Location = new Point(8, 10),
                Checked = FiddlerApplication.Prefs.GetBoolPref(Proxy.sDecryptHTTPSPref, false)
            };
            TabPage oPage = oOptions.AddPage("HTTPS", () => FiddlerApplication.Prefs.SetBoolPref(Proxy.sDecryptHTTPSPref, cbxDecrypt.Checked));
            Button btnTrust = new Button { Name = "btnTrustRootCert", Text = "Trust Root Certificate", AutoSize = true, Location = new Point(8, 40) };
            Label lblRootState = new Label { Name = "lblRootState", AutoSize = true, Location = new Point(8, 76) };
            btnTrust.Click += delegate
            {
                try
                {
                    CertMaker.trustRootCert();
                }
                catch (Exception eX)
                {
                    FiddlerApplication.ReportException(eX, "Unable to trust the root certificate");
                }
                ShowRootState(lblRootState);
            };
            ShowRootState(lblRootState);
            oPage.Controls.AddRange(new Control[] { cbxDecrypt, btnTrust, lblRootState });
        }

        private static void ShowRootState(Label lblRootState)
        {
            lblRootState.Text = !CertMaker.rootCertExists() ? "The root certificate has not been made yet."
                : CertMaker.rootCertIsTrusted() ? "The root certificate is trusted by the current user."
                : "The root certificate is not trusted: clients will warn about the decrypted sites.";
        }
    }
}
