using System;
using System.Windows.Forms;

namespace Fiddler
{
    /// <summary>
    /// Help > Send Feedback: the product site's feedback page, told this version and system.
    /// </summary>
    public static class FeedbackLauncher
    {
        public static void ShowBugReport()
        {
            Utilities.LaunchHyperlink(CONFIG.GetUrl("Feedback") + "?ver=" + Uri.EscapeDataString(Application.ProductVersion)
                + "&os=" + Uri.EscapeDataString(Environment.OSVersion.VersionString));
        }
    }
}
