using System.IO;

using Newtonsoft.Json;

using App.Diagnostics;

namespace WelcomeScreen
{
    /// <summary>
    /// Welcome screen storage
    /// </summary>
    internal class WelcomeScreenStore : App.Settings2.ISettingsStore
    {
        /// <summary>
        /// Folder name where data will be stored.
        /// </summary>
        private readonly string storageFolderPath;

        /// <summary>
        /// Application settings.
        /// </summary>
        private readonly Fiddler.Common.Application.Settings settings;

        /// <summary>
        /// Default constructor
        /// </summary>
        public WelcomeScreenStore()
        {
            this.storageFolderPath = Path.Combine(Fiddler.CONFIG.GetPath("Root"), "WelcomeScreen");
            this.settings = new Fiddler.Common.Application.Settings();
        }

        /// <summary>
        /// Gets and sets flag that indicates if welcome screen should be shown on startup
        /// </summary>
        public bool ShowOnStartupSetting
        {
            get
            {
                return this.settings.ShowWelcomeScreenOnStartup;
            }

            set
            {
                this.settings.ShowWelcomeScreenOnStartup = value;
                this.settings.Save();
            }
        }

        /// <summary>
        /// Saves storage
        /// </summary>
        /// <typeparam name="T">Type of stored item</typeparam>
        /// <param name="key">Unique key</param>
        /// <param name="item">Stored item</param>
        public void SaveValue<T>(string key, T item)
        {
            key = ArgumentChecks.ArgumentCannotBeEmpty(key, "name");
            item = ArgumentChecks.ArgumentNotNull(item, "item");

            if (!Directory.Exists(this.storageFolderPath))
            {
                Directory.CreateDirectory(this.storageFolderPath);
            }

            string text = JsonConvert.SerializeObject(item);
            File.WriteAllText(Path.Combine(this.storageFolderPath, key), text);
        }

        /// <summary>
        /// Restores storage
        /// </summary>
        /// <typeparam name="T">Type of saved Item</typeparam>
        /// <param name="key">Unique key</param>
        /// <param name="item">Restored item</param>
        /// <returns>True if the item was restored.</returns>
        public bool TryLoadValue<T>(string key, out T item)
        {
            key = ArgumentChecks.ArgumentCannotBeEmpty(key, "name");
            item = default(T);

            try
            {
                string itemPath = Path.Combine(this.storageFolderPath, key);
                if (File.Exists(itemPath))
                {
                    item = JsonConvert.DeserializeObject<T>(File.ReadAllText(itemPath));
                    return true;
                }
            }
            catch
            {
                /* Ignoring any exceptions because we do some recovery in case of error */
            }

            return false;
        }
    }
}
