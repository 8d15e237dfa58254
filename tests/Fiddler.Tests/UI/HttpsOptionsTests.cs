/*
 * Drives the HTTPS info-bar button through to the Options form, then checks that the trust command
 * and the decryption checkbox both take effect. The decryption pref is forced off first so the
 * test can see the change. The finally block sets the pref off again and closes the Options form
 * if the test left it open.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Fiddler;
using Xunit;

namespace Fiddler.Tests.UI
{
    /// <summary>
    /// The info bar's "HTTPS decryption is disabled" opens Options > HTTPS: its box sets the decryption
    /// pref, its command trusts the root certificate once the user says Yes (the test answers the box).
    /// </summary>
    [Collection("Window")]
    public class HttpsOptionsTests
    {
        private readonly WindowFixture w;

        public HttpsOptionsTests(WindowFixture w)
        {
            this.w = w;
        }

        [Fact]
        public void InfoBarOpensTheHttpsPageWhichTurnsOnDecryptionAndTrustsTheRoot()
        {
            // Starting from false gives the last GetBoolPref assertion meaning: it can only read
            // true if pressing OK on the form wrote it.
            FiddlerApplication.Prefs.SetBoolPref(Proxy.sDecryptHTTPSPref, false);
            // The handler is looked up with both public and non-public flags, so it can be invoked
            // whatever its access level. Passing btnPromptHTTPS as the sender mimics a real click.
            MethodInfo oClick = typeof(frmViewer).GetMethod("btnPromptHTTPS_Click", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            // BeginRun is used rather than Run because the click opens the Options form, which the
            // test then waits for separately with WaitForForm.
            w.BeginRun(v => oClick.Invoke(v, new object[] { v.btnPromptHTTPS, EventArgs.Empty }));
            frmOptions oOptions = (frmOptions)w.WaitForForm(f => f is frmOptions);
            try
            {
                Assert.Equal("HTTPS", w.Run(v => oOptions.tabsOptions.SelectedTab.Name));
                w.BeginRun(v => ((Button)oOptions.Controls.Find("btnTrustRootCert", true)[0]).PerformClick());
                // The confirmation box is found by its caption. Its Yes button is matched with
                // ampersands stripped, since mnemonic markers put & into button text.
                Form oAsk = w.WaitForForm(f => f.Text == "TRUST ROOT CERTIFICATE");
                Assert.NotNull(oAsk);
                w.Run(v => oAsk.Controls.OfType<Button>().First(b => b.Text.Replace("&", "") == "Yes").PerformClick());
                Assert.True(w.WaitFor(v => oOptions.Controls.Find("lblRootState", true)[0].Text.Contains("is trusted")));
                Assert.True(CertMaker.rootCertIsTrusted());
                w.Run(v =>
                {
                    ((CheckBox)oOptions.Controls.Find("cbxDecryptHTTPS", true)[0]).Checked = true;
                    oOptions.btnOK.PerformClick();
                });
                Assert.True(w.WaitFor(v => oOptions.IsDisposed));
                Assert.True(FiddlerApplication.Prefs.GetBoolPref(Proxy.sDecryptHTTPSPref, false));
            }
            finally
            {
                FiddlerApplication.Prefs.SetBoolPref(Proxy.sDecryptHTTPSPref, false);
                w.Run(v => { if (oOptions != null && !oOptions.IsDisposed) oOptions.Close(); });
            }
        }
    }
}
