using System.Diagnostics.CodeAnalysis;
using System.Text.RegularExpressions;
using System.CodeDom.Compiler;
using Microsoft.JScript;

namespace Fiddler
{
    public enum ScriptElement
    {
        ToolsMenuItem = 0,
        RulesMenuOption = 1,
        ContextMenuItem = 2,
        HideRequestBasedOnHostname = 3,
        BreakRequestBasedOnUrl = 4,
        HideResponseBasedOnStatus = 5,
        BreakResponseBasedOnUrl = 6
    }

    public enum ScriptLanguage
    {
        JScript = 0,
        CSharp = 1
    }

    /// <summary>
    /// Helper that builds a Regex matching a method's signature and returns code for a
    /// ScriptElement.
    /// </summary>
    public interface IScriptHelper
    {
        Regex ComposeRegexMatchingSignatureOf(string methodName);

        string GetCodeFor(ScriptElement element);
    }
}
