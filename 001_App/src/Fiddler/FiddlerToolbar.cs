using System;
using System.Windows.Forms;

namespace Fiddler
{
    /// <summary>
    /// The main window's toolbar, shown and hidden by View > 显示工具栏 (pref fiddler.ui.toolbar.visible): Save
    /// (all sessions, as File > Save does) and WinConfig.
    /// </summary>
    internal class FiddlerToolbar : ToolStrip
    {
        internal FiddlerToolbar(frmViewer oViewer)
        {
            Dock = DockStyle.Top;
            GripStyle = ToolStripGripStyle.Hidden;
            ImageList = oViewer.imglToolbar;
            oViewer.tsFile_SaveSAZ = new ToolStripButton("保存", null, delegate { oViewer.SaveAll_miClick(); }) { ImageKey = "save" };
            Items.Add(oViewer.tsFile_SaveSAZ);
            Items.Add(new ToolStripButton("WinConfig", null, LaunchWinConfig) { ImageKey = "Win8" });
        }

        /// <summary>
        /// Starts the WinConfig tool, which lifts the AppContainer loopback restriction for Immersive apps.
        /// </summary>
        internal static void LaunchWinConfig(object sender, EventArgs e)
        {
            Utilities.RunExecutable("EnableLoopback.exe", string.Empty);
        }
    }
}
