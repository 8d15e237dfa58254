/*
 * Names the script parts a helper can produce and the two script languages, and declares a helper
 * that returns code for a part or a regex matching a method's signature.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.RegularExpressions;
using System.CodeDom.Compiler;

namespace Fiddler
{
    public enum ScriptElement
    {
        ToolsAddIn = 0,
        RuleMenuAddIn = 1,
        ContextMenuAddIn = 2,
        HideHost = 3,
        BreakRequestURL = 4,
        HideOnStatus = 5,
        BreakResponseURL = 6
    }

    public enum ScriptLanguage
    {
        JScript = 0,
        CSharp = 1
    }

    public interface IScriptHelper
    {
        Regex ComposeRegexMatchingSignatureOf(string methodName);

        string GetCodeFor(ScriptElement element);
    }
}
