using System;
using System.Net;
using System.Windows.Forms;

namespace Fiddler
{
    /// <summary>
    /// Help > Check for Updates.
    /// </summary>
    public static class UpdateChecker
    {
        /// <summary>
        /// Asks the update address (pref fiddler.updatecheck.url, by default CONFIG.GetUrl("VerCheck"), followed by this
        /// version) for the newest version: the answer's first line is a version number, the rest its notes. Tells the
        /// user of a newer version; when oForceMessage is true, also that there is none, or why the check failed.
        /// </summary>
        public static void GetUpdatedVersionInfo(object oForceMessage)
        {
            bool bVerbose = true.Equals(oForceMessage);
            Version verMine = typeof(UpdateChecker).Assembly.GetName().Version;
            string sUrl = FiddlerApplication.Prefs.GetStringPref("fiddler.updatecheck.url", CONFIG.GetUrl("VerCheck")) + verMine;
            try
            {
                string sReply;
                using (WebClient oClient = new WebClient())
                {
                    sReply = oClient.DownloadString(sUrl).Trim();
                }
                string sLatest = Utilities.TrimAfter(sReply, '\n').Trim();
                if (new Version(sLatest) > verMine)
                {
                    FiddlerApplication.DoNotifyUser(string.Format("Version {0} is available; you have {1}.\n\n{2}", sLatest, verMine,
                        sReply.Substring(sLatest.Length).Trim()), "Update Available", MessageBoxIcon.Information);
                }
                else if (bVerbose)
                {
                    FiddlerApplication.DoNotifyUser(string.Format("You have the latest version ({0}); the newest is {1}.", verMine, sLatest),
                        "No Update Available", MessageBoxIcon.Information);
                }
            }
            catch (Exception eX)
            {
                if (bVerbose)
                {
                    FiddlerApplication.DoNotifyUser(string.Format("The update check at {0} failed: {1}", sUrl, eX.Message), "Update Check Failed", MessageBoxIcon.Warning);
                }
            }
        }
    }
}
