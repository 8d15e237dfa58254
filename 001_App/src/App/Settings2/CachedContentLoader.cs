/*
 * Base for loaders that fetch content from the web service and cache it in a settings store under
 * a key chosen by each subclass. Subclasses call LoadWithFallback with a fetch delegate, such as a
 * ContentClient method, and a default value.
 */
using System;
using System.Threading.Tasks;

using App.Diagnostics;

namespace App.Settings2
{
    internal abstract class CachedContentLoader : ContentLoaderBase
    {
        private readonly ContentWebClient contentClient;

        private readonly ISettingsStore storage;

        public CachedContentLoader(string clientId, ISettingsStore storage)
        {
            contentClient = new ContentWebClient(ArgumentChecks.ArgumentCannotBeEmpty(clientId, "clientId"));
            this.storage = ArgumentChecks.ArgumentNotNull(storage, "storage");
        }

        public abstract string StorageName { get; }

        public ContentWebClient ContentClient
        {
            get
            {
                return contentClient;
            }
        }

        /// <summary>
        /// The fresh fetch is used first, then the stored copy, then fallback. For example, if the
        /// network fails and nothing was stored before, the caller gets fallback.
        /// </summary>
        protected async Task<T> LoadWithFallback<T>(Func<Task<T>> fetch, T fallback)
        {
            try
            {
                var result = await fetch.Invoke();
                try
                {
                    // A failed save is ignored so that a good fetch is still returned.
                    storage.SaveValue(StorageName, result);
                }
                catch
                {
                }

                return result;
            }
            catch
            {
                T result;
                if (storage.TryLoadValue(StorageName, out result))
                {
                    return result;
                }
            }

            return fallback;
        }
    }
}
