/*
 * Checks the editor's View settings: the line-number toggle on the gutter, the font size keys and
 * dialog, and whether window bounds, font size and the last opened file come back after a restart.
 * The restart is simulated by running CONFIG's static initializer again, which must reload the
 * stored values.
 */
using System.Linq;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using FSE;
using QWhale.Editor;
using Xunit;

namespace FSE.Tests
{
    public class ViewTests : EditorTest
    {
        [Fact]
        public void LineNumbersToggle()
        {
            using (Editor ed = new Editor(Script("Rules.js", SampleRules)))
            {
                ed.Click("miViewLineNumbers");
                Assert.True(ed.Get<MenuItem>("miViewLineNumbers").Checked);
                // The toggle adds or removes only the LineNumbers flag, and the hover and
                // outlining icons stay on.
                Assert.Equal(GutterOptions.LineNumbers | GutterOptions.IconsHover | GutterOptions.IconsOutlining, ed.Edit.Gutter.Options);
                ed.Click("miViewLineNumbers");
                Assert.Equal(GutterOptions.IconsHover | GutterOptions.IconsOutlining, ed.Edit.Gutter.Options);
            }
        }

        [Fact]
        public void FontSizeKeysAndDialog()
        {
            using (Editor ed = new Editor(null))
            {
                // Ctrl with either plus key raises the size and Ctrl with minus lowers it; after
                // these three keys the size must be 10.
                ed.Key(Keys.Control | Keys.Add);
                ed.Key(Keys.Control | Keys.Oemplus);
                ed.Key(Keys.Control | Keys.Subtract);
                Assert.Equal(10f, ed.Box.Font.Size);
                // Thirty more raises reach the upper limits: 32 for the editor and 24 for the info
                // label.
                for (int i = 0; i < 30; i++) ed.Key(Keys.Control | Keys.Add);
                Assert.Equal(32f, ed.Edit.Font.Size);
                Assert.Equal(24f, ed.Get<Label>("lblInfo").Font.Size);
                Editor.Modal(() => ed.Click("miViewAdjustFont"), f =>
                {
                    // The dialog's size list is found as the list box that holds "14"; choosing it
                    // sets the editor's size directly.
                    Editor.All<ListBox>(f).First(l => l.Items.Contains("14")).SelectedItem = "14";
                    Editor.Press(f, "OK");
                });
                Assert.Equal(14f, ed.Edit.Font.Size);
                ed.Key(Keys.Control | Keys.D0);
                Assert.Equal(9f, ed.Edit.Font.Size);
            }
        }

        [Fact]
        public void WindowFontAndLastFileAreRestored()
        {
            string sJs = Script("Rules.js", SampleRules);
            using (Editor ed = new Editor(sJs))
            {
                // The bounds and one size step are changed, and they must be stored by the time
                // the editor is disposed.
                ed.Form.Bounds = new Rectangle(40, 30, 500, 400);
                ed.Key(Keys.Control | Keys.Add);
            }
            CONFIG.OpenScriptFilename = null;
            // The name is cleared before the initializer runs again, so a value that comes back
            // can only have come from the stored settings.
            typeof(CONFIG).TypeInitializer.Invoke(null, null);
            Assert.Equal(sJs, CONFIG.OpenScriptFilename);
            using (Editor ed = new Editor(CONFIG.OpenScriptFilename))
            {
                Assert.Equal(new Rectangle(40, 30, 500, 400), ed.Form.Bounds);
                Assert.Equal(9.25f, ed.Edit.Font.Size);
                Assert.Equal(SampleRules, ed.Box.Text);
            }
            // Once the file is deleted, a reload must not bring its name back.
            File.Delete(sJs);
            CONFIG.OpenScriptFilename = null;
            typeof(CONFIG).TypeInitializer.Invoke(null, null);
            Assert.Null(CONFIG.OpenScriptFilename);
        }
    }
}
