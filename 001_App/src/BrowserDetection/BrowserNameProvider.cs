using System;
using Fiddler;
using Microsoft.Win32;

namespace BrowserDetection
{
    /// <summary>
    /// Provides current browser
    /// </summary>
    internal class BrowserNameProvider : IDescriptionProvider
    {
        #region Singleton realization
        /// <summary>
        /// Instance of current class
        /// </summary>
        private static readonly IDescriptionProvider ClassInstance = new BrowserNameProvider();

        /// <summary>
        /// Cached browser name.
        /// </summary>
        private string cachedBrowserName;

        /// <summary>
        /// Private constructor.
        /// </summary>
        private BrowserNameProvider()
        {
        }

        /// <summary>
        /// Current instance of current class
        /// </summary>
        public static IDescriptionProvider Instance
        {
            get { return ClassInstance; }
        }
        #endregion

        /// <summary>
        /// The description is the detected browser's name.
        /// </summary>
        public string GetDescription()
        {
            return this.GetDetectedBrowser();
        }

        /// <summary>
        /// Gets current browser name.
        /// </summary>
        /// <returns>Name of current user browser, or an empty string.</returns>
        public string GetDetectedBrowser()
        {
            if (this.cachedBrowserName != null)
            {
                return this.cachedBrowserName;
            }

            try
            {
                using (RegistryKey rk = Registry.CurrentUser.OpenSubKey(CONFIG.GetRegPath("Root"), false))
                {
                    if (rk == null)
                    {
                        this.cachedBrowserName = string.Empty;
                        return this.cachedBrowserName;
                    }

                    string browserName = rk.GetValue("DetectedBrowser") as string;

                    if (string.IsNullOrEmpty(browserName))
                    {
                        this.cachedBrowserName = string.Empty;
                        return this.cachedBrowserName;
                    }

                    int index = browserName.LastIndexOf('.');
                    if (index > 0)
                    {
                        browserName = browserName.Remove(index);
                    }

                    this.cachedBrowserName = browserName;
                    return this.cachedBrowserName;
                }
            }
            catch (Exception ex)
            {
                FiddlerApplication.oTelemetry.TrackException(ex);

                this.cachedBrowserName = string.Empty;
                return this.cachedBrowserName;
            }
        }
    }
}
