/*
 * Lists articles as links in the inherited column; each assignment replaces all earlier links, and
 * a click opens that article's address.
 */
using System.Collections.Generic;
using App.Settings2;
using Fiddler;

namespace WelcomeScreen.Views.WinForms
{
    /// <summary>
    /// The top articles the content service offers.
    /// </summary>
    public class ArticlesSection : LinkSection
    {
        public ArticlesSection() : base("热门文章")
        {
        }

        public IEnumerable<Article> Articles
        {
            set
            {
                ClearLinks();
                // A null value leaves the section empty instead of throwing.
                foreach (Article oArticle in value ?? new Article[0])
                {
                    // A local per article, so each click delegate captures its own link.
                    string sLink = oArticle.Link;
                    AddLink(oArticle.Title, null, delegate { Utilities.LaunchHyperlink(sLink); });
                }
            }
        }
    }
}
