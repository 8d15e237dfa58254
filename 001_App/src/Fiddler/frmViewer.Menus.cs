/*
 * Menu and context-menu handlers of the main window. Most handlers record a telemetry event and
 * then either call an act... method or flip a checked item and store its new state in a
 * preference; popup handlers enable items from the current selection, session list and clipboard.
 * The recent-archives menu is rebuilt from m_SessionArchiveRecents on each popup, and picking an
 * entry goes through OpenRecentArchive. The open dialog either loads archives or, with its second
 * filter, repairs them: RepairArchive scans the raw bytes for ZIP local file headers, writes a new
 * archive on the desktop and loads it. The troubleshooting item runs a few checks and toggles
 * filter debug mode.
 */
using System;
using System.Net.NetworkInformation;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.IO;
using System.Drawing;
using System.Configuration;
using System.ComponentModel;
using System.Security.Permissions;
using System.Windows.Forms;
using System.Diagnostics;
using System.Reflection;

using Fiddler;
using Newtonsoft.Json;

using Microsoft.Win32;

using System.Net.Sockets;

using App.Interop;

namespace Fiddler
{
    public partial class frmViewer : System.Windows.Forms.Form
    {
        /// <summary>
        /// Does this regex.Match() match the specified string, or should substring-matching be used?
        /// </summary>
        /// <returns>True if the string matches the specified Regex or contains the specified text</returns>
        private bool MatchesText(string s, Regex regex, string matchThis, bool bCaseSensitive)
        {
            // A given regex takes priority and matchThis is then ignored. Without one, substring
            // search uses the current culture and ignores case unless bCaseSensitive is set.
            if (null != regex)
            {
                return regex.Match(s).Success;
            }
            else
            {
                // Otherwise, IndexOf substring is used
                return (-1 < s.IndexOf(matchThis, (bCaseSensitive ? StringComparison.CurrentCulture : StringComparison.CurrentCultureIgnoreCase)));
            }
        }

        #region Fiddler Menu Handlers

        private void ExitMenuItem_Click(object sender, System.EventArgs e)
        {
            FiddlerApplication.oTelemetry.TrackFeature("Configuration", "Menu.File", "Exit");
            this.actExit();
        }

        private void ClearRecentArchivesMenuItem_Click(object sender, EventArgs e)
        {
            FiddlerApplication.oTelemetry.TrackFeature("ShareTraffic", "Menu.File", "Recent.Clear");
            this.m_SessionArchiveRecents.ClearList();
        }

        private void DeleteOldArchivesMenuItem_Click(object sender, EventArgs e)
        {
            FiddlerApplication.oTelemetry.TrackFeature("ShareTraffic", "Menu.File", "Prune");
            this.m_SessionArchiveRecents.PruneList();
        }

        private void OnRecentItemSelect(object sender, EventArgs e)
        {
            // Menu labels show a shortened path, so the full path kept in Tag is put in the status
            // bar while the item is highlighted.
            string sPath = (sender as System.Windows.Forms.MenuItem).Tag as string;
            FiddlerApplication.UI.SetStatusText(sPath);
        }

        private void RecentArchivesMenu_Popup(object sender, EventArgs e)
        {
            // The items are cleared first, so a failure later on leaves the menu empty or partly
            // filled, and the empty catch reports nothing.
            try
            {
                // Clear the items list
                RecentArchivesMenu.MenuItems.Clear();

                // Ensure that the RecentSession cache has been read.
                this.m_SessionArchiveRecents.CreateRecentsList();

                string[] arrRecents = this.m_SessionArchiveRecents.GetRecentsArray();
                System.Windows.Forms.MenuItem[] miRecents;

                // Do we actually have recents?
                if (0 == arrRecents.Length)
                {
                    // With no recents, a single disabled "<None>" item is shown, and the Prune and
                    // Clear items are left out.
                    miRecents = new System.Windows.Forms.MenuItem[1];
                    miRecents[0] = new System.Windows.Forms.MenuItem("<None>");
                    miRecents[0].Enabled = false;
                }
                else
                {
                    miRecents = new System.Windows.Forms.MenuItem[3 + arrRecents.Length];// a BLANK item + Clear + PRUNE + n
                    // Recents fill slots 0 to n-1, and the three fixed items take the last three
                    // slots.
                    for (int i = 0; i < arrRecents.Length; i++)
                    {
                        if (null != arrRecents[i])
                        {
                            // Accelerators are the index in hex: item 10 is labelled "&a.", item
                            // 15 "&f.", so the first sixteen entries get one-key shortcuts. Tag
                            // keeps the full path for the click and select handlers.
                            miRecents[i] =
                                new System.Windows.Forms.MenuItem(String.Format("&{0:x}. {1}", i, Utilities.CompactPath(arrRecents[i], 48)));
                            miRecents[i].Tag = arrRecents[i];
                            miRecents[i].Select += new EventHandler(this.OnRecentItemSelect);
                            miRecents[i].Click += new EventHandler(this.OnRecentArchiveClick);
                        }
                    }
                    // The separator, Prune and Clear items are the form's own fields, reused on
                    // every popup.
                    miRecents[miRecents.Length - 3] = this.RecentArchivesSeparator;//"-"
                    miRecents[miRecents.Length - 2] = this.DeleteOldArchivesMenuItem;//Prune
                    miRecents[miRecents.Length - 1] = this.ClearRecentArchivesMenuItem;//Clear
                }
                RecentArchivesMenu.MenuItems.AddRange(miRecents);
            }
            catch (Exception)
            {
            }
        }

        internal void OpenRecentArchive(string sPath)
        {
            // Only a failed load goes further. A missing file then prompts for removal from the
            // list, while a failure on an existing file gets no more handling here.
            if (!this.actLoadSessionArchive(sPath))
            {
                if (!System.IO.File.Exists(sPath))
                {
                    // uh-oh. File missing...
                    if (System.Windows.Forms.DialogResult.Yes == MessageBox.Show(
                          "The specified file is not available. It may have been moved or deleted, or may be on an inaccessible drive.\n\nRemove this file from the Recent Archives list?",
                          "File not found", MessageBoxButtons.YesNo, MessageBoxIcon.Question))
                    {
                        this.m_SessionArchiveRecents.RemoveFromList(sPath);
                    }
                }
            }
        }

        private void LoadArchiveMenuItem_Click(object sender, System.EventArgs e)
        {
            FiddlerApplication.oTelemetry.TrackFeature("ShareTraffic", "Menu.File", "Load");
            ShowLoadArchiveDialog();
        }

        internal void ShowLoadArchiveDialog()
        {
            // Reset to the first filter each time, so choosing repair through the second filter
            // does not carry over to the next open.
            OpenArchiveDialog.FilterIndex = 1;
            if (DialogResult.OK == OpenArchiveDialog.ShowDialog(this))
            {
                // The chosen filter, not the file type, decides between loading and repairing.
                bool bRepair = (2 == OpenArchiveDialog.FilterIndex);
                if (bRepair)
                {
                    // Quiet mode skips the confirmation and repairs straight away.
                    if (!CONFIG.QuietMode)
                    {
                        if (DialogResult.OK != MessageBox.Show(this, "This procedure will attempt to recover data from a corrupt or incomplete Session Archive file. If successful, the repaired archive will be created on your desktop. Continue?", "Repair Archive", MessageBoxButtons.OKCancel, MessageBoxIcon.Information))
                        {
                            return;
                        }
                    }
                }
                // Each selected file is loaded or repaired in turn, and the results are not
                // collected.
                foreach (string FileName in OpenArchiveDialog.FileNames)
                {
                    if (bRepair)
                    {
                        this.RepairArchive(FileName);
                    }
                    else
                    {
                        this.actLoadSessionArchive(FileName);
                    }
                }
                try
                {
                    // The next open starts in the first file's folder with an empty name box; any
                    // failure here is ignored.
                    OpenArchiveDialog.InitialDirectory = Path.GetDirectoryName(OpenArchiveDialog.FileNames[0]);
                    OpenArchiveDialog.FileName = String.Empty;
                }
                catch { }
            }
        }

        /// <summary>
        /// Returns true only when at least one entry was recovered and the repaired copy then
        /// loaded.
        /// </summary>
        private bool RepairArchive(string sFilename)
        {
            ISAZWriter sWriter = null;
            try
            {
                // Files named .raz or .saz are treated as package containers, whose
                // [Content_Types].xml entry is skipped below.
                bool bSourceIsZipContainer = sFilename.OICEndsWithAny(".raz", ".saz");
                byte[] arrSourceBytes = File.ReadAllBytes(sFilename);

                // The scan starts at the first local file header signature anywhere in the file,
                // so bytes before it are passed over.
                int iCurrentPosition = Utilities.IndexOfSequence(new byte[] { 0x50, 0x4b, 0x03, 0x04 }, arrSourceBytes, 0);
                bool bDone = (0 > iCurrentPosition);
                int iRecovered = 0;

                // Ok, how about we try to repair...
                string sTemp =
                    Environment.GetFolderPath(Environment.SpecialFolder.Desktop) +
                    System.IO.Path.DirectorySeparatorChar +
                    System.IO.Path.GetFileNameWithoutExtension(sFilename) + "_REPAIRED" + Path.GetExtension(sFilename);
                // The output goes on the desktop as <name>_REPAIRED<ext>; EnsureUniqueFilename
                // adds "[1]", "[2]" and so on if that name is taken.
                sTemp = Utilities.EnsureUniqueFilename(sTemp);
                if (!bDone)
                {// Only create the output if there's data to write
                    // The writer is created only when a first header was found, so sWriter stays
                    // null for a file that has none.
                    sWriter = FiddlerApplication.oSAZProvider.CreateSAZ(sTemp);
                    sWriter.Comment = "Repaired Fiddler (v" + Application.ProductVersion + ") Session Archive.";
                }

                // Each pass handles the entry at iCurrentPosition, whose data is taken to run up
                // to the next header.
                while (!bDone)
                {
                    // Searching from iCurrentPosition + 4 skips the current signature itself.
                    int iNext = Utilities.IndexOfSequence(new byte[] { 0x50, 0x4b, 0x03, 0x04 }, arrSourceBytes, iCurrentPosition + 4);
                    if (iNext < 0)
                    {// Probably reached the final entry
                        // With no further local header, the last entry ends at the next 0x50 0x4b
                        // 0x01 0x02 sequence, or else at the end of the file, and the loop stops
                        // after this pass.
                        iNext = Utilities.IndexOfSequence(new byte[] { 0x50, 0x4b, 0x01, 0x02 }, arrSourceBytes, iCurrentPosition + 4);
                        if (iNext < 0)
                        {
                            iNext = arrSourceBytes.Length;
                        }
                        bDone = true;
                    }

                    // The archived ZIP filename is used to name each recovered file.
                    try
                    {
                        // Local File Header Entry size is fixed at 30 bytes
                        // Header Signature (0x03054b50) (4 bytes)
                        // Version needed to extract (minimum) [2 bytes]
                        // Compression Method: E.g., 0x08 is Deflate, 0x00 is Store (2 bytes)
                        int iCompressionMethod = arrSourceBytes[iCurrentPosition + 8] + (arrSourceBytes[iCurrentPosition + 9] << 8);

                        // General purpose bit flag: (2 bytes)
                        // Last mod file time [2bytes] 
                        // Last mod file date [2bytes]
                        // CRC [4bytes]
                        // Compressed Size [4 bytes]
                        // Uncompressed Size [4 bytes]
                        // File Name Length [2bytes]
                        int iFileNameLength = arrSourceBytes[iCurrentPosition + 26] + (arrSourceBytes[iCurrentPosition + 27] << 8);

                        // Extra Field Length [2 bytes]
                        int iExtraLength = arrSourceBytes[iCurrentPosition + 28] + (arrSourceBytes[iCurrentPosition + 29] << 8);

                        // Header fields are read little-endian, so a name length stored as bytes
                        // 0x0C 0x00 is 12. An entry without a name cannot be added, so it is
                        // rejected and logged.
                        if (1 > iFileNameLength)
                        {
                            throw new InvalidDataException(string.Format("Missing filename for Entry at 0x{0:x}", iCurrentPosition));
                        }

                        // The data is whatever lies between this header's name and extra field and
                        // the next header. For example, a header at 100 with a 12-byte name, no
                        // extra field and the next header at 242 leaves 242 - 100 - 12 - 0 - 30 =
                        // 100 bytes.
                        int iDataLength = iNext - iCurrentPosition - iFileNameLength - iExtraLength - 30;
                        if (iDataLength < 0)
                        {
                            throw new InvalidDataException(string.Format("Data length for Entry at 0x{0:x} was invalid: {1}", iCurrentPosition, iDataLength));
                        }

                        string sEntryFilename = System.Text.Encoding.UTF8.GetString(arrSourceBytes, iCurrentPosition + 30, iFileNameLength);
                        if (
                            // Skip entries whose names are not valid filenames, folders and package metadata.
                            Utilities.IsEmptyOrInvalidFilename(sEntryFilename) ||
                            sEntryFilename.EndsWith("/") ||
                            (bSourceIsZipContainer && sEntryFilename.OICContains("[Content_Types].xml"))
                            )
                        {
                            // Let's not mess around with Folder entries
                            iCurrentPosition = iNext;
                            // The position is advanced before continue because continue bypasses
                            // the update at the end of the loop. bDone was already set above, so
                            // skipping the final entry still ends the loop.
                            continue;
                        }

                        byte[] bEntryData = new byte[iDataLength];
                        // iNext - iDataLength equals iCurrentPosition + 30 + name length + extra
                        // length, the first byte after the header; in the example above, offset
                        // 142.
                        Buffer.BlockCopy(arrSourceBytes, iNext - iDataLength, bEntryData, 0, iDataLength);

                        // Per the spec, 0x08 is a DEFLATE'd file
                        if (0x08 == iCompressionMethod)
                        {
                            // Any other compression method is copied unchanged.
                            bEntryData = Utilities.DeflaterExpand(bEntryData);
                        }
                        // The delegate captures this pass's own bEntryData, so it writes the right
                        // bytes whenever the writer calls it.
                        sWriter.AddFile(sEntryFilename, delegate(Stream o)
                        {
                            o.Write(bEntryData, 0, bEntryData.Length);
                        });
                        iRecovered++;
                        SetStatusText(String.Format("Extracted {0} files from source...", iRecovered));
                    }
                    catch (Exception eX)
                    {
                        // A failed entry is logged with its offset, and the scan moves on to the
                        // next header.
                        FiddlerApplication.Log.LogFormat("Recovery of entry failed at 0x{0:x} failed: {1}", iCurrentPosition, ExceptionText.Describe(eX));
                    }
                    iCurrentPosition = iNext;
                }
                // Close the Writer
                if (null != sWriter)
                {
                    // The archive is completed even when nothing was recovered, and then deleted.
                    // A file with no header at all never got a writer, so it returns false without
                    // a message.
                    sWriter.CompleteArchive();
                    if (iRecovered > 0)
                    {
                        SetStatusText("Archive repaired. Loading repaired archive...");
                        // The result is that of loading the repaired copy.
                        return this.actLoadSessionArchive(sTemp);
                    }
                    else
                    {
                        FiddlerApplication.DoNotifyUser("Sorry, no files could be recovered from the damaged archive.", "Repair Failed");
                        try
                        {
                            File.Delete(sTemp);
                        }
                        catch { }
                    }
                }
            }
            catch (Exception eX)
            {
                // Failures outside a single entry, such as reading the source file, are reported
                // and give false.
                FiddlerApplication.ReportException(eX, "Repair Failed", "Unfortunately, the repair process was unsuccessful.");
            }
            return false;
        }

        private void NewViewerMenuItem_Click(object sender, EventArgs e)
        { // File->New->Viewer
            FiddlerApplication.oTelemetry.TrackFeature("TrafficInspection", "Menu.File", "NewViewer");

            // Starts another copy of this same executable with "-viewer".
            Utilities.RunExecutable(Assembly.GetExecutingAssembly().Location, "-viewer");
        }

        private void FileMenu_Popup(object sender, EventArgs e)
        {
            // Save is offered only when the list holds sessions, and the toolbar's save button,
            // when present, follows it.
            this.SaveMenu.Enabled = (0 < this.lvSessions.Items.Count);
            if (null != this.tsFile_SaveSAZ)
            {
                this.tsFile_SaveSAZ.Enabled = this.SaveMenu.Enabled;
            }
        }

        private void SaveMenu_Popup(object sender, EventArgs e)
        {
            // One chained assignment enables or disables all three together.
            this.SaveRequestsMenu.Enabled =
                this.SaveResponsesMenu.Enabled =
                this.SaveSelectedSessionsMenu.Enabled = (0 < this.lvSessions.SelectedItems.Count);
        }

        #region miClicks

        private void SaveAllSessionsMenuItem_Click(object sender, EventArgs e)
        {
            FiddlerApplication.oTelemetry.TrackFeature("TrafficInspection", "Menu.File", "Save.AllSessions");

            this.SaveAll_miClick();
        }

        private void miCaptureEnabled_Click(object sender, EventArgs e)
        {
            FiddlerApplication.oTelemetry.TrackFeatureValue("TrafficInspection", "Menu.File", "ToggleCapture", (miCaptureEnabled.Checked ? 1 : 0));

            this.actToggleCapture();
        }

        private void MinimizeToTrayMenuItem_Click(object sender, EventArgs e)
        {
            this.actMinimizeToTray();
        }
        #endregion miClicks

        #region Edit Menu

        private void RemoveMenu_Popup(object sender, EventArgs e)
        {
            this.RemoveSelectedSessionsMenuItem.Enabled =
                this.RemoveDeselectSessionsMenuItem.Enabled = (0 < this.lvSessions.SelectedCount);
        }

        private void EditMenu_Popup(object sender, EventArgs e)
        {
            // Clipboard queries can throw; an exception leaves the items not yet set as they were,
            // with no message.
            try
            {
                // Undelete needs a history list that still reports IsAlive.
                UndeleteMenuItem.Enabled = (null != m_SessionHistoryList && m_SessionHistoryList.IsAlive);
                MarkMenu.Enabled = (0 < lvSessions.SelectedCount);

                // Unlock is enabled only for exactly one selection, and its check shows whether
                // that session carries the "x-Unlocked" flag.
                UnlockEditMenuItem.Enabled = (1 == lvSessions.SelectedCount);
                if (UnlockEditMenuItem.Enabled)
                {
                    Session o = GetFirstSelectedSession();
                    UnlockEditMenuItem.Checked = o.oFlags.ContainsKey("x-Unlocked");
                }

                // Paste is offered for text, a file list or an image, the same kinds
                // actPasteAsSessions handles.
                PasteToSessionMenuItem.Enabled = (System.Windows.Forms.Clipboard.ContainsText() ||
                                        System.Windows.Forms.Clipboard.ContainsFileDropList() ||
                                        System.Windows.Forms.Clipboard.ContainsImage());
            }
            catch (Exception) { }
        }

        private void UndeleteMenuItem_Click(object sender, EventArgs e)
        {
            FiddlerApplication.oTelemetry.TrackFeature("TrafficInspection", "Menu.Edit", "Undelete");
            this.UndeleteSelectedSessions();
        }

        private void SelectAllMenuItem_Click(object sender, EventArgs e)
        {
            FiddlerApplication.oTelemetry.TrackFeature("TrafficInspection", "Menu.Edit", "SelectAll");
            this.actSelectAll();
        }

        private void PasteToSessionMenuItem_Click(object sender, EventArgs e)
        {
            FiddlerApplication.oTelemetry.TrackFeature("Clipboard", "Menu.Edit", "Paste");
            this.actPasteAsSessions();
        }

        public void actPasteAsSessions()
        {
            try
            {
                // The clipboard is checked in a fixed order, files, then image, then text, so a
                // clipboard holding both files and text pastes only the files. Any exception is
                // swallowed.
                if (System.Windows.Forms.Clipboard.ContainsFileDropList()) { PasteFiles(); return; }
                else if (System.Windows.Forms.Clipboard.ContainsImage()) { PasteImage(); return; }
                else { PasteText(); return; }
            }
            catch (Exception) { }
        }

        private void UnlockEditMenuItem_Click(object sender, EventArgs e)
        {
            FiddlerApplication.oTelemetry.TrackFeature("TrafficInspection", "Menu.Edit", "Unlock");

            this.ToggleUnlock();
        }

        private void CustomRulesMenuItem_Click(object sender, EventArgs e)
        {
            FiddlerApplication.oTelemetry.TrackFeature("FiddlerScript", "Menu.Rules", "Customize");

            try
            {
                // With this preference on (default true) and no user script yet, the script is
                // created on first use by copying the sample.
                if (FiddlerApplication.Prefs.GetBoolPref("fiddler.script.delaycreate", true))
                {
                    if (!File.Exists(CONFIG.GetPath("CustomRules")))
                    {
                        FiddlerApplication.Log.LogFormat("Generating user's script file; copying '{0}' to '{1}'.", CONFIG.GetPath("SampleRules"), CONFIG.GetPath("CustomRules"));
                        // The Scripts folder is created first so the copy has somewhere to go.
                        Directory.CreateDirectory(CONFIG.GetPath("Scripts"));
                        File.Copy(CONFIG.GetPath("SampleRules"), CONFIG.GetPath("CustomRules"));
                    }
                }

                // Quoted so that a path with spaces reaches the editor as one argument.
                string sArgs = "\"" + CONFIG.GetPath("CustomRules") + "\"";

                // The using disposes only the Process object; the editor keeps running.
                using (Process.Start(CONFIG.JSEditor, sArgs)) { }
            }
            catch (Exception eX)
            {
                // Any failure above, including the folder creation or the copy, ends in this
                // prompt; Yes opens the options with "Tools" passed.
                DialogResult resp = MessageBox.Show(
                        "Failed to launch the editor for FiddlerScript.\nJSEditor: " + CONFIG.JSEditor +
                        "\n\n" + eX.Message + "\n\n" + "Would you like to configure the FiddlerScript Editor?",
                        "Editor Cannot Start", MessageBoxButtons.YesNo, MessageBoxIcon.Error);

                if (DialogResult.Yes == resp)
                {
                    actShowOptions("Tools");
                }
            }
        }

        private void OnBreakpointModeClick(object sender, EventArgs e)
        {
            // Shared by the three breakpoint-mode items, which behave as one radio group; a sender
            // that is not a MenuItem is ignored.
            System.Windows.Forms.MenuItem oMI = sender as MenuItem;
            if (null == oMI)
            {
                return;
            }

            // Turn off all options
            this.AutoBreakpointsDisabledMenuItem.Checked = false;
            miRulesBreakAtRequest.Checked = false;
            miRulesBreakAtResponse.Checked = false;

            // Set the one that the user chose
            oMI.Checked = true;
            this.ApplyBreakpointMode();
        }

        private void ApplyBreakpointMode()
        {
            // Request mode wins if both items are checked. Each branch writes both preferences, so
            // at most one of them is true.
            if (this.miRulesBreakAtRequest.Checked)
            {
                this.sbpBreakpoints.Icon = imglSessionIcons.Images[1]._ToIcon();
                this.sbpBreakpoints.Style = StatusBarPanelStyle.Text;
                FiddlerApplication.Prefs.SetBoolPref("fiddler.ui.ephemeral.rules.breakonrequest", true);
                FiddlerApplication.Prefs.SetBoolPref("fiddler.ui.ephemeral.rules.breakonresponse", false);
                return;
            }

            if (this.miRulesBreakAtResponse.Checked)
            {
                this.sbpBreakpoints.Icon = imglSessionIcons.Images[3]._ToIcon();
                this.sbpBreakpoints.Style = StatusBarPanelStyle.Text;
                FiddlerApplication.Prefs.SetBoolPref("fiddler.ui.ephemeral.rules.breakonrequest", false);
                FiddlerApplication.Prefs.SetBoolPref("fiddler.ui.ephemeral.rules.breakonresponse", true);
                return;
            }

            // With neither mode on, the panel switches to owner drawing and both preferences are
            // cleared.
            this.sbpBreakpoints.Style = StatusBarPanelStyle.OwnerDraw;
            FiddlerApplication.Prefs.SetBoolPref("fiddler.ui.ephemeral.rules.breakonrequest", false);
            FiddlerApplication.Prefs.SetBoolPref("fiddler.ui.ephemeral.rules.breakonresponse", false);
        }

        private void miRulesIgnoreConnects_Click(object sender, EventArgs e)
        {
            // The toggle handlers below share one pattern: the telemetry value is the check state
            // before the click, then the check flips and the new state is stored in a preference.
            FiddlerApplication.oTelemetry.TrackFeatureValue("FilterTraffic", "Menu.Rules", "HideCONNECTRequsts", (miRulesIgnoreConnects.Checked ? 1 : 0));
            miRulesIgnoreConnects.Checked = !miRulesIgnoreConnects.Checked;
            FiddlerApplication.Prefs.SetBoolPref("fiddler.ui.rules.hideconnects", miRulesIgnoreConnects.Checked);
        }

        private void IgnoreImagesMenuItem_Click(object sender, System.EventArgs e)
        {
            FiddlerApplication.oTelemetry.TrackFeatureValue("Breakpoints", "Menu.Rules", "IgnoreImages", (IgnoreImagesMenuItem.Checked ? 1 : 0));
            IgnoreImagesMenuItem.Checked = !IgnoreImagesMenuItem.Checked;
            // This item's check is the inverse of CONFIG.bBreakOnImages: checked means images do
            // not break.
            CONFIG.bBreakOnImages = !IgnoreImagesMenuItem.Checked;
        }
        private void miRulesRemoveEncoding_Click(object sender, System.EventArgs e)
        {
            FiddlerApplication.oTelemetry.TrackFeatureValue("InspectTraffic", "Menu.Rules", "RemoveEncodings", (miRulesRemoveEncoding.Checked ? 1 : 0));
            miRulesRemoveEncoding.Checked = !miRulesRemoveEncoding.Checked;
            FiddlerApplication.Prefs.SetBoolPref("fiddler.ui.rules.removeencoding", miRulesRemoveEncoding.Checked);
        }

        private void miManipulateRequireProxyAuth_Click(object sender, System.EventArgs e)
        {
            miManipulateRequireProxyAuth.Checked = !miManipulateRequireProxyAuth.Checked;
            FiddlerApplication.Prefs.SetBoolPref("fiddler.ui.ephemeral.rules.requireproxyauth", miManipulateRequireProxyAuth.Checked);
        }

        private void miManipulateGZIP_Click(object sender, System.EventArgs e)
        {
            FiddlerApplication.oTelemetry.TrackFeatureValue("ModifyTraffic", "Menu.Rules", "ApplyGZIPEncoding", (miManipulateGZIP.Checked ? 1 : 0));
            miManipulateGZIP.Checked = !miManipulateGZIP.Checked;
            FiddlerApplication.Prefs.SetBoolPref("fiddler.ui.ephemeral.rules.forcegzip", miManipulateGZIP.Checked);
        }
        private void miManipulateIgnoreImages_Click(object sender, System.EventArgs e)
        {
            FiddlerApplication.oTelemetry.TrackFeatureValue("FilterTraffic", "Menu.Rules", "HideImageRequests", (miManipulateIgnoreImages.Checked ? 1 : 0));
            miManipulateIgnoreImages.Checked = !miManipulateIgnoreImages.Checked;
            FiddlerApplication.Prefs.SetBoolPref("fiddler.ui.rules.hideimages", miManipulateIgnoreImages.Checked);
        }

        #endregion Edit menu

        #region Tools menu

        private void mnuTools_Popup(object sender, System.EventArgs e)
        {
            // Comparing needs exactly two selected sessions.
            this.CompareTextMenuItem.Enabled = (2 == lvSessions.SelectedCount);
        }

        private void OptionsMenuItem_Click(object sender, System.EventArgs e)
        {
            FiddlerApplication.oTelemetry.TrackFeature("Configuration", "Menu.Tools", "Options");

            this.actShowOptions();
        }

        private void TextWizardMenuItem_Click(object sender, System.EventArgs e)
        {
            // The wizard opens with no preset input.
            this.actShowTextWizard(null);
        }

        public void actShowTextWizard(string sDefaultInput)
        {
            frmTextWizard TW = new frmTextWizard(sDefaultInput);
            // The wizard opens modeless, owned by this window, 100 pixels right of and below its
            // top-left corner.
            TW.Left = this.Left + 100;
            TW.Top = this.Top + 100;
            TW.Show(this);
        }

        private void WinInetOptionsMenuItem_Click(object sender, System.EventArgs e)
        {
            this.actLaunchIEProxy();
        }

        private void ClearWinInetCacheMenuItem_Click(object sender, System.EventArgs e)
        {
            actClearWinINETCache();
        }

        private void ClearWinInetCookiesMenuItem_Click(object sender, System.EventArgs e)
        {
            actClearWinINETCookies();
        }

        private void FindSessionMenuItem_Click(object sender, System.EventArgs e)
        {
            FiddlerApplication.oTelemetry.TrackFeature("InspectTraffic", "Menu.Edit", "Find");

            actDoFind();
        }
        #endregion Tools menu

        #region View menu

        private void ShowToolbarMenuItem_Click(object sender, EventArgs e)
        {
            FiddlerApplication.oTelemetry.TrackFeatureValue("Configuration", "Menu.View", "ShowToolbar", (ShowToolbarMenuItem.Checked ? 1 : 0));
            ShowToolbarMenuItem.Checked = !ShowToolbarMenuItem.Checked;
            FiddlerApplication.Prefs.SetBoolPref("fiddler.ui.toolbar.visible", ShowToolbarMenuItem.Checked);
        }

        private void AutoScrollSessionListMenuItem_Click(object sender, EventArgs e)
        {
            FiddlerApplication.oTelemetry.TrackFeatureValue("Configuration", "Menu.View", "AutoScroll", (AutoScrollSessionListMenuItem.Checked ? 1 : 0));
            // The current check state is passed on as it is; it is not flipped here.
            SmoothAutoScrollLists(AutoScrollSessionListMenuItem.Checked);
        }

        private void OnViewLayoutClick(object sender, EventArgs e)
        {
            MenuItem lClickedMenuItem = sender as MenuItem;
            if (null == lClickedMenuItem)
            {
                return;
            }

            // Clicking the layout that is already checked does nothing. miViewStacked maps to 1,
            // miViewWide to 2, and any other layout item to 0.
            if (!lClickedMenuItem.Checked)
            {
                int iLayout = 0;
                if (sender == miViewStacked)
                {
                    iLayout = 1;
                }
                else if (sender == miViewWide)
                {
                    iLayout = 2;
                }
                OrientScreenLayout(iLayout);
            }
        }

        private void RefreshMenuItem_Click(object sender, EventArgs e)
        {
            actRefreshUI();

            // After the general refresh, only the rows of the selected sessions are redrawn.
            foreach (Session oS in FiddlerApplication.UI.GetSelectedSessions())
            {
                UpdateSessionViewItem_VerifiedID(oS, oS.ViewItem);
            }
        }

        internal bool RefreshIfUnderLimit()
        {
            // Strictly below the limit: with the default 500, a list of 500 sessions is not
            // refreshed and false is returned.
            if (this.lvSessions.TotalItemCount() < FiddlerApplication.Prefs.GetInt32Pref("fiddler.ui.AutoRefreshItemCountLimit", 500))
            {
                this.RefreshAllSessions();
                return true;
            }
            return false;
        }

        internal bool RefreshAllIfUnderLimit()
        {
            // Unlike RefreshIfUnderLimit, a count equal to the limit still refreshes, and the rows
            // go through SessionListView.UpdateSessionViewItem.
            if (this.lvSessions.TotalItemCount() > FiddlerApplication.Prefs.GetInt32Pref("fiddler.ui.AutoRefreshItemCountLimit", 500))
            {
                return false;
            }

            foreach (var oS in FiddlerApplication.UI.GetAllSessions())
            {
                SessionListView.UpdateSessionViewItem(oS, oS.ViewItem);
            }
            return true;
        }

        internal void RefreshAllSessions()
        {
            // Every session's row is redrawn, whatever the count.
            foreach (Session oS in FiddlerApplication.UI.GetAllSessions())
            {
                UpdateSessionViewItem_VerifiedID(oS, oS.ViewItem);
            }
        }

        private void StatisticsMenuItem_Click(object sender, EventArgs e)
        {
            FiddlerApplication.oTelemetry.TrackFeature("InspectTraffic", "Menu.View", "Satistics");

            // The tab page is put back first if it had been removed, so the selection has a page
            // to show.
            if (!this.tabsViews.Contains(pageStatistics))
            {
                this.tabsViews.Controls.Add(this.pageStatistics);
            }
            this.tabsViews.SelectedTab = pageStatistics;
        }

        private void InspectorMenuItem_Click(object sender, EventArgs e)
        {
            FiddlerApplication.oTelemetry.TrackFeature("InspectTraffic", "Menu.View", "Inspectors");

            if (!this.tabsViews.Contains(pageInspector))
            {
                this.tabsViews.Controls.Add(this.pageInspector);
            }
            this.tabsViews.SelectedTab = pageInspector;
        }

        private void ComposerMenuItem_Click(object sender, EventArgs e)
        {
            FiddlerApplication.oTelemetry.TrackFeature("InspectTraffic", "Menu.View", "Composer");

            UIComposer.LaunchComposeUI();
        }

        private void SessionListFormatMenuItem_Click(object sender, System.EventArgs e)
        {
            actToggleSquish();
        }

        private void AlwaysOnTopMenuItem_Click(object sender, EventArgs e)
        {
            // Only the preference is written, set to the opposite of the current check; the check
            // itself is not changed here.
            FiddlerApplication.Prefs.SetBoolPref("fiddler.ui.stayontop", !AlwaysOnTopMenuItem.Checked);
        }


        #endregion View menu

        #region Help menu

        private void ForumMenuItem_Click(object sender, EventArgs e)
        {
            FiddlerApplication.oTelemetry.TrackFeature("Help", "Menu.Help", "Forums");

            // This address is fixed here rather than read from CONFIG.
            Utilities.LaunchHyperlink(@"https://forums.vendor.example/fiddler");
        }

        private void GetPrioritySupportMenuItem_Click(object sender, EventArgs e)
        {
            FiddlerApplication.oTelemetry.TrackFeature("Help", "Menu.Help", "Support");

            Utilities.LaunchHyperlink(CONFIG.GetUrl("PrioritySupport"));
        }

        private void SendFeedbackMenuItem_Click(object sender, EventArgs e)
        {
            FiddlerApplication.oTelemetry.TrackFeature("Help", "Menu.Help", "Feedback");

            FeedbackLauncher.ShowBugReport();
        }

        private void AboutMenuItem_Click(object sender, EventArgs e)
        {
            FiddlerApplication.oTelemetry.TrackFeature("Other", "Menu.Help", "About");

            frmAbout.ShowAboutBox();
        }

        private void TroubleshootingMenuItem_Click(object sender, System.EventArgs e)
        {
            FiddlerApplication.oTelemetry.TrackFeature("Help", "Menu.Help", "Troubleshoot");

            // The check flips first, so the checks below run only when the mode is being turned
            // on.
            TroubleshootingMenuItem.Checked = !TroubleshootingMenuItem.Checked;
            if (TroubleshootingMenuItem.Checked)
            {
                // At most one problem notice is shown, checked in this order: viewer mode, not
                // attached as system proxy, then another process on the listen port.
                if (FiddlerApplication.IsViewerMode)
                {
                    FiddlerApplication.DoNotifyUser("Fiddler is running in View-Only mode, used for viewing traffic captures only. Open a default instance of Fiddler to capture traffic.", "Problem Detected", MessageBoxIcon.Information);
                }
                else if (!FiddlerApplication.oProxy.IsAttached)
                {
                    FiddlerApplication.DoNotifyUser("Fiddler is not currently registered as the system proxy. Please check the 'Capture Traffic' item on the File menu.", "Problem Detected", MessageBoxIcon.Information);
                }
                else
                {
                    // Check whether some other process is listening on the specific IP and Port assigned to us
                    string sProcessNameOrId = PortOwnerLookup.GetPortOwners(CONFIG.ListenPort);
                    // An owner string ending in ":" plus this process's id is taken to be this
                    // process; with id 4321, a result ending in ":4321" gives no warning.
                    if (!string.IsNullOrEmpty(sProcessNameOrId) && !sProcessNameOrId.EndsWith(":" + Process.GetCurrentProcess().Id))
                    {
                        FiddlerApplication.DoNotifyUser(
                            string.Format("Fiddler's configured Listen Port ({0}) is also in use (for at least some IP addresses) by a different process ('{1}').\n\nThis problem may cause some traffic to be missed.",
                            CONFIG.ListenPort, sProcessNameOrId), "Problem Detected", MessageBoxIcon.Information);
                    }
                }

                // Cancel turns the mode back off; OK starts the troubleshooter unless in viewer
                // mode.
                if (DialogResult.Cancel == MessageBox.Show(
                    "Filter troubleshooting is now enabled.\n\n" +
                    "Contoso Fiddler will show all sessions that Filters would otherwise hide, using a 'strikethrough' font. The Comments column for each filtered session will " +
                    "show which Filter was responsible for hiding the traffic to allow you to adjust your filters accordingly.\n\n" +
                    "For more information, see " + CONFIG.GetRedirUrl("Filters"), "Troubleshooting Mode", MessageBoxButtons.OKCancel, MessageBoxIcon.Information))
                {
                    TroubleshootingMenuItem.Checked = false;
                }
                else if (!FiddlerApplication.IsViewerMode)
                {
                    StartTroubleshooter();
                }
            }
            // Written in every case, so turning the item off also clears the preference.
            FiddlerApplication.Prefs.SetBoolPref("fiddler.filters.ephemeral.debugmode", TroubleshootingMenuItem.Checked);
        }

        private void StartTroubleshooter()
        {
            try
            {
                // The page address is built from CONFIG.sMyDomain over plain http.
                string sWebURI = "http://" + CONFIG.sMyDomain + "/troubleshooter.cgi";

                try
                {
                    // Both tasks run on background threads so they do not keep the process alive
                    // at exit. A failure to start them is ignored, and the page is opened
                    // regardless.
                    new Thread(this.LogTroubleshootingInfo) { IsBackground = true }.Start();
                    new Thread(new ThreadStart(FiddlerApplication.Log.CollectAndUpload)) { IsBackground = true }.Start();
                }
                catch { }

                Utilities.LaunchHyperlink(sWebURI);
            }
            catch (Exception eX)
            {
                FiddlerApplication.ReportException(eX);
            }
        }

        private void HttpReferenceMenuItem_Click(object sender, EventArgs e)
        {
            FiddlerApplication.oTelemetry.TrackFeature("Help", "Menu.Help", "HttpReference");

            Utilities.LaunchHyperlink(CONFIG.GetRedirUrl("HTTPREFERENCE"));
        }

        private void CheckForUpdatesMenuItem_Click(object sender, EventArgs e)
        {
            FiddlerApplication.oTelemetry.TrackFeature("Configuration", "Menu.About", "CheckForUpdate");
            // Runs on the thread pool with the state true, so the menu click does not block.
            ThreadPool.QueueUserWorkItem(new WaitCallback(UpdateChecker.GetUpdatedVersionInfo), true);
        }

        internal void ShowHelpContents()
        {
            // The running version is appended to the help address.
            Utilities.LaunchHyperlink(CONFIG.GetUrl("HelpContents") + Application.ProductVersion);
        }

        private void HelpMenuItem_Click(object sender, EventArgs e)
        {
            FiddlerApplication.oTelemetry.TrackFeature("Help", "Menu.Help", "Help");
            this.ShowHelpContents();
        }

        private void GetFiddlerBookMenuItem_Click(object sender, EventArgs e)
        {
            Utilities.LaunchHyperlink(CONFIG.GetRedirUrl("FiddlerBook"));
        }
        #endregion

        #endregion Fiddler Menu Handlers

        private void InspectorPropertiesMenuItem_Click(object sender, System.EventArgs e)
        { // Inspector context menu: Properties
            FiddlerApplication.oTelemetry.TrackFeature("InspectTraffic", "Inspectors.ContextMenu", "ShowProperties");

            // Acts only when the menu was opened over a tab control; the selected page's Tag holds
            // its Inspector2.
            if (null != InspectorContextMenu.SourceControl)
            {
                if (InspectorContextMenu.SourceControl is TabControl)
                {
                    TabPage page = ((TabControl)InspectorContextMenu.SourceControl).SelectedTab;
                    if ((null != page) && (null != page.Tag))
                    {
                        ((Inspector2)page.Tag).ShowAboutBox();
                    }
                }
            }
        }

        private void CopyToImageMenuItem_Click(object sender, System.EventArgs e)
        {
            FiddlerApplication.oTelemetry.TrackFeature("InspectTraffic", "Inspectors.ContextMenu", "ShowProperties");

            try {
                // Same lookup as the properties item, but failures while copying are reported
                // instead of left to propagate.
                if (null != InspectorContextMenu.SourceControl)
                {
                    if (InspectorContextMenu.SourceControl is TabControl)
                    {
                        TabPage page = ((TabControl)InspectorContextMenu.SourceControl).SelectedTab;
                        if ((null != page) && (null != page.Tag))
                        {
                            ((Inspector2)page.Tag).CopyAsImage(page);
                        }
                    }
                }
            } catch (Exception eX) {

                FiddlerApplication.ReportException(eX);
            }
        }

        private void HideInspectorMenuItem_Click(object sender, System.EventArgs e)
        {
            FiddlerApplication.oTelemetry.TrackFeature("InspectTraffic", "Inspectors.ContextMenu", "Hide");

            if (null != InspectorContextMenu.SourceControl)
            {
                if (InspectorContextMenu.SourceControl is TabControl)
                {
                    TabPage oTabPage = ((TabControl)InspectorContextMenu.SourceControl).SelectedTab;
                    if ((null != oTabPage) && (null != oTabPage.Tag))
                    {
                        // Holding Ctrl removes every other tab of that control for this run only,
                        // with no preference written. A plain click asks for confirmation, then
                        // hides this inspector type for good.
                        if ((Control.ModifierKeys & Keys.Control) == Keys.Control)
                        {
                            TabControl oTabControl = InspectorContextMenu.SourceControl as TabControl;
                            foreach (TabPage remove in oTabControl.TabPages)
                            {
                                if (oTabPage != remove)
                                {
                                    oTabControl.TabPages.Remove(remove);
                                }
                            }
                        }
                        else
                        {
                            string sTypenameToRemove = ((Inspector2)oTabPage.Tag).GetType().FullName;

                            // Are you sure you want to do this?
                            if (DialogResult.Yes == MessageBox.Show(String.Format("Are you sure you want to permanently remove the {0} Inspector?\n\n(To restore it later, use about:config)", sTypenameToRemove), "Confirm Removal", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2))
                            {
                                // The full type name is appended after a ';'; from an empty list
                                // this gives ";" followed by the name.
                                FiddlerApplication.Prefs.SetStringPref("fiddler.inspectors.hidelist", FiddlerApplication.Prefs.GetStringPref("fiddler.inspectors.hidelist", String.Empty) + ";" + sTypenameToRemove);
                                ((TabControl)InspectorContextMenu.SourceControl).TabPages.Remove(oTabPage);
                            }
                        }
                    }
                }
            }
        }

        private void AverageMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                // lastContextPoint is treated as a screen point and converted to list coordinates
                // to find the column under the right-click.
                int sci = lvSessions.GetSubItemIndexFromPoint(this.lvSessions.PointToClient(lastContextPoint));

                // Can't SUM the first column...
                if (1 > sci)
                {
                    return;
                }

                // With no selection there is nothing to average, and returning here also avoids
                // dividing by zero.
                int iCount = this.lvSessions.SelectedItems.Count;
                if (1 > iCount)
                {
                    return;
                }

                double dblSum = 0.0;

                foreach (ListViewItem lvi in this.lvSessions.SelectedItems)
                {
                    double dblValue = 0.0;
                    // A cell that does not parse adds 0 but still counts: values "10", "20" and
                    // "n/a" give a sum of 30, a count of 3 and an average of 10.
                    double.TryParse(lvi.SubItems[sci].Text, out dblValue);
                    dblSum += dblValue;
                }

                double dblAverage = dblSum / iCount;

                // Sum and average use "#,#.####", which gives group separators and up to four
                // decimals; a value of exactly zero shows as empty text.
                MessageBox.Show(String.Format("Count:\t{0}\nSum:\t{1:#,#.####}\nAverage:\t{2:#,#.####}\n",
                    iCount,
                    dblSum,
                    dblAverage),
                    String.Format("Analysis of '{0}'", this.lvSessions.Columns[sci].Text));

            }
            catch (Exception eX)
            {
                FiddlerApplication.ReportException(eX, "Math is Hard");
            }
        }

        private void miSessionInspect_Click(object sender, EventArgs e)
        {
            FiddlerApplication.oTelemetry.TrackFeature("InspectTraffic", "SessionsList.ContextMenu", "InspectInNewWindow");

            actInspectInNewWindow();
        }
    }
}
