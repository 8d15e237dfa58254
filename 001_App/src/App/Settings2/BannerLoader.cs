/*
 * Fetches the banner during construction, falls back first to the cached copy and then to an empty
 * Banner, and hands the result to the banner section.
 */
using App.Diagnostics;

using App.Plugins;

using WelcomeScreen.Views.WinForms;

namespace App.Settings2
{
    internal class BannerLoader : CachedContentLoader
    {
        private readonly BannerSection bannerSection;

        public BannerLoader(string clientId, ISettingsStore storage, BannerSection bannerSection)
            : base(clientId, storage)
        {
            this.bannerSection = ArgumentChecks.ArgumentNotNull(bannerSection, "bannerSection");
            LoadBanner();
        }

        public override string StorageName
        {
            get
            {
                // Key under which the last fetched banner is cached in the settings store.
                return "banner";
            }
        }

        /// <summary>
        /// Because this is async void, the constructor returns before the banner arrives, and the
        /// section gets it later when the download ends.
        /// </summary>
        private async void LoadBanner()
        {
            var banner = await LoadWithFallback(ContentClient.GetBannerAsync, new Banner());
            bannerSection.Banner = banner;
        }
    }
}
