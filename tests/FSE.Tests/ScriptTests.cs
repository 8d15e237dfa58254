/*
 * Checks the editor's script commands on a JScript file and a C# file, with the extension choosing
 * the language: each go-to item selects a rule handler's signature, and each insert item puts that
 * language's snippet at the caret.
 */
using System.Windows.Forms;
using Fiddler;
using Xunit;

namespace FSE.Tests
{
    public class ScriptTests : EditorTest
    {
        [Theory]
        [InlineData("Rules.js", "static function On{0}(")]
        [InlineData("Rules.cs", "public static {1} On{0}(")]
        public void GoToTheRuleFunctions(string sName, string sSignature)
        {
            using (Editor ed = new Editor(Script(sName, sName.EndsWith(".js") ? SampleRules : CSharpRules)))
            {
                // Each pair is a handler name and its return type, filling {0} and {1}, so
                // ExecAction gives "static function OnExecAction(" in JScript and "public static
                // bool OnExecAction(" in C#.
                foreach (string[] arr in new string[][] { new[] { "BeforeResponse", "void" }, new[] { "BeforeRequest", "void" }, new[] { "ExecAction", "bool" } })
                {
                    ed.Click("miGoOn" + arr[0]);
                    Assert.StartsWith(string.Format(sSignature, arr[0], arr[1]), ed.Box.SelectedText);
                    // The selection must start at the first place where that text occurs in the
                    // file.
                    Assert.Equal(ed.Box.Text.IndexOf(ed.Box.SelectedText), ed.Box.SelectionStart);
                }
            }
        }

        [Theory]
        [InlineData("Rules.js", ScriptLanguage.JScript)]
        [InlineData("Rules.cs", ScriptLanguage.CSharp)]
        public void InsertEachSnippetAtTheCaret(string sName, ScriptLanguage language)
        {
            // arrItems and arrElements are parallel, so the item at index i must insert the code
            // the helper returns for the element at the same index.
            string[] arrItems = { "miInsertToolsItem", "miInsertRulesOption", "miInsertContextItem", "miInsertRequestHideHosts",
                "miInsertRequestBreakURL", "miInsertResponseHideOnStatus", "miInsertResponseBreakURL" };
            ScriptElement[] arrElements = { ScriptElement.ToolsAddIn, ScriptElement.RuleMenuAddIn, ScriptElement.ContextMenuAddIn, ScriptElement.HideHost,
                ScriptElement.BreakRequestURL, ScriptElement.HideOnStatus, ScriptElement.BreakResponseURL };
            using (Editor ed = new Editor(Script(sName, "AB")))
            {
                for (int i = 0; i < arrItems.Length; i++)
                {
                    // Selecting the B in "AB" lets the snippet replace it, so the result is "A"
                    // plus the snippet with the caret at the end.
                    ed.Box.Select(1, 1);
                    ed.Click(arrItems[i]);
                    string sSnippet = ScriptHelperFactory.Instance.GetHelper(language).GetCodeFor(arrElements[i]);
                    Assert.Contains(language == ScriptLanguage.JScript ? "oSession" : "Session", sSnippet);
                    Assert.Equal("A" + sSnippet, ed.Box.Text);
                    Assert.Equal(ed.Box.Text.Length, ed.Box.SelectionStart);
                    // Both undo steps must bring the text back to "AB", or the expected text for
                    // the next item would be wrong.
                    ed.Click("miEditUndo");
                    ed.Click("miEditUndo");
                }
            }
        }
    }
}
