/*
 * Drives the script editor's Edit menu by reflection: each test opens a scratch script, moves the
 * TextBox selection, clicks menu items and checks the enabled items, the text, the dirty flag, the
 * caret and the status bar.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace FSE.Tests
{
    public class EditTests : EditorTest
    {
        /// <summary>Opens the Edit menu and tells which of Undo, Redo, Cut, Copy are enabled.</summary>
        private static string EditMenu(Editor ed)
        {
            ed.Call("mnuEdit_Popup", ed.Get<MenuItem>("mnuEdit"), System.EventArgs.Empty);
            // Returns one digit per item in the order Undo, Redo, Cut, Copy; for example "0011"
            // means only Cut and Copy are enabled.
            return string.Concat(new[] { "miEditUndo", "miEditRedo", "miEditCut", "miEditCopy" }.Select(s => ed.Get<MenuItem>(s).Enabled ? "1" : "0"));
        }

        [Fact]
        public void EditMenuCutAndPaste()
        {
            using (Editor ed = new Editor(Script("Rules.js", "one two\n")))
            {
                // A freshly opened script has no selection and no history, so the test expects all
                // four items to be off.
                Assert.Equal("0000", EditMenu(ed));
                ed.Box.Select(0, 4);
                Assert.Equal("0011", EditMenu(ed));
                ed.Click("miEditCut");
                ed.Box.Select(3, 0);
                // Cut takes "one " (offsets 0 to 4) and leaves "two\n"; the caret at 3 sits after
                // "two", so pasting there gives "twoone \n".
                ed.Click("miEditPaste");
                Assert.Equal("twoone \n", ed.Box.Text);
                Assert.True(CONFIG.bDirty);
            }
        }

        [Fact]
        public void GotoLine()
        {
            using (Editor ed = new Editor(Script("Rules.js", "a\nbb\nccc\n")))
            {
                Editor.Modal(() => ed.Click("miEditGotoLine"), f => { Editor.All<NumericUpDown>(f).First().Value = 3; Editor.Press(f, "OK"); });
                Assert.Equal("5 3:1", ed.Box.SelectionStart + " " + ed.Get<StatusBarPanel>("sbpLocation").Text);
                Editor.Modal(() => ed.Click("miEditGotoLine"), f => { Editor.All<NumericUpDown>(f).First().Value = 2; Editor.Press(f, "Cancel"); });
                // Cancel must leave the caret where the previous jump put it.
                Assert.Equal(5, ed.Box.SelectionStart);
            }
        }
    }
}
