/*
 * Drives the script editor through its File menu and its close path, checking that opening sets
 * the script language and the menus that depend on it, that saving writes the text and clears
 * CONFIG.bDirty, and that closing with unsaved edits prompts. Editor.Modal pairs a click with a
 * handler for the dialog that the click raises. CONFIG is static, so its dirty flag and file names
 * carry from one step to the next.
 */
using System.IO;
using System.Windows.Forms;
using FSE;
using Xunit;

namespace FSE.Tests
{
    public class FileTests : EditorTest
    {
        [Fact]
        public void OpenPicksTheLanguageFromTheExtension()
        {
            // The .txt file has no script extension, so opening it must leave the language unset.
            string sJs = Script("Rules.js", SampleRules), sCs = Script("Rules.cs", CSharpRules), sTxt = Script("notes.txt", "x");
            using (Editor ed = new Editor(null, Dir))
            {
                Editor.Modal(() => ed.Click("miFileOpen"), Editor.FileDialog(sJs, "Open"));
                Assert.Equal(Fiddler.ScriptLanguage.JScript, ed.Form.ScriptLanguage);
                Assert.Equal(SampleRules, ed.Box.Text);
                Assert.True(ed.Get<MenuItem>("mnuInsert").Enabled && ed.Get<MenuItem>("miGoOnExecAction").Enabled);
                Editor.Modal(() => ed.Click("miFileOpen"), Editor.FileDialog(sCs, "Open"));
                Assert.Equal(Fiddler.ScriptLanguage.CSharp, ed.Form.ScriptLanguage);
                Assert.Equal(CSharpRules, ed.Box.Text);
                Editor.Modal(() => ed.Click("miFileOpen"), Editor.FileDialog(sTxt, "Open"));
                // With no language, the Insert menu and the go-to items are disabled, and opening
                // files alone must leave the editor clean.
                Assert.Null(ed.Form.ScriptLanguage);
                Assert.False(ed.Get<MenuItem>("mnuInsert").Enabled || ed.Get<MenuItem>("miGoOnBeforeRequest").Enabled);
                Assert.False(CONFIG.bDirty);
            }
        }

        [Fact]
        public void SaveWritesTheOpenFile()
        {
            string sJs = Script("Rules.js", "var a = 1;\n");
            using (Editor ed = new Editor(sJs, Dir))
            {
                // The new text replaces an empty selection at the start of the box, which is why
                // the saved file begins with the comment.
                ed.Box.SelectedText = "// edited\n";
                Assert.True(CONFIG.bDirty);
                ed.Click("miFileSave");
                Assert.Equal("// edited\nvar a = 1;\n", File.ReadAllText(sJs));
                Assert.False(CONFIG.bDirty);
            }
        }

        [Fact]
        public void SaveOfSampleRulesAsksForANewName()
        {
            string sSample = Script("SampleRules.js", SampleRules), sMine = Path.Combine(Dir, "Mine.js");
            using (Editor ed = new Editor(sSample, Dir))
            {
                ed.Box.SelectedText = "// mine\n";
                // Saving over the sample rules brings up a Save dialog instead, so the sample
                // stays as it was and the new name becomes the save target.
                Editor.Modal(() => ed.Click("miFileSave"), Editor.FileDialog(sMine, "Save"));
                Assert.Equal(SampleRules, File.ReadAllText(sSample));
                Assert.Equal("// mine\n" + SampleRules, File.ReadAllText(sMine));
                Assert.Equal(sMine, CONFIG.SaveScriptFilename);
            }
        }

        [Fact]
        public void SaveAsWritesScriptOrHtml()
        {
            string sJs = Script("Rules.js", "var a = 1;\n"), sCopy = Path.Combine(Dir, "Copy.js"), sHtm = Path.Combine(Dir, "Rules.htm");
            using (Editor ed = new Editor(sJs, Dir))
            {
                Editor.Modal(() => ed.Click("miFileSaveAs"), Editor.FileDialog(sCopy, "Save"));
                Assert.Equal(File.ReadAllText(sJs), File.ReadAllText(sCopy));
                Assert.Equal(sCopy, CONFIG.OpenScriptFilename);
                ed.Box.SelectedText = " ";
                // Save As to .htm writes the file but leaves the editor dirty and the save name on
                // Copy.js, so the HTML output does not become the script's file.
                Editor.Modal(() => ed.Click("miFileSaveAs"), Editor.FileDialog(sHtm, "Save"));
                Assert.True(File.Exists(sHtm));
                Assert.True(CONFIG.bDirty);
                Assert.Equal(sCopy, CONFIG.SaveScriptFilename);
            }
        }

        [Fact]
        public void ClosingWithChangesAsks()
        {
            string sJs = Script("Rules.js", "var a = 1;\n");
            using (Editor ed = new Editor(sJs, Dir))
            {
                ed.Box.SelectedText = "x";
                // Cancel keeps the form open and the file as it was; Yes saves the edit and lets
                // the form close and be disposed.
                Editor.Modal(() => ed.Form.Close(), f => Editor.Press(f, "Cancel"));
                Assert.True(ed.Form.Visible);
                Assert.Equal("var a = 1;\n", File.ReadAllText(sJs));
                Editor.Modal(() => ed.Form.Close(), f => Editor.Press(f, "Yes"));
                Assert.True(ed.Form.IsDisposed);
                Assert.Equal("xvar a = 1;\n", File.ReadAllText(sJs));
            }
        }
    }
}
