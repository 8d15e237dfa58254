using System;
using System.IO;

namespace Fiddler
{
    /// <summary>
    /// Paths, addresses and settings. The per-user folder is ~/Fiddler2/ unless the environment
    /// variable FIDDLER_USERDATA names another folder.
    /// </summary>
    public static class CONFIG
    {
        private const string sRootUrl = "https://www.product-home.example/fiddler/";

        /// <summary>
        /// The product's own domain, used in the troubleshooter's address.
        /// </summary>
        public static string sMyDomain = "www.product-home.example";

        /// <summary>
        /// While set, DoNotifyUser only logs.
        /// </summary>
        public static bool QuietMode;

        /// <summary>
        /// Whether the automatic breakpoints also stop image requests.
        /// </summary>
        public static bool bBreakOnImages;

        public static int ListenPort
        {
            get
            {
                return FiddlerApplication.Prefs.GetInt32Pref("fiddler.proxy.port", 8888);
            }
            set
            {
                FiddlerApplication.Prefs.SetInt32Pref("fiddler.proxy.port", value);
            }
        }

        /// <summary>
        /// The rules-script editor: FSE2.exe in the ScriptEditor folder beside Fiddler.exe, unless
        /// pref fiddler.config.path.scripteditor names another.
        /// </summary>
        public static string JSEditor
        {
            get
            {
                return FiddlerApplication.Prefs.GetStringPref("fiddler.config.path.scripteditor", GetPath("App") + "ScriptEditor" + Path.DirectorySeparatorChar + "FSE2.exe");
            }
        }

        public static string sRevisitBrowserExec
        {
            get
            {
                return FiddlerApplication.Prefs.GetStringPref("fiddler.config.path.browser", "iexplore.exe");
            }
        }

        public static string sRevisitBrowserArgs
        {
            get
            {
                return FiddlerApplication.Prefs.GetStringPref("fiddler.config.path.browserargs", String.Empty);
            }
        }

        private static string UserFolder
        {
            get
            {
                string sFolder = Environment.GetEnvironmentVariable("FIDDLER_USERDATA");
                if (String.IsNullOrEmpty(sFolder))
                {
                    sFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Fiddler2");
                }
                return sFolder.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            }
        }

        /// <summary>
        /// A folder (ending in a separator) or file the program uses; null for an unknown key.
        /// </summary>
        public static string GetPath(string sWhatPath)
        {
            char chSep = Path.DirectorySeparatorChar;
            string sApp = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(chSep) + chSep;
            switch (sWhatPath)
            {
                case "App": return sApp;
                case "Root": return UserFolder;
                case "Prefs": return UserFolder + "Prefs.xml";
                case "Scripts": return UserFolder + "Scripts" + chSep;
                case "CustomRules": return UserFolder + "Scripts" + chSep + "CustomRules.js";
                case "SampleRules": return sApp + "SampleRules.js";
                case "Captures": return UserFolder + "Captures" + chSep;
                case "Requests": return UserFolder + "Captures" + chSep + "Requests" + chSep;
                case "Responses": return UserFolder + "Captures" + chSep + "Responses" + chSep;
                case "TemplateResponses": return sApp + "ResponseTemplates" + chSep;
                case "Transcoders_User": return UserFolder + "ImportExport" + chSep;
                case "Transcoders_Machine": return sApp + "ImportExport" + chSep;
                case "FilterNowRulesXmlFile": return UserFolder + "FilterNowRules.xml";
                case "SafeTemp": return Path.GetTempPath();
                default: return null;
            }
        }

        /// <summary>
        /// The registry key (under HKCU) of the program's settings.
        /// </summary>
        public static string GetRegPath(string sWhatPath)
        {
            const string sRoot = @"Software\Microsoft\Fiddler2";
            return (sWhatPath == "Root") ? sRoot : sRoot + "\\" + sWhatPath;
        }

        /// <summary>
        /// The product site's redirector for a keyword, e.g. "Win8EL".
        /// </summary>
        public static string GetRedirUrl(string sKeyword)
        {
            return sRootUrl + "r/?" + Uri.EscapeDataString(sKeyword);
        }

        /// <summary>
        /// An address on the product site; "HelpContents" ends so that the version can be appended.
        /// </summary>
        public static string GetUrl(string sWhatUrl)
        {
            switch (sWhatUrl)
            {
                case "HelpContents": return sRootUrl + "help/?ver=";
                case "PrioritySupport": return sRootUrl + "support/";
                case "VerCheck": return sRootUrl + "updatecheck.asp?ver=";
                default: return sRootUrl + sWhatUrl;
            }
        }
    }
}
