/*
 * Tests the welcome tab, its content loading and the start-up checks, using the one main window
 * that WindowFixture shares across the "Window" collection. The content test points the content
 * URL pref at a local ContentService on a free port and clears the cache folder. It then loads the
 * banner and articles three times: from the service, from the cache once the service is stopped,
 * and with neither. The window tests change controls only through oWindow.Run, BeginRun or Click,
 * so the code runs on the window's thread. Until polls a condition, and Links and BannerTitle read
 * the sections' controls.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using App.Commands;
using App.Settings2;
using BrowserDetection;
using Notifications;
using WelcomeScreen;
using WelcomeScreen.Views.WinForms;
using Xunit;

namespace Fiddler.Tests.UI
{
    [Collection("Window")]
    public class WelcomeTests
    {
        private readonly WindowFixture oWindow;

        public WelcomeTests(WindowFixture oWindow)
        {
            this.oWindow = oWindow;
        }

        /// <summary>
        /// Port 0 lets the OS pick a free loopback port; the number is read from LocalEndpoint
        /// before the listener is stopped.
        /// </summary>
        private static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int iPort = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return iPort;
        }

        /// <summary>
        /// Makes up to 200 failed checks with 50 ms sleeps (about 10 s), then returns one last
        /// check, so a condition that turns true during the final sleep still passes.
        /// </summary>
        private static bool Until(Func<bool> oTest)
        {
            for (int i = 0; i < 200 && !oTest(); i++) Thread.Sleep(50);
            return oTest();
        }

        /// <summary>The links a section shows, in order (beside their icons or alone).</summary>
        private static LinkLabel[] Links(Control oSection)
        {
            // Depth-first in Controls order: each LinkLabel is taken as it is, and any other child
            // is searched, so links nested in icon panels are found too.
            return oSection.Controls.Cast<Control>().SelectMany(c => c is LinkLabel ? new[] { (LinkLabel)c } : Links(c)).ToArray();
        }

        private static string BannerTitle(BannerSection oBanner)
        {
            // The title is the first bold Label directly inside the banner; First throws if no
            // Label is bold.
            return oBanner.Controls.OfType<Label>().First(l => l.Font.Bold).Text;
        }

        /// <summary>
        /// Each call builds fresh sections and stores; the loaders are not kept, and callers read
        /// the results by polling the sections.
        /// </summary>
        private static void Load(string sClientId, out BannerSection oBanner, out ArticlesSection oArticles)
        {
            oBanner = new BannerSection();
            oArticles = new ArticlesSection();
            new BannerLoader(sClientId, new WelcomeScreenStore(), oBanner);
            new ArticlesLoader(sClientId, new WelcomeScreenStore(), oArticles);
        }

        [Fact]
        public void BannerAndArticlesComeFromTheServiceThenFromTheCache()
        {
            string sData = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");
            int iPort = FreePort();
            // The URL must be set before Load, so the loaders contact the local service and not
            // the closed port the fixture set.
            FiddlerApplication.Prefs.SetStringPref("fiddler.welcomescreen.contenturl", "http://127.0.0.1:" + iPort + "/content/");
            string sCache = Path.Combine(CONFIG.GetPath("Root"), "WelcomeScreen");
            // Without a cache, the first load can only come from the service.
            if (Directory.Exists(sCache)) Directory.Delete(sCache, true);

            // Stopping the returned listener at the end of the first step leaves the URL pointing
            // at a dead port.
            HttpListener oService = ContentService.Program.Start(iPort, sData);
            Load("test-client", out BannerSection oBanner, out ArticlesSection oArticles);
            Assert.True(Until(() => BannerTitle(oBanner) == "抓包入门" && Links(oArticles).Length == 3));
            Assert.Equal("比较两个会话", Links(oArticles)[1].Text);
            oService.Stop();

            // service down: the cached copy
            Load("test-client", out oBanner, out oArticles);
            // With the service stopped, the same title and three links must come from the
            // WelcomeScreen cache folder under Root.
            Assert.True(Until(() => BannerTitle(oBanner) == "抓包入门" && Links(oArticles).Length == 3));

            // service down and no cache: the empty default
            Directory.Delete(sCache, true);
            Load("test-client", out oBanner, out oArticles);
            // A fixed wait instead of Until, because an "empty" condition could already hold
            // before the loaders have done anything.
            Thread.Sleep(1500);
            Assert.True(string.IsNullOrEmpty(BannerTitle(oBanner)));
            Assert.Empty(Links(oArticles));
        }

        [Fact]
        public void ShowOnStartupIsKeptAndWelcomeReopensTheTab()
        {
            // The checkbox object is fetched on the window thread, and each change to Checked is
            // also made there.
            CheckBox oShow = oWindow.Run(v => v.WelcomeScreenTab.ShowOnStartupCheckBox);
            oWindow.Run(v => oShow.Checked = false);
            // A fresh store reads the stored setting, so the change was saved as soon as Checked
            // changed.
            Assert.False(new WelcomeScreenStore().ShowOnStartupSetting);
            oWindow.Run(v => oShow.Checked = true);
            Assert.True(new WelcomeScreenStore().ShowOnStartupSetting);

            // With the tab removed and another tab selected, the menu handler must add the tab
            // back and select it.
            oWindow.Run(v => { v.tabsViews.TabPages.Remove(v.WelcomeScreenTab); v.tabsViews.SelectedIndex = 0; });
            oWindow.Click("WelcomeMenuItem_Click");
            Assert.True(oWindow.Run(v => v.tabsViews.SelectedTab == v.WelcomeScreenTab && v.WelcomeScreenTab.Visible));
        }

        [Fact]
        public void LearnAndStartSectionsOfferTheirLinks()
        {
            LinkLabel[] arrLearn = oWindow.Run(v => Links(v.WelcomeScreenTab.LearnSection));
            Assert.Equal(new[] { "文档", "文章", "博客", "视频" }, arrLearn.Select(l => l.Text));
            // Each link's icon is the first control of the link's parent; the cast throws if that
            // control is not a PictureBox.
            Assert.All(arrLearn, l => Assert.NotNull(((PictureBox)l.Parent.Controls[0]).Image));
            Assert.Contains(oWindow.Run(v => Links(v.WelcomeScreenTab.StartSection)), l => l.Text == "组合器");
        }

        [Fact]
        public void StartOnATakenPortTellsTheUser()
        {
            // This listener holds the port until finally, so the proxy's bind fails.
            TcpListener oTaken = new TcpListener(IPAddress.Loopback, 0);
            oTaken.Start();
            // finally disposes whatever proxy Startup left in FiddlerApplication.oProxy, then
            // restores the fixture's proxy and port.
            Proxy oRunning = FiddlerApplication.oProxy;
            int iPort = CONFIG.ListenPort;
            try
            {
                CONFIG.ListenPort = ((IPEndPoint)oTaken.LocalEndpoint).Port;
                Assert.False(FiddlerApplication.Startup());
                Assert.Contains(FiddlerApplication.Log.GetLines(), s => s.Contains("Port In Use: Unable to bind to port [" + CONFIG.ListenPort + "]"));
            }
            finally
            {
                FiddlerApplication.oProxy.Dispose();
                FiddlerApplication.oProxy = oRunning;
                CONFIG.ListenPort = iPort;
                oTaken.Stop();
            }
        }

        // Runs the start-up notice and presses one of its buttons.
        private void RunNotice(string sButton)
        {
            // Turned on again before each run, because the fixture sets it false and btnCancel
            // turns it off.
            FiddlerApplication.Prefs.SetBoolPref("fiddler.proxy.WarnAboutAppContainers", true);
            // BeginRun does not wait, since the notice stays open until a button is pressed; Run
            // would block here.
            oWindow.BeginRun(v => frmViewer.WarnAboutAppContainersIfNeeded());
            Form oBox = oWindow.WaitForForm(f => f is AppContainerConfigurationMessageBox);
            Assert.NotNull(oBox);
            // The buttons are private instance fields, found by name through reflection and
            // clicked on the window thread.
            oWindow.Run(v => ((Button)typeof(AppContainerConfigurationMessageBox).GetField(sButton,
                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(oBox)).PerformClick());
            Assert.True(oWindow.WaitFor(v => !oBox.Visible));
        }

        [Fact]
        public void StartupNoticeButtons()
        {
            string sLog = Path.Combine(CONFIG.GetPath("Root"), "stubs.log");
            // The btnWinConfig step waits for this log file to mention EnableLoopback.exe.
            Environment.SetEnvironmentVariable("FIDDLER_STUB_LOG", sLog);
            RegistryKeyValue("AppContainer.exe");   // the installer's detected browser picks the WinConfig variant

            RunNotice("btnYes");
            Assert.Contains(FiddlerApplication.Log.GetLines(), s => s.Contains(CONFIG.GetRedirUrl("Win8EL")));

            RunNotice("btnNo");
            // The default passed here is false, so the pref must actually be stored as true after
            // btnNo.
            Assert.True(FiddlerApplication.Prefs.GetBoolPref("fiddler.proxy.WarnAboutAppContainers", false));

            RunNotice("btnCancel");
            // The default passed here is true, so the pref must be stored as false after
            // btnCancel.
            Assert.False(FiddlerApplication.Prefs.GetBoolPref("fiddler.proxy.WarnAboutAppContainers", true));
            oWindow.Run(v => frmViewer.WarnAboutAppContainersIfNeeded());   // off now: returns at once

            RunNotice("btnWinConfig");
            Assert.True(Until(() => File.Exists(sLog) && File.ReadAllText(sLog).Contains("EnableLoopback.exe")));
        }

        private static void RegistryKeyValue(string sBrowser)
        {
            // CreateSubKey opens the key or creates it; using closes it once the value is written.
            using (var rk = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(CONFIG.GetRegPath("Root")))
            {
                rk.SetValue("DetectedBrowser", sBrowser);
            }
        }
    }
}
