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
            return string.Concat(new[] { "miEditUndo", "miEditRedo", "miEditCut", "miEditCopy" }.Select(s => ed.Get<MenuItem>(s).Enabled ? "1" : "0"));
        }

        [Fact]
        public void UndoAndRedo()
        {
            using (Editor ed = new Editor(Script("Rules.js", "a\n")))
            {
                Assert.Equal("0000", EditMenu(ed));
                ed.Box.SelectedText = "b";
                ed.Box.SelectedText = "c";
                CONFIG.bDirty = false;
                ed.Click("miEditUndo");
                Assert.Equal("ba\n", ed.Box.Text);
                Assert.True(CONFIG.bDirty);
                ed.Click("miEditUndo");
                Assert.Equal("a\n0100", ed.Box.Text + EditMenu(ed));
                ed.Click("miEditRedo");
                ed.Click("miEditRedo");
                Assert.Equal("bca\n", ed.Box.Text);
                ed.Click("miEditUndo");
                ed.Box.SelectedText = "x";
                Assert.Equal("1000", EditMenu(ed));
            }
        }

        [Fact]
        public void CutCopyPaste()
        {
            using (Editor ed = new Editor(Script("Rules.js", "one two\n")))
            {
                ed.Box.Select(4, 3);
                Assert.Equal("0011", EditMenu(ed));
                ed.Click("miEditCopy");
                Assert.Equal("two", Clipboard.GetText());
                ed.Box.Select(0, 4);
                ed.Click("miEditCut");
                Assert.Equal("two\none ", ed.Box.Text + Clipboard.GetText());
                ed.Box.Select(3, 0);
                ed.Click("miEditPaste");
                Assert.Equal("twoone \n", ed.Box.Text);
            }
        }

        [Fact]
        public void FindSelectsTheNextMatch()
        {
            using (Editor ed = new Editor(Script("Rules.js", "var a;\nvar b;\n")))
            {
                ed.Click("miEditFind");
                Form dlg = ed.Form.OwnedForms[0];
                Editor.All<TextBox>(dlg).First().Text = "VAR";
                Editor.Press(dlg, "Find Next");
                Editor.Press(dlg, "Find Next");
                Assert.Equal("7 3 2:1", ed.Box.SelectionStart + " " + ed.Box.SelectionLength + " " + ed.Get<StatusBarPanel>("sbpLocation").Text);
                Editor.Press(dlg, "Find Next");
                Assert.Equal(0, ed.Box.SelectionStart);
                Editor.All<TextBox>(dlg).First().Text = "nothing";
                Editor.Press(dlg, "Find Next");
                Assert.Equal(0, ed.Box.SelectionStart);
                dlg.Close();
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
                Assert.Equal(5, ed.Box.SelectionStart);
            }
        }
    }
}
