/*
 * Loads the top articles into an articles section during construction. The constructor checks the
 * section, then starts LoadArticles, which awaits the base class's LoadWithFallback with
 * ContentClient.GetArticlesAsync and an empty array as the fallback, and assigns the result to the
 * section.
 */
using System.Collections.Generic;

using App.Diagnostics;

using WelcomeScreen.Views.WinForms;

namespace App.Settings2
{
    internal class ArticlesLoader : CachedContentLoader
    {
        private readonly ArticlesSection articlesSection;

        public ArticlesLoader(string clientId, ISettingsStore storage, ArticlesSection articlesSection)
            : base(clientId, storage)
        {
            // Must be set before LoadArticles starts, because that method writes to this field
            // after its await.
            this.articlesSection = ArgumentChecks.ArgumentNotNull(articlesSection, "articlesSection");
            // The constructor returns without waiting, so the section's Articles are only assigned
            // once the await resumes.
            LoadArticles();
        }

        public override string StorageName
        {
            get
            {
                return "articles";
            }
        }

        private async void LoadArticles()
        {
            var articles = await LoadWithFallback(ContentClient.GetArticlesAsync, new Article[0]);
            articlesSection.Articles = articles;
        }
    }
}
