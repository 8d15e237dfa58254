/*
 * Fills the welcome tab and ties its "show on startup" box to a WelcomeScreenStore setting, which
 * also decides whether the tab is removed at start. The start links open the archive dialog, the
 * composer or the responder tab, and the recent links come from the archive recents list;
 * RefreshWelcomeRecents rebuilds the recent links. A client id kept in preferences is passed, with
 * the store, to the banner and article loaders.
 */
using System;
using App.Commands;
using App.Settings2;
using BrowserDetection;
using Notifications;
using WelcomeScreen;

namespace Fiddler
{
    // The welcome tab's content and the start-up notice.
    public partial class frmViewer
    {
        private WelcomeScreenStore oWelcomeStore;

        internal void InitializeWelcomeScreen()
        {
            oWelcomeStore = new WelcomeScreenStore();
            WelcomeScreenTab.ShowOnStartupCheckBox.Checked = oWelcomeStore.ShowOnStartupSetting;
            // Each later click writes straight back to the store, so the setting follows the box
            // with no separate save step.
            WelcomeScreenTab.ShowOnStartupCheckBox.CheckedChanged += delegate
            {
                oWelcomeStore.ShowOnStartupSetting = WelcomeScreenTab.ShowOnStartupCheckBox.Checked;
            };
            if (!oWelcomeStore.ShowOnStartupSetting)
            {
                // Only the tab page is taken out; its sections are still filled in below.
                tabsViews.TabPages.Remove(WelcomeScreenTab);
            }

            WelcomeScreenTab.StartSection.AddLink("加载存档...", null, ShowLoadArchiveDialog);
            WelcomeScreenTab.StartSection.AddLink("组合器", null, UIComposer.LaunchComposeUI);
            WelcomeScreenTab.StartSection.AddLink("自动响应器", null, delegate { tabsViews.SelectedTab = pageResponder; });
            RefreshWelcomeRecents();

            string sClientId = FiddlerApplication.Prefs.GetStringPref("fiddler.welcomescreen.clientid", null);
            if (string.IsNullOrEmpty(sClientId))
            {
                // Made once and saved, so later starts pass the same 32-hex-digit id.
                sClientId = Guid.NewGuid().ToString("N");
                FiddlerApplication.Prefs.SetStringPref("fiddler.welcomescreen.clientid", sClientId);
            }
            new BannerLoader(sClientId, oWelcomeStore, WelcomeScreenTab.BannerSection);
            new ArticlesLoader(sClientId, oWelcomeStore, WelcomeScreenTab.TopArticlesSection);
        }

        internal void RefreshWelcomeRecents()
        {
            WelcomeScreenTab.RecentSection.ClearLinks();
            // Blank entries are skipped, and each link's handler captures its own sPath.
            foreach (string sPath in m_SessionArchiveRecents.GetRecentsArray())
            {
                if (!string.IsNullOrEmpty(sPath))
                {
                    WelcomeScreenTab.RecentSection.AddLink(Utilities.CompactPath(sPath, 48), null, delegate { OpenRecentArchive(sPath); });
                }
            }
        }

        internal static void WarnAboutAppContainersIfNeeded()
        {
            // The preference defaults to true, so the check runs unless it has been turned off.
            if (FiddlerApplication.Prefs.GetBoolPref("fiddler.proxy.WarnAboutAppContainers", true))
            {
                new AppContainerWarningPresenter(BrowserNameProvider.Instance, new AppContainerConfigurationMessageBox()).Run();
            }
        }
    }
}
