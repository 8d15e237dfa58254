/*
 * Exports Fiddler sessions as a Visual Studio WebTest file. The filename comes from the "Filename"
 * option or from a save prompt. Plugin classes are then found in a configurable folder, the user
 * picks some in a dialog, and those are loaded into a FiddlerWebTest built from the sessions
 * before it is saved. Errors are reported through Fiddler and give a false result.
 */
using System;
using System.Collections.Generic;
using Fiddler;
using System.Windows.Forms;

namespace Fiddler.WebTesting
{
    [ProfferFormat("Visual Studio WebTest",
 "XML WebTest file supported by Microsoft Visual Studio WebTest 2005+.")]
    public class VSTS2005 : ISessionExporter, IDisposable
    {
        private void EnsureVSTSAddons()
        {
        }

        public bool ExportSessions(string sFormat, Session[] oSessions, Dictionary<string, object> dictOptions, EventHandler<ProgressCallbackEventArgs> evtProgressNotifications)
        {
            // Any other format name returns false, so only the format offered in the attribute is
            // handled.
            if (sFormat != "Visual Studio WebTest") { return false; }

            string filename = null;

            if ((null != dictOptions) && dictOptions.ContainsKey("Filename"))
            {
                // A non-string value under "Filename" becomes null through the as cast, so the
                // user is asked for a filename instead.
                filename = dictOptions["Filename"] as string;
            }

            if (String.IsNullOrEmpty(filename))
            {
                // An empty result here, as when the prompt is cancelled, leads to the final false
                // return.
                filename = Utilities.ObtainSaveFilename("Export As " + sFormat, "Visual Studio WebTest (*.webtest)|*.webtest");
            }
            if (!String.IsNullOrEmpty(filename))
            {
                EnsureVSTSAddons();

                bool bShowPluginsSelector = true;
                try
                {
                    // The preference overrides the default folder, the user Transcoders path
                    // joined with VSWebTestPlugins.
                    string sPluginsFolder = FiddlerApplication.Prefs.GetStringPref("fiddler.config.path.webtestexport.plugins",
                        CONFIG.GetPath("Transcoders_User") + @"VSWebTestPlugins");
                    AssemblyHelper oAsmHelper = new AssemblyHelper(sPluginsFolder);
                    List<PluginClassReference> oAllPlugins = oAsmHelper.FindAvailablePlugins();

                    FiddlerWebTest test = new FiddlerWebTest(oSessions);

                    if (!bShowPluginsSelector)
                    {
                        test.LoadPlugins(oAllPlugins);
                        test.Save(filename, evtProgressNotifications);
                    }
                    else
                    {
                        using (frmSelectPlugins frmSP = new frmSelectPlugins(oAllPlugins))
                        {
                            if (DialogResult.OK == frmSP.ShowDialog())
                            {
                                test.LoadPlugins(frmSP.SelectedPlugins);
                                test.Save(filename, evtProgressNotifications);
                            }
                            else
                            {
                                // Cancelling the plugin dialog writes no file and reports failure.
                                return false;
                            }
                        }
                    }
                    
                    return true;
                }
                catch (Exception eX)
                {
                    // Errors from plugin discovery, building the test or saving are shown to the
                    // user rather than thrown to the caller.
                    FiddlerApplication.ReportException(eX, "Failed to save test");
                    return false;
                }
            }
            return false;
        }
        #region IDisposable Members

        public void Dispose()
        {
        }

        #endregion
    }
}
