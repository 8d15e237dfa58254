/*
 * Downloads banner and article data as JSON from the content service and turns it into objects
 * with Json.NET; each request URL carries the client id.
 */
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;

using App.Diagnostics;

using App.Plugins;

using Newtonsoft.Json;

namespace App.Settings2
{
    internal class ContentWebClient
    {
        private readonly string clientId;

        private readonly WebClient webClient;

        public ContentWebClient(string clientId)
        {
            this.clientId = ArgumentChecks.ArgumentCannotBeEmpty(clientId, "clientId");
            webClient = new WebClient();
        }

        public async Task<Banner> GetBannerAsync()
        {
            var json = await webClient.DownloadStringTaskAsync(BuildUrl("GetBanner"));
            return JsonConvert.DeserializeObject<Banner>(json);
        }

        public async Task<IEnumerable<Article>> GetArticlesAsync()
        {
            var json = await webClient.DownloadStringTaskAsync(BuildUrl("GetArticles"));
            // Articles arrive as a JSON array and are returned as an array typed as IEnumerable.
            return JsonConvert.DeserializeObject<Article[]>(json);
        }

        private string BuildUrl(string action)
        {
            // The base URL is read again from the Fiddler preference on every request, so a
            // changed preference applies to the next call; the built-in default is used when none
            // is set.
            string baseUrl = Fiddler.FiddlerApplication.Prefs.GetStringPref("fiddler.welcomescreen.contenturl", @"http://content.example/content/");
            // For example, the default base with action GetBanner and client id abc gives the
            // default base followed by GetBanner?clientId=abc.
            return string.Format(@"{0}{1}?clientId={2}", baseUrl, action, clientId);
        }
    }
}
